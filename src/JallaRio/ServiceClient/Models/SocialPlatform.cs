namespace JallaRio.ServiceClient.Models
{
    /// <summary>
    /// Guest is 0, so an unset SocialPlatform reads as Guest, and new platforms appended at the end
    /// keep the existing numbers.
    /// </summary>
    public enum SocialPlatform
    {
        /// <summary>
        /// 游客平台
        /// </summary>
        Guest,
        /// <summary>
        /// facebook
        /// </summary>
        Facebook,
        /// <summary>
        /// google play games
        /// </summary>
        Google,
        /// <summary>
        /// Twitter
        /// </summary>
        Twitter,
        /// <summary>
        /// 苹果游戏中心
        /// </summary>
        AppleGameCenter,
    }
}
