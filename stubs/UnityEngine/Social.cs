// Stand-in for Unity's social API (UnityEngine.SocialPlatforms) and assertions (UnityEngine.Assertions): nobody is signed in.
using System;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }
    public enum UserScope { Global, FriendsOnly }
    public enum TimeScope { Today, Week, AllTime }
    public interface IUserProfile { string userName { get; } string id { get; } bool isFriend { get; } UserState state { get; } Texture2D image { get; } }
    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
        bool underage { get; }
        IUserProfile[] friends { get; }
    }
    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
        bool hidden { get; }
        DateTime lastReportedDate { get; }
        void ReportProgress(Action<bool> callback);
    }
    public interface IAchievementDescription { string id { get; set; } string title { get; } }
    public interface IScore { string leaderboardID { get; set; } long value { get; set; } void ReportScore(Action<bool> callback); }
    public interface ILeaderboard { string id { get; set; } }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    class LocalUser : ILocalUser
    {
        public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
        public void Authenticate(Action<bool, string> callback) { if (callback != null) callback(false, "No social platform"); }
        public bool authenticated { get { return false; } }
        public bool underage { get { return false; } }
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }
        public string userName { get { return ""; } }
        public string id { get { return "0"; } }
        public bool isFriend { get { return false; } }
        public UserState state { get { return UserState.Offline; } }
        public Texture2D image { get { return null; } }
    }

    // No platform: nobody signs in and every report fails.
    class Local : ISocialPlatform
    {
        readonly ILocalUser m_user = new LocalUser();
        public ILocalUser localUser { get { return m_user; } }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { if (callback != null) callback(new IAchievementDescription[0]); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
        internal static readonly Local Instance = new Local();
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        static ISocialPlatform s_active;
        public static ISocialPlatform Active { get { return s_active ?? Local.Instance; } set { s_active = value; } }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(message + (userMessage == null ? "" : " " + userMessage)) { } }

    public static class Assert
    {
        public static bool raiseExceptions = true;
        static void Fail(string m, string user) { if (raiseExceptions) throw new AssertionException(m, user); Debug.LogAssertion(m + " " + user); }
        public static void IsTrue(bool c) { IsTrue(c, null); }
        public static void IsTrue(bool c, string message) { if (!c) Fail("Value was False", message); }
        public static void IsFalse(bool c) { IsFalse(c, null); }
        public static void IsFalse(bool c, string message) { if (c) Fail("Value was True", message); }
        public static void IsNull(object o) { IsNull(o, null); }
        public static void IsNull(object o, string message) { if (!(o == null || o is Object && (Object)o == null)) Fail("Value was not Null", message); }
        public static void IsNotNull(object o) { IsNotNull(o, null); }
        public static void IsNotNull(object o, string message) { if (o == null || o is Object && (Object)o == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T a, T b) { AreEqual(a, b, null); }
        public static void AreEqual<T>(T a, T b, string message) { if (!Equals(a, b)) Fail("Values are not equal. Expected: " + a + " == " + b, message); }
        public static void AreNotEqual<T>(T a, T b) { AreNotEqual(a, b, null); }
        public static void AreNotEqual<T>(T a, T b, string message) { if (Equals(a, b)) Fail("Values are equal. Expected: " + a + " != " + b, message); }
    }
}
