// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad plays; Show reports a result at once.
using System;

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
        public bool pause;
    }

    public static class Advertisement
    {
        // The result Show reports; a test may set another. Back to Finished on reset.
        public static ShowResult resultForTests = ShowResult.Finished;

        public static bool allowPrecache;

        private static bool isInitialized;

        static Advertisement()
        {
            EngineHost.OnReset += Clear;
        }

        private static void Clear()
        {
            resultForTests = ShowResult.Finished;
            allowPrecache = false;
            isInitialized = false;
        }

        public static void Initialize(string appId, bool testMode)
        {
            isInitialized = true;
        }

        public static bool isReady()
        {
            return isInitialized;
        }

        public static void Show(string zoneId, ShowOptions options)
        {
            Console.Out.WriteLine("[ad] unity ad shown (" + (zoneId ?? "default") + ")");
            if (options != null && options.resultCallback != null)
            {
                options.resultCallback(resultForTests);
            }
        }
    }
}
