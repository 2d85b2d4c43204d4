// Stand-in for Unity Ads' ShowOptions (ads service replaced by a stand-in that shows nothing).
using System;

namespace UnityEngine.Advertisements
{
    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }
}
