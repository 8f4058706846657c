/*
 * Wraps the Facebook Unity SDK in a persistent singleton component. Each coroutine takes a result
 * object, starts an SDK call, and yields every frame until the SDK callback marks that object
 * completed. Callers then read Success, ErrorMessage and any typed payload (friends, recipient
 * ids, permission flag) from it. Most Graph calls first pass through ValidateLogin, which starts a
 * background relogin when the user is logged out and stops the coroutine at once. HandleFBError is
 * the shared check that turns SDK errors or cancellations into a failed result, while the user's
 * name fields and profile texture are cached here and picture updates go out through
 * FBManagerSelfPictureCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Facebook.MiniJSON;

/// <summary>
/// Error codes that are written to FBRequestResult.ErrorMessage. SUCCESS is the default set by the
/// result constructor and LoginFB uses FAILED_LOGIN, but SDK failures store the SDK's own error
/// text instead of one of these codes.
/// </summary>
public static class FBError
{
    public static string SUCCESS = "SUCCESS";
    public static string NOT_LOGGED_IN = "USER_NOT_LOGGED_IN";
    public static string FAILED_LOGIN = "USER_FAILED_LOGIN";
    public static string USER_CANCELLED = "USER_CANCELLED";
    public static string USER_NO_SEND_REQUEST = "USER_NO_SEND_REQUEST";
    public static string PERMISSION_NOT_FOUND = "PUBLISH_PERMISSION_NOT_FOUND";
    public static string USER_NO_LIKE = "USER_NO_LIKE_ON_PAGE";
    public static string COMMON_ERROR = "COMMON_NETWORK_ERROR";
}

// FB Friend structure
public class FBFriend
{
    public string Name;
    public string UserId;

    public FBFriend(string name, string id)
    {
        Name = name;
        UserId = id;
    }

    public override string ToString()
    {
        return ("Name: " + Name + " | ID: " + UserId);
    }
}

// FB User structure
public class FBUser
{
    public string Name;
    public string FirstName;
    public string LastName;
    public string Email;
    public string UserId;
    public string Gender;
    public string Locale;

    /// <summary>
    /// The id comes first here, unlike FBFriend whose constructor takes the name first.
    /// </summary>
    public FBUser(string uid, string name, string firstName, string lastName, string email, string gender, string locale)
    {
        UserId = uid;
        Name = name;
        FirstName = firstName;
        LastName = lastName;
        Email = email;
        Gender = gender;
        Locale = locale;
    }
}

// FB Request Result structures
public class FBRequestResult : ResultBase
{
    /// <summary>
    /// Starts as FBError.SUCCESS. HandleFBError overwrites it with the SDK error text or a cancel
    /// message, and LoginFB overwrites it with SUCCESS or FAILED_LOGIN.
    /// </summary>
    public string ErrorMessage;

    public FBRequestResult()
    {
        ErrorMessage = FBError.SUCCESS;
    }
}

public class FBAppRequestResult : FBRequestResult
{
    /// <summary>
    /// SendAppRequest adds each recipient id that the dialog reports, and sets Success only when at
    /// least one id was added.
    /// </summary>
    public List<string> SentIDList;

    public FBAppRequestResult()
    {
        SentIDList = new List<string>();
    }
}

public class FBFriendResult : FBRequestResult
{
    /// <summary>
    /// GetFriends appends one entry here for each item in the Graph response's data array.
    /// </summary>
    public List<FBFriend> FriendIDList;

    public FBFriendResult()
    {
        FriendIDList = new List<FBFriend>();
    }

}

public class FBPermissionResult : FBRequestResult
{
    /// <summary>
    /// IsPermissionGranted sets this true only when the queried permission is listed with status
    /// granted. It stays false on any error.
    /// </summary>
    public bool Granted;

    public FBPermissionResult()
    {
        Granted = false;
    }
}

// Main SC
public class FBManager : MonoBehaviour
{
    /// <summary>
    /// These read permissions are passed to every login, both LoginFB and the silent relogin in
    /// ValidateLogin. Awake only logs a warning when the list is empty.
    /// </summary>
    public List<string> mReadPermissionList;
    private static FBManager m_instance = null;
    private Texture2D m_userPicTexture;

    private FBUser mFBUser;
    public delegate void FBManagerSelfPictureDelegate(Texture2D tex);
    /// <summary>
    /// Raised with the new texture after each attempt to fetch the user's own picture, and with
    /// null after logout so listeners can clear the image.
    /// </summary>
    public event FBManagerSelfPictureDelegate FBManagerSelfPictureCallback;

    public delegate void FBManagerPictureDelegate(Texture2D tex, string fbId);
    /// <summary>
    /// Passed to the app request dialog as maxRecipients.
    /// </summary>
    public int mMaxAppRequestRecipients = 50;

    // Public members
    public static FBManager Instance
    {
        // On first access this finds the FBManager in the scene and marks it to survive scene
        // loads. It returns null when no such component exists.
        get
        {
            if (m_instance == null)
            {
                m_instance = (FBManager)FindObjectOfType(typeof(FBManager));
                if (m_instance != null)
                {
                    DontDestroyOnLoad(m_instance.gameObject);
                }
            }

            return m_instance;
        }
    }

    /// <summary>
    /// The first instance to wake becomes the singleton. Any later copy destroys its whole
    /// GameObject, so only one manager persists.
    /// </summary>
    void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this;
            m_userPicTexture = null;

            DontDestroyOnLoad(this);

            if (mReadPermissionList.Count == 0)
            {
                Debug.LogWarning("FB Read Permission is empty! Is this what you want?");
            }

            Debug.Log("FBManager initialized");
        }
        else if (this != m_instance)
        {
            Destroy(gameObject);
        }
    }

    public bool IsInitialized
    {
        get { return FB.IsInitialized; }
    }

    public bool IsLoggedIn
    {
        get { return FB.IsLoggedIn; }
    }

    public FBUser FBUser
    {
        get { return mFBUser; }
    }

    public string AppId
    {
        get { return FB.AppId; }
    }

    public Texture2D UserPicTexture
    {
        get { return m_userPicTexture; }
    }

    public string UserId
    {
        get {
            // Returns null both when logged out and when the SDK reports a login with no current
            // token, so callers must check for null.
            if (FB.IsLoggedIn)
            {
                if (AccessToken.CurrentAccessToken != null)
                {
                    return AccessToken.CurrentAccessToken.UserId;
                } else
                {
                    Debug.LogWarning("FB User logged in but AccessToken is NULL!");
                    return null;
                }
            } else
            {
                return null;
            }
        }
    }

    public string AccessTokenString
    {
        get {
            if (FB.IsLoggedIn)
            {
                return AccessToken.CurrentAccessToken.TokenString;
            } else
            {
                return null;
            }
        }
    }

    public DateTime AccessTokenExpiresAt
    {
        get
        {
            // When logged out this returns the current local time, not a token expiry.
            if (FB.IsLoggedIn)
            {
                return AccessToken.CurrentAccessToken.ExpirationTime;
            }
            else
            {
                return DateTime.Now;
            }
        }
    }

    // Private members
    private bool HandleFBError(IResult result, FBRequestResult requestResult)
    {
        // Returns true when the SDK call failed or the user cancelled, and in that case marks the
        // result unsuccessful and stores the error text. It never sets IsCompleted; every caller
        // does that after this check.
        if (result.Error == null && !result.Cancelled)
        {
            // No Error
            return false;
        }
        else
        {
            // Error Found
            // Check Response-Error
            requestResult.Success = false;
            if (result.Error != null)
            {
                requestResult.ErrorMessage = result.Error;
                Debug.Log("FB Request error: " + result.Error + "\n" + result.ToString());
            } else
            {
                requestResult.ErrorMessage = "User cancelled request";
            }
            return true;
        }
    }

    private bool ValidateLogin(FBRequestResult requestResult)
    {
        if (IsLoggedIn)
        {
            return true;
        } else
        {
            Debug.Log("FB not logged in! Trying to Relog");
            // When logged out, this starts a login with the read permissions and returns false at
            // once. The login outcome only reaches the log and the caller's result is not updated,
            // so the request has to be made again after login.
            FB.LogInWithReadPermissions(mReadPermissionList, delegate (ILoginResult result)
            {
                FBRequestResult fbResult = new FBRequestResult();
                if (!HandleFBError(result, fbResult))
                {
                    Debug.Log("Successfully logged in FB");
                } else
                {
                    Debug.Log("Failed to login FB | " + fbResult.ErrorMessage);
                }
                return;
            });

            // Don't mark as complete here...
            // This is a silent Login, parent class request need to be completed.

            // return false thru
            return false;
        }
    }

    public IEnumerator InitFB(FBRequestResult res)
    {
        // FB.Init calls back once initialization finishes, and the loop below waits one frame at a
        // time until then. This is the only place Success is set here.
        FB.Init(delegate()
        {
            res.Success = true;
            res.IsCompleted = true;
            return;
        });

        while (!res.IsCompleted)
        {
            yield return null;
        }

        yield break;
    }


    //===============
    // Login Handler
    //===============



    public IEnumerator LoginFB(FBRequestResult res, bool fetchProfilePic = true)
    {
        // Login if you don't have a token
        if (!FB.IsLoggedIn)
        {
            // The callback marks completion before it requests the profile picture. The waiting
            // loop can therefore end while the picture download still runs as its own coroutine.
            FB.LogInWithReadPermissions(mReadPermissionList, delegate (ILoginResult result)
            {
                if (!HandleFBError(result, res))
                {
                    // No Error
                    res.Success = FB.IsLoggedIn;
                    // Even without an SDK error, the user counts as logged in only if the SDK now
                    // reports it. For example, a result with no error but no login gives
                    // FAILED_LOGIN.
                    res.ErrorMessage = res.Success ? FBError.SUCCESS : FBError.FAILED_LOGIN;

                    Debug.Log("FBID: " + result.AccessToken.UserId);
                }

                res.IsCompleted = true;
                if (fetchProfilePic)
                {
                    FetchUserProfilePicture();
                }
                return;
            });

            while (!res.IsCompleted)
            {
                yield return null;
            }
        }
        else
        {
            // Already logged in: completes in the same frame, without contacting the SDK or
            // fetching the picture.
            res.Success = FB.IsLoggedIn;
            res.ErrorMessage = res.Success ? FBError.SUCCESS : FBError.FAILED_LOGIN;
            res.IsCompleted = true;
        }

        yield break;
    }

    public IEnumerator LogoutFB(FBRequestResult res)
    {
        if (FB.IsLoggedIn)
        {
            // Logout state is polled every frame until the SDK reports it, and then picture
            // listeners receive a null texture.
            FB.LogOut();
            while (FB.IsLoggedIn)
            {
                yield return null;
            }
            if (FBManagerSelfPictureCallback != null) FBManagerSelfPictureCallback(null);
            res.IsCompleted = true;
            res.Success = true;
        }
        else
        {
            res.IsCompleted = true;
            res.Success = true;
        }
    }

    //===============
    // User Handler
    //===============

    public IEnumerator GetMe(FBRequestResult res)
    {
        if (!ValidateLogin(res))
        {
            yield break;
        }

        // Any of these /me fields may be absent, and a missing key becomes null. The cached FBUser
        // gets an empty UserId; the id is read from the UserId property instead.
        FB.API("/me", HttpMethod.GET, delegate (IGraphResult result)
        {
            if (!HandleFBError(result, res))
            {
                // No Error
                IDictionary<string, object> dict = result.ResultDictionary;

                // Get User data from response
                string name = dict.ContainsKey("name") ? dict["name"] as string : null;
                string firstName = dict.ContainsKey("first_name") ? dict["first_name"] as string : null;
                string lastName = dict.ContainsKey("last_name") ? dict["last_name"] as string : null;
                string email = dict.ContainsKey("email") ? dict["email"] as string : null;
                string locale = dict.ContainsKey("locale") ? dict["locale"] as string : null;
                string gender = dict.ContainsKey("gender") ? dict["gender"] as string : null;

                mFBUser = new FBUser(string.Empty, name, firstName, lastName, email, gender, locale);

                // Request Success!
                res.Success = true;
            }

            res.IsCompleted = true;
            return;
        });

        while (!res.IsCompleted)
        {
            yield return null;
        }
    }

    //=================
    // Permission Handler
    //=================

    public IEnumerator IsPermissionGranted(string permission, FBPermissionResult res)
    {
        if (!ValidateLogin(res))
        {
            yield break;
        }

        // Queries a single permission; the response still holds a data array. The loop scans it
        // for an entry with a matching name and status granted. For example, status declined
        // leaves Granted false while Success is true.
        FB.API("/me/permissions/" + permission, HttpMethod.GET, delegate (IGraphResult result)
        {
            // result is returned from the FB servers

            if (!HandleFBError(result, res))
            {
                // No Error
                IDictionary<string, object> dict = result.ResultDictionary;
                List<object> permList = dict["data"] as List<object>;

                // Find the permission
                for (int i = 0; i < permList.Count; i++)
                {
                    Dictionary<string, object> perm = permList[i] as Dictionary<string, object>;
                    string _permission = (string)perm["permission"];
                    string status = (string)perm["status"];

                    if (_permission.Equals(permission) && status.Equals("granted"))
                    {
                        res.Granted = true;
                        break;
                    }
                }

                // Request Success!
                res.Success = true;
            }

            res.IsCompleted = true;
            return;
        });

        while (!res.IsCompleted)
        {
            yield return null;
        }
    }

    //=================
    // Permission Handler
    //=================

    public IEnumerator RemovePermissions(FBPermissionResult res)
    {
        if (!ValidateLogin(res))
        {
            yield break;
        }

        // Success here only means the SDK reported no error for the DELETE on /me/permissions.
        FB.API("/me/permissions", HttpMethod.DELETE, delegate (IGraphResult result)
        {
            if (!HandleFBError(result, res))
            {
                // No Error
                res.Success = true;
            }

            res.IsCompleted = true;
            return;
        });

        while (!res.IsCompleted)
        {
            yield return null;
        }
    }

    //=================
    // Friends Handler
    //=================

    public IEnumerator GetFriends(FBFriendResult res)
    {
        if (!ValidateLogin(res))
        {
            yield break;
        }

        FB.API("/me/friends", HttpMethod.GET, delegate (IGraphResult result)
        {
            if (!HandleFBError(result, res))
            {
                // No Error

                // Get Data
                IDictionary<string, object> dict = result.ResultDictionary;
                // Each entry is cast directly to id and name strings, and results are appended to
                // FriendIDList.
                List<object> data = dict["data"] as List<object>;

                for (int i = 0; i < data.Count; i++)
                {
                    Dictionary<string, object> friend = data[i] as Dictionary<string, object>;
                    string id = (string)friend["id"];
                    string name = (string)friend["name"];
                    FBFriend tempFriend = new FBFriend(name, id);
                    res.FriendIDList.Add(tempFriend);
                }

                //Request Success!
                res.Success = true;
            }

            res.IsCompleted = true;
            return;
        });

        while (!res.IsCompleted)
        {
            yield return null;
        }
    }

    //====================
    // App Request Handler
    //====================

    public IEnumerator SendAppRequest(FBAppRequestResult res, string message, string title, string data = "")
    {
        if (!ValidateLogin(res))
        {
            yield break;
        }

        // Opens the request dialog. The callback copies every id in result.To into SentIDList.
        FB.AppRequest(message: message,
                    filters: null,
                    excludeIds: null,
                    maxRecipients: mMaxAppRequestRecipients,
                    data: data,
                    title: title,
                    callback: delegate (IAppRequestResult result) {
                        if (!HandleFBError(result, res))
                        {
                            int i = 0;
                            foreach (string userId in result.To)
                            {
                                res.SentIDList.Add(userId);
                                i++;
                            }

                            // A dialog closed with no recipients has no error but still counts as
                            // a failure. For example, an empty To list leaves i = 0, so Success is
                            // false.
                            if (i > 0)
                            {
                                res.Success = true;
                            } else
                            {
                                res.Success = false;
                            }
                        }

                        res.IsCompleted = true;
                        return;
                    }
                );

        while (!res.IsCompleted)
        {
            yield return null;
        }
    }

    //=================
    // Photo Handler
    //=================

    public IEnumerator FetchProfilePicture(FBRequestResult res, string fbId, FBManagerPictureDelegate callback)
    {
        if (!ValidateLogin(res))
        {
            yield break;
        }

        Debug.Log("Fetching profile picture " + fbId);

        int retryCount = 0;

        // Makes up to three downloads of the 80x80 Graph picture. Each failed attempt calls back
        // with null before retrying, and the first success calls back with the texture and stops.
        while (retryCount < 3)
        {
            WWW www = new WWW("https://graph.facebook.com/" + fbId + "/picture?type=small&width=80&height=80");
            yield return www;

            // check for errors
            if (string.IsNullOrEmpty(www.error))
            {
                // if there is no error return the texture
                Debug.Log(fbId + " image fetched");
                callback(www.texture, fbId);
                break;
            }
            else
            {
                // if something went wrong return null
                Debug.Log("Failed to download image");
                callback(null, fbId);
                retryCount++;
            } 
        }

        res.IsCompleted = true;
        res.Success = true;
    }

    public void FetchUserProfilePicture()
    {
        // Does nothing while UserId is null, that is, when logged out or without a token.
        // Otherwise it starts a picture download for the current user with a throwaway result
        // object.
        if (UserId != null)
        {
            FBRequestResult res = new FBRequestResult();
            StartCoroutine(FetchProfilePicture(res, UserId, OnSelfPictureCallback));
        }
    }

    private void OnSelfPictureCallback(Texture2D tex, string id)
    {
        // The texture is cached only when it belongs to the current user id. The event below fires
        // on every callback, including the null ones from failed attempts.
        if (id == UserId)
        {
            m_userPicTexture = tex;
            Debug.Log("User pic fetched!");
        }

        // self callback
        if (FBManagerSelfPictureCallback != null) FBManagerSelfPictureCallback(tex);
    }
}
