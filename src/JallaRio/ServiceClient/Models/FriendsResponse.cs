using System.Collections.Generic;

namespace JallaRio.ServiceClient.Models {
    /// <summary>
    /// 好友
    /// </summary>
    public class FriendsResponse {

        /// <summary>
        /// 好友
        /// </summary>

        public List<FriendData> Friends { get; set; }
    }
}
