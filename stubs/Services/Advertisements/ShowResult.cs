// Stand-in for Unity Ads' ShowResult (ads service replaced by a stand-in that shows nothing).
namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }
}
