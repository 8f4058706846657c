/*
 * Wraps Unity's Social API for sign-in, leaderboards, achievements and score reporting, and keeps
 * a per-login cache of achievement progress. connect starts Social.localUser.Authenticate and
 * queues callbacks in m_loginCallback. When sign-in completes, it runs checkSameAccount, then
 * onLoginResult, then the queued callbacks once. UI methods called while signed out start a forced
 * connect and record m_loginAction, so onLoginResult can open the requested screen after a
 * successful sign-in. Cloud save, achievement reset, leaderboard-by-id and the attempt limit are
 * virtual hooks whose base versions report NOT_SUPPORTED, do nothing, or return false.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections.Generic;

public class GServiceBase
{
    /// <summary>
    /// Plain name passed through EvmevanUtils.make64 to form the file name that stores the last
    /// signed-in account id.
    /// </summary>
    private const string LOGIN_ID = "gservice_id";

    protected bool m_isLoggingIn;
    /// <summary>
    /// -1 means no screen is pending; 1, 2 and 3 make onLoginResult open the default leaderboard,
    /// the leaderboard in m_leaderboardId, or the achievements screen.
    /// </summary>
    protected int m_loginAction;
    protected string m_leaderboardId;
    protected bool m_isSameAccount;
    /// <summary>
    /// Maps achievement id to progress on the 0-100 scale used by Social.ReportProgress; filled by
    /// getAchievements and by successful reports, emptied by resetLogin.
    /// </summary>
    protected Dictionary<string, double> m_achievementList;
    protected ISec m_isec;
    /// <summary>
    /// Multicast delegate of callers waiting on the current sign-in; it is invoked once and then
    /// cleared when Authenticate completes.
    /// </summary>
    protected Action<GSCode> m_loginCallback;

    public GServiceBase()
    {
		m_achievementList = new Dictionary<string, double>();
        // The encryptor key comes from the RKey setting via EvmevanUtils.get64; checkSameAccount
        // uses it to protect the stored account id.
        m_isec = new ISec(EvmevanUtils.get64(GServiceSetting.RKey));
        // Must come after the dictionary is created, because resetLogin clears it.
        resetLogin();
	}

	public virtual void setupClient()
	{

	}

    public void connect(Action<GSCode> _callback, bool _force = false)
    {
        // A second caller during a pending sign-in gets LOGGING_IN at once and is not queued;
        // addExtraLoginCallback is the way to hear that result.
        if (isLoggingIn)
        {
            if (_callback != null)
            {
                _callback(GSCode.LOGGING_IN);
            }
            return;
        }
        else if (isLogined)
        {
            if (_callback != null)
            {
                _callback(GSCode.SUCCESS);
            }
            return;
        }
        //check if exceed max limit
        if (!checkMaxAttemptLimit(_force))
        {
            if (_callback != null)
            {
                _callback(GSCode.EXCEED_LOGIN_LIMIT);
            }
            return;
        }
        // Set before Authenticate so that calls made while the request is out are answered with
        // LOGGING_IN.
        m_isLoggingIn = true;
        if (_callback != null)
        {
            m_loginCallback += _callback;
        }
        Social.localUser.Authenticate((bool success) =>
        {
            GSCode result;
            if (success)
            {
                if (GServiceSetting.isLogging)
                {
                    Debug.Log("Social.localUser.Authenticate SUCCESS");
                }
                // Runs before any callback, so isSameAccount is already current when callers are
                // told SUCCESS.
                checkSameAccount();
                result = GSCode.SUCCESS;
            }
            else
            {
                if (GServiceSetting.isLogging)
                {
                    Debug.Log(" Social.localUser.Authenticate FAIL");
                }
                result = GSCode.FAIL;
            }
            // onLoginResult clears m_isLoggingIn and opens any pending UI before the waiting
            // callbacks run.
            onLoginResult(success);
            if (m_loginCallback != null)
            {
                m_loginCallback(result);
                // Cleared after the call so each queued callback fires for one sign-in only, on
                // success and on failure alike.
                m_loginCallback = null;
            }
        });
    }

    /// <summary>
    /// Lets code hear the outcome of a sign-in it did not start; like the others, the callback is
    /// dropped after the next completion.
    /// </summary>
    public void addExtraLoginCallback(Action<GSCode> _callback)
    {
        m_loginCallback += _callback;
    }

    public void removeExtraLoginCallback(Action<GSCode> _callback)
    {
        m_loginCallback -= _callback;
    }

    public bool isSameAccount
    {
        get { return m_isSameAccount; }
    }

    public bool isLogined
    {
        get { return Social.Active.localUser.authenticated; }
    }

    public bool isLoggingIn
    {
        get { return m_isLoggingIn; }
    }

    public string getAccountId()
    {
        if (isLogined)
        {
            return Social.localUser.id;
        }
        return string.Empty;
    }

    public string getAccountName()
    {
        if (isLogined)
        {
            return Social.localUser.userName;
        }
        return string.Empty;
    }

    //SHOW UI
    public void showDefaultLeaderBoardUI()
    {
        if (isLogined)
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            // Forced connect with no callback; the leaderboard opens from onLoginResult once
            // sign-in succeeds.
            connect(null, true);
            // 1 tells onLoginResult to call showDefaultLeaderBoardUI.
            m_loginAction = 1;
        }
    }

    public virtual void showLeaderBoardUI(string _id)
    {
        
    }

    public void showAchievementUI()
    {
        if (isLogined)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            connect(null, true);
            // 3 tells onLoginResult to call showAchievementUI.
            m_loginAction = 3;
        }
    }

    public void submitScore(string _id, long _score, Action<GSCode, string, long> _scoreCallback)
    {
        // When signed out, the callback gets NOT_LOGINED at once and no score is sent; otherwise
        // it gets SUCCESS or FAIL with the same id and score.
        if (isLogined)
        {
            Social.ReportScore(_score, _id, delegate(bool success)
            {
                if (_scoreCallback != null)
                {
                    _scoreCallback(success ? GSCode.SUCCESS : GSCode.FAIL, _id, _score);
                }
            });
        }
        else
        {
            if (_scoreCallback != null)
            {
                _scoreCallback(GSCode.NOT_LOGINED, _id, _score);
            }
        }
    }

    //Achievement

    public bool getAchievements()
    {
        // Returns true when the load request is issued, not when results arrive; results go into
        // the cache and then to GameAgent.Instance.invokeAchievementLoaded.
        if (isLogined)
        {
            Social.Active.LoadAchievements(delegate(IAchievement[] achvs)
            {
                if (GServiceSetting.isLogging)
                {
                    Debug.Log(string.Format("Load Achievements Count: {0}", achvs.Length));
                }
                for (int i = 0; i < achvs.Length; i++)
                {
                    // Merges instead of replacing, so cached ids the platform did not return keep
                    // their values.
                    if (m_achievementList.ContainsKey(achvs[i].id))
                    {
                        m_achievementList[achvs[i].id] = achvs[i].percentCompleted;
                    }
                    else
                    {
                        m_achievementList.Add(achvs[i].id, achvs[i].percentCompleted);
                    }
                }
                GameAgent.Instance.invokeAchievementLoaded(achvs);
            });
            return true;
        }
        else
        {
            Debug.LogWarning("getAchievements during Not Logined Account!");
            return false;
        }
    }

    public void reportAchievement(string _achvId, double _percent, Action<GSCode, string> _achvCallback)
    {
        if (isLogined)
        {
            // Callers pass a fraction; scaling by 100 turns 0.5 into 50 before it is compared and
            // reported.
            _percent *= 100;
            if (m_achievementList.ContainsKey(_achvId))
            {
                // Example: cached 100 and _percent 1.0 give 100 >= 100, so ALREADY_REPORTED is
                // returned without calling Social.ReportProgress.
                if (m_achievementList[_achvId] >= _percent)
                {
                    if (_achvCallback != null)
                    {
                        _achvCallback(GSCode.ALREADY_REPORTED, _achvId);
                    }
                }
                else
                {
                    Social.ReportProgress(_achvId, _percent, delegate(bool success)
                    {
                        if (success)
                        {
                            // Only a successful report updates the cache, so a failed one is sent
                            // again on the next call.
                            setAchievementProgress(_achvId, _percent);
                        }
                        if (_achvCallback != null)
                        {
                            _achvCallback(success ? GSCode.SUCCESS : GSCode.FAIL, _achvId);
                        }
                    });
                }
            }
            else
            {
                // Ids never loaded or reported are always sent, because there is no cached value
                // to compare with.
                Social.ReportProgress(_achvId, _percent, delegate(bool success)
                {
                    if (success)
                    {
                        setAchievementProgress(_achvId, _percent);
                    }
                    if (_achvCallback != null)
                    {
                        _achvCallback(success ? GSCode.SUCCESS : GSCode.FAIL, _achvId);
                    }
                });
            }
        }
        else
        {
            if (_achvCallback != null)
            {
                _achvCallback(GSCode.NOT_LOGINED, _achvId);
            }
        }
    }

    private void setAchievementProgress(string _achvId, double _percent)
    {
        if (m_achievementList.ContainsKey(_achvId))
        {
            m_achievementList[_achvId] = _percent;
        }
        else
        {
            m_achievementList.Add(_achvId, _percent);
        }
    }

    public virtual void resetAchievement(Action<GSCode> _callback)
    {
        if (_callback != null)
        {
            _callback(GSCode.NOT_SUPPORTED);
        }
    }

    /// <summary>
    /// Decides whether connect may proceed; _force is what connect received, and the UI helpers
    /// pass true.
    /// </summary>
    protected virtual bool checkMaxAttemptLimit(bool _force)
    {
        return false;
    }

    public virtual void saveCloudData(string _slotKey, string _data, Action<GSCode> _callback)
    {
        if (_callback != null)
        {
            _callback(GSCode.NOT_SUPPORTED);
        }
    }

    public virtual void loadCloudData(string _key, Action<GSCode, string> _callback)
    {
        if (_callback != null)
        {
            _callback(GSCode.NOT_SUPPORTED, null);
        }
    }

    public virtual void deleteAllCloudData(Action<GSCode> _callback)
    {
        if (_callback != null)
        {
            _callback(GSCode.NOT_SUPPORTED);
        }
    }

    /// <summary>
    /// Clears cached achievements, any pending UI and the logging-in flag; onLoginResult(false)
    /// only resets that flag, so no UI opens.
    /// </summary>
    public virtual void logout(Action<GSCode> _callback)
    {
        resetLogin();
        onLoginResult(false);
    }

    /// <summary>
    /// Leaves m_loginCallback alone, so callers queued on a pending sign-in stay queued.
    /// </summary>
    protected void resetLogin()
    {
        m_achievementList.Clear();
        m_isLoggingIn = false;
        m_isSameAccount = false;
        m_leaderboardId = string.Empty;
        m_loginAction = -1;
    }

    protected virtual void onLoginResult(bool _success)
    {
        // Cleared first so the show calls below and the callbacks that follow see a finished
        // sign-in.
        m_isLoggingIn = false;
        if (_success)
        {
            // m_loginAction is not reset here, so it stays set until resetLogin runs.
            if (m_loginAction == 1)
            {
                showDefaultLeaderBoardUI();
            }
            else if(m_loginAction == 2)
            {
                showLeaderBoardUI(m_leaderboardId);
            }
            else if (m_loginAction == 3)
            {
                showAchievementUI();
            }

            if(GServiceSetting.isAutoRetrieveAchievement)
            {
                getAchievements();
            }
        }
    }

    /// <summary>
    /// Sets m_isSameAccount by comparing the current id with the one saved at the previous sign-in,
    /// then saves the current id encrypted for next time.
    /// </summary>
    protected void checkSameAccount()
    {
        string curretAccountId = getAccountId();
        byte[] readBytes = null;
        string leadFileName = EvmevanUtils.make64(LOGIN_ID);
        string readMessage = string.Empty;
        // If the read fails, m_isSameAccount is false and the current id is not saved.
        if (EvmevanUtils.ReadFromFile(leadFileName, out readBytes))
        {
            if (readBytes == null)
            {
                // A successful read that yields no bytes counts as the same account.
                m_isSameAccount = true;
            }
            else
            {
                if (m_isec.TryDecrypt(readBytes, out readMessage))
                {
                    m_isSameAccount = curretAccountId == readMessage;
                }
                else
                {
                    // Data that cannot be decrypted counts as a different account.
                    m_isSameAccount = false;
                }
            }
            // Errors while encrypting or saving are only logged; m_isSameAccount keeps the value
            // set above.
            try
            {
                readBytes = m_isec.Encrypt(curretAccountId);
                EvmevanUtils.SaveToFile(leadFileName, readBytes);
            }
            catch (Exception e)
            {
                Debug.LogError("checkSameAccount Encryption Fail!\n" + e.Message);
            }
        }
        else
        {
            m_isSameAccount = false;
        }

        if (GServiceSetting.isLogging)
        {
            Debug.Log("Check Same Account : " + m_isSameAccount);
        }
    }
}
