// Stand-in for Unity Ads' Advertisement (ads service replaced by a stand-in that shows nothing).
using Services;

namespace UnityEngine.Advertisements
{
    /// <summary>
    /// Always supported; once initialized every placement is ready, and showing an ad shows nothing
    /// and reports Finished on the next frame.
    /// </summary>
    public static class Advertisement
    {
        public static bool isSupported
        {
            get { return true; }
        }

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized;
        }

        /// <summary>
        /// Before Initialize there is no ad to show, so the result is Failed.
        /// </summary>
        public static void Show(string placementId, ShowOptions options)
        {
            var result = isInitialized ? ShowResult.Finished : ShowResult.Failed;
            if (options != null && options.resultCallback != null)
            {
                var callback = options.resultCallback;
                NextFrame.Post(() => callback(result));
            }
        }
    }
}
