namespace JallaRio.ServiceClient.Models {
    /// <summary>
    /// 排行榜数据
    /// </summary>
    public class LeaderboardData {

        /// <summary>
        /// 名次
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// 分数
        /// </summary>
        public long Score { get; set; }
        
        /// <summary>
        /// 达成排行的时间
        /// </summary>
        public long ReachedTime { get; set; }

        /// <summary>
        /// 玩家Guid
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// 社交平台Id
        /// </summary>
        public string SocialId { get; set; }

        /// <summary>
        /// 社交平台
        /// </summary>
        public SocialPlatform SocialPlatform { get; set; }

        /// <summary>
        /// 玩家名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 玩家等级
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 玩家头像
        /// </summary>
        public int Avatar { get; set; }

        /// <summary>
        /// 自定义头像路径
        /// </summary>
        public string CustomAvatar { get; set; }

        /// <summary>
        /// 玩家国家
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// 玩家排名变化
        /// </summary>
        public int RankTrend { get; set; }
    }
}
