// Stands in for the Supersonic ads SDK: it starts, but has no rewarded video and no interstitial to show.
using System;

namespace Supersonic
{
    public static class SupersonicAds
    {
        public static bool IsStarted { get; private set; }

        public static void Start(string appKey, string userId)
        {
            IsStarted = true;
        }

        public static bool IsRewardedVideoAvailable(string placement)
        {
            return false;
        }

        public static bool ShowRewardedVideo(string placement, Action<bool> onClosed)
        {
            return false;
        }

        public static bool IsInterstitialReady()
        {
            return false;
        }

        public static bool ShowInterstitial()
        {
            return false;
        }
    }
}
