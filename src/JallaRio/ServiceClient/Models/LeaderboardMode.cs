namespace JallaRio.ServiceClient.Models
{
    /// <summary>
    /// 排行配置
    /// </summary>
    public enum LeaderboardCategory
    {
        /// <summary>
        /// 运送订单
        /// </summary>
        ShipOrder,
        /// <summary>
        /// 等级（农司等级）
        /// </summary>
        Level,
        /// <summary>
        /// 魅力值（涨幅）
        /// </summary>
        Charm
    }
    /// <summary>
    /// 排行模式
    /// </summary>
    public enum LeaderboardMode
    {
        /// <summary>
        /// 全部数据
        /// </summary>
        Global,
        /// <summary>
        /// 每周数据（跨禮拜有改變）
        /// </summary>
        Weekly,
        /// <summary>
        /// 每天数据（跨一天有改變）
        /// </summary>
        Daily,
        /// <summary>
        /// 好友数据
        /// </summary>
        Friend
    }
}
