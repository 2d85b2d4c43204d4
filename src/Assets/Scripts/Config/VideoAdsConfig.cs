using System;
using System.Collections.Generic;

namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// 视频奖励配置
    /// </summary>
    public class VideoAdsConfig
    {
        /// <summary>
        /// Type is a plain int currency code rather than the TypeId used by the other configs.
        /// </summary>
        public VideoAdsConfig()
        {

        }

        /// <summary>
        /// 货币类型
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 默认数量
        /// </summary>
        public int Amount { get; set; }

        /// <summary>
        /// This list is never created in the constructor, so it stays null until assigned.
        /// </summary>
        public List<int> Probabilities { get; set; }
    }
}
