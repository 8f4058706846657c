// Stand-in for Unity's social API (UnityEngine.SocialPlatforms) and assertions (UnityEngine.Assertions): nobody is signed in.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
    }
    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // No platform: nobody signs in and every report fails.
    class Local : ISocialPlatform, ILocalUser
    {
        internal static readonly Local Instance = new Local();
        public ILocalUser localUser { get { return this; } }
        public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
        public bool authenticated { get { return false; } }
        public string userName { get { return ""; } }
        public string id { get { return "0"; } }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        /// <summary>
        /// Active always gives this signed-out local platform and has no setter here, unlike Unity,
        /// where Social.Active can be set to another platform.
        /// </summary>
        public static ISocialPlatform Active { get { return Local.Instance; } }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        /// <summary>
        /// A failed check throws a plain System.Exception in this stub, where Unity throws
        /// UnityEngine.Assertions.AssertionException.
        /// </summary>
        public static void IsTrue(bool condition, string message = null) { if (!condition) throw new Exception("Assertion failed. " + message); }
    }
}
