/*
 * Holds one notice's content, its reward and its presentation options.
 */
namespace Assets.Farm.Scripts.Notice
{
    public class NoticeData
    {
        public string Id;
        public int Reward;
        public AutoPopUp AutoPopUp;
        public string AssetBundleName;//预设资源包名，可选
        public string Body;
    }
}
