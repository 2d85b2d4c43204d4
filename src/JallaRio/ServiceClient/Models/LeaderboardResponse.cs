namespace JallaRio.ServiceClient.Models {
    /// <summary>
    /// 排行榜
    /// </summary>
    public class LeaderboardResponse {

        /// <summary>
        /// 排行榜玩家数据
        /// </summary>
        public LeaderboardData[] TopPlayers { get; set; }

        /// <summary>
        /// 自己的数据
        /// </summary>
        public LeaderboardData MySelf { get; set; }

        /// <summary>
        /// 排行榜模式
        /// </summary>
        public string LeaderboardMode { get; set; }

        /// <summary>
        /// 排行榜类别
        /// </summary>
        public string LeaderboardCategory { get; set; }
    }
}
