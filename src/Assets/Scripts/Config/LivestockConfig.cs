namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// 动物
    /// </summary>
    public class LivestockConfig
    {
        /// <summary>
        /// A fresh record always starts as not newly unlocked.
        /// </summary>
        public LivestockConfig()
        {
            IsNew = false;
        }

        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 喂养费
        /// </summary>
        public int Fee1 { get; set; }
        /// <summary>
        /// Fee2 and Fee3 sit beside Fee1, which the comment above describes as a feeding fee.
        /// </summary>
        public int Fee2 { get; set; }
        public int Fee3 { get; set; }

        /// <summary>
        /// 动物对应建筑类型Id
        /// </summary>
        public int Building { get; set; }

        /// <summary>
        /// 动物的产出商品
        /// </summary>
        public int Product { get; set; }

        /// <summary>
        /// 动物的饲料
        /// </summary>
        public int Fodder { get; set; }

        /// <summary>
        /// 是否为新解锁动物
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// 动物所在资源包名
        /// </summary>
        public string AssetBundle { get; set; }

        /// <summary>
        /// 动物icon所在资源包名
        /// </summary>
        public string IconAssetBundle { get; set; }
    }
}
