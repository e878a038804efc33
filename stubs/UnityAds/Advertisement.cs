// Stand-in for the Unity Ads SDK and its ad servers: an ad is ready unless a test has taken it away; showing it shows nothing and ends at once as a finished view, which is reported with its gamerSid to the game server's reward callback.
using System;
using System.Net.Http;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
        public string gamerSid;
    }

    public static class Advertisement
    {
        /// <summary>Test hook: whether an ad is ready to show. Nothing in the game sets this.</summary>
        public static bool adReady = true;

        /// <summary>The game server's reward callback URL, as the ads dashboard sets it; the host points it at the server stand-in.</summary>
        public static string rewardCallback;

        static readonly HttpClient adServer = new HttpClient();

        public static bool isSupported
        {
            get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        public static void Initialize(string gameId, bool testMode)
        {
        }

        public static bool IsReady()
        {
            return adReady;
        }

        public static bool IsReady(string placementId)
        {
            return adReady;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            if (adReady)
                adServer.GetAsync(rewardCallback + "?sid=" + Uri.EscapeDataString(options.gamerSid));
            if (options != null && options.resultCallback != null)
                options.resultCallback(adReady ? ShowResult.Finished : ShowResult.Failed);
        }
    }
}
