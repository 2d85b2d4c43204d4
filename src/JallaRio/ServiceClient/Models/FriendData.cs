namespace JallaRio.ServiceClient.Models {
    /// <summary>
    /// 好友
    /// </summary>
    public class FriendData {

        /// <summary>
        /// 好友Guid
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
        /// 好友名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 好友等级
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 好友头像
        /// </summary>
        public int Avatar { get; set; }

        /// <summary>
        /// 自定义头像路径
        /// </summary>
        public string CustomAvatar { get; set; }

        /// <summary>
        /// 是否可以提供帮助
        /// </summary>
        public bool NeedHelp { get; set; }
    }
}
