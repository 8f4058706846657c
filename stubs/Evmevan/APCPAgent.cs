// Stand-in for Evmevan's cross-promotion plug-in (Evmevan.APCP): there are no promotions or deep links here; a shown interstitial closes at once.
using System;

namespace Evmevan.APCP
{
    public class APCPAgent
    {
        static readonly APCPAgent s_instance = new APCPAgent();
        public static APCPAgent Instance { get { return s_instance; } }

        public void initClient(Action onInitialized) { if (onInitialized != null) onInitialized(); }
        public void setCustomUserId(string userId) { }
        public void showInterstitial(string placement, Action onClosed = null) { if (onClosed != null) onClosed(); }
        public void showMoreGame(Action onClosed) { if (onClosed != null) onClosed(); }
        public string getDeepLinkData() { return null; }
        public void removeDeepLinkData() { }
    }
}
