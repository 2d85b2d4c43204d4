using JallaRio.Controllers;
using Language;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The loading screen's download line: its label translates itself ("Download Assets:"),
        /// the counter beside it, both in the layout group that shows them.
        /// </summary>
        private static void LoadingSenceDownload(GameObject root)
        {
            var c = root.GetComponent<LoadingSceneController>();
            c.Content = Child<HorizontalLayoutGroup>(root, "Content");
            c.DownloadProgressText = Child<Text>(root, "Content/DownloadProgressText", typeof(Text), typeof(LanguageText));
            c.DownloadProgressTextNum = Child<Text>(root, "Content/DownloadProgressTextNum");
        }
    }
}
