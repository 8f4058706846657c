// Stand-in for the Facebook SDK (Facebook.Unity): Init answers, but nobody can sign in here, so logins and Graph calls end in an error.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { IDictionary<string, object> ResultDictionary { get; } }
    public interface IAppRequestResult : IResult { IEnumerable<string> To { get; } }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }
        public string UserId { get; private set; }
        public string TokenString { get; private set; }
        public DateTime ExpirationTime { get; private set; }
    }

    public static class FB
    {
        const string NoSignIn = "Facebook sign-in is not available here";

        class Result : ILoginResult, IGraphResult, IAppRequestResult
        {
            public string Error { get { return NoSignIn; } }
            public bool Cancelled { get { return false; } }
            public AccessToken AccessToken { get { return null; } }
            /// <summary>
            /// ResultDictionary is always null in this stub, whereas in the Facebook SDK a
            /// successful Graph call fills it with the parsed response.
            /// </summary>
            public IDictionary<string, object> ResultDictionary { get { return null; } }
            public IEnumerable<string> To { get { return new string[0]; } }
            public override string ToString() { return "{\"error\":\"" + NoSignIn + "\"}"; }
        }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return false; } }
        /// <summary>
        /// AppId is always empty in this stub, while the Facebook SDK returns the app id set in the
        /// project's Facebook settings.
        /// </summary>
        public static string AppId { get { return ""; } }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (callback != null) callback(new Result());
        }

        public static void LogOut() { }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (callback != null) callback(new Result());
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (callback != null) callback(new Result());
        }
    }
}
