// Stands in for the Parse SDK's ParseUser: sign up, log in with a password check, become by session token, the current user, log out, password reset requests.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        private string m_password;

        public ParseUser() : base("_User")
        {
        }

        /// <summary>
        /// The current user is held only in memory for this process. The SDK saves the current user
        /// to local storage, so it survives an app restart.
        /// </summary>
        public static ParseUser CurrentUser { get; private set; }

        public static ParseQuery<ParseUser> Query
        {
            get { return new ParseQuery<ParseUser>("_User"); }
        }

        public string Username
        {
            get { return GetOrNull("username") as string; }
            set { Set("username", value); }
        }

        public string Password
        {
            set { m_password = value; }
        }

        public string SessionToken { get; private set; }

        public Task SignUpAsync()
        {
            if (string.IsNullOrEmpty(Username))
            {
                return ParseServer.Fail<bool>(ParseException.ErrorCode.UsernameMissing, "Cannot sign up user with an empty name.");
            }
            if (string.IsNullOrEmpty(m_password))
            {
                return ParseServer.Fail<bool>(ParseException.ErrorCode.PasswordMissing, "Cannot sign up user with an empty password.");
            }
            if (FindRow("username", Username) != null)
            {
                return ParseServer.Fail<bool>(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
            }
            SaveNow();
            StartSession();
            return ParseServer.Done(true);
        }

        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            Dictionary<string, object> row = FindRow("username", username);
            if (row == null || !row.ContainsKey("password") || (string)row["password"] != password)
            {
                return ParseServer.Fail<ParseUser>(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
            }
            ParseUser user = (ParseUser)FromRow("_User", row, null);
            user.StartSession();
            return ParseServer.Done(user);
        }

        public static Task<ParseUser> BecomeAsync(string sessionToken)
        {
            ParseUser user = UserOfSession(sessionToken);
            if (user == null)
            {
                return ParseServer.Fail<ParseUser>(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token.");
            }
            user.SessionToken = sessionToken;
            CurrentUser = user;
            return ParseServer.Done(user);
        }

        public static Task LogOutAsync()
        {
            if (CurrentUser != null)
            {
                Dictionary<string, object> session = FindSession(CurrentUser.SessionToken);
                if (session != null)
                {
                    ParseServer.Delete("_Session", (string)session["objectId"]);
                }
                CurrentUser = null;
            }
            return ParseServer.Done(true);
        }

        public static Task RequestPasswordResetAsync(string email)
        {
            // This only records the address in the store's list and sends nothing. The SDK asks
            // the server to email a password reset link.
            ParseServer.PasswordResetRequests.Add(email);
            return ParseServer.Done(true);
        }

        internal override bool IsHidden(string key)
        {
            return key == "password";
        }

        internal override void SaveNow()
        {
            base.SaveNow();
            if (m_password != null)
            {
                // The password is stored in the row as given, under the key password. Parse Server
                // stores only a hash of it.
                ParseServer.Find("_User", ObjectId)["password"] = m_password;
                m_password = null;
            }
        }

        // The user that holds a valid session token, as the server knows it.
        internal static ParseUser UserOfSession(string sessionToken)
        {
            Dictionary<string, object> session = FindSession(sessionToken);
            ParsePointer p = session != null ? session["user"] as ParsePointer : null;
            Dictionary<string, object> row = p != null ? ParseServer.Find("_User", p.ObjectId) : null;
            return row != null ? (ParseUser)FromRow("_User", row, null) : null;
        }

        internal static Dictionary<string, object> FindSession(string sessionToken)
        {
            if (sessionToken == null)
            {
                return null;
            }
            foreach (Dictionary<string, object> row in ParseServer.Rows("_Session").Values)
            {
                if ((string)row["sessionToken"] == sessionToken)
                {
                    return row;
                }
            }
            return null;
        }

        internal static Dictionary<string, object> FindRow(string key, string value)
        {
            foreach (Dictionary<string, object> row in ParseServer.Rows("_User").Values)
            {
                object v;
                if (value != null && row.TryGetValue(key, out v) && (v as string) == value)
                {
                    return row;
                }
            }
            return null;
        }

        internal static string CreateSession(string userId)
        {
            string token = "r:" + ParseServer.NewId() + ParseServer.NewId();
            Dictionary<string, object> session = new Dictionary<string, object>();
            session["user"] = new ParsePointer { ClassName = "_User", ObjectId = userId };
            session["sessionToken"] = token;
            ParseServer.Insert("_Session", session);
            return token;
        }

        private void StartSession()
        {
            SessionToken = CreateSession(ObjectId);
            CurrentUser = this;
        }
    }

    public class ParseSession : ParseObject
    {
        public ParseSession() : base("_Session")
        {
        }

        public static ParseQuery<ParseSession> Query
        {
            get { return new ParseQuery<ParseSession>("_Session"); }
        }

        public static Task<ParseSession> GetCurrentSessionAsync()
        {
            Dictionary<string, object> row = ParseUser.CurrentUser != null ? ParseUser.FindSession(ParseUser.CurrentUser.SessionToken) : null;
            if (row == null)
            {
                return ParseServer.Fail<ParseSession>(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token.");
            }
            return ParseServer.Done((ParseSession)FromRow("_Session", row, null));
        }
    }
}
