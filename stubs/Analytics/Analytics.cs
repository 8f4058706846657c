// Stands in for Unity Analytics: events are accepted and recorded nowhere.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }

    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string userId)
        {
            return AnalyticsResult.AnalyticsDisabled;
        }

        public static AnalyticsResult CustomEvent(string eventName, IDictionary<string, object> eventData)
        {
            return AnalyticsResult.AnalyticsDisabled;
        }
    }
}
