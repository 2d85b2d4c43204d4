using System;
using System.Collections.Generic;

namespace JallaRio.ServiceClient.Models {
    /// <summary>
    /// 玩家数据
    /// </summary>
    public class PlayerData {

        /// <summary>
        /// 玩家分组 D-C-B-A-S
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// 玩家Guid
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// 玩家短Id
        /// </summary>
        public string ShortId { get; set; }

        /// <summary>
        /// 玩家设备Id
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// 玩家平台Id
        /// </summary>
        public string SocialId { get; set; }

        /// <summary>
        /// 玩家社交平台
        /// </summary>
        public SocialPlatform SocialPlatform { get; set; }

        /// <summary>
        /// 玩家社交平台令牌
        /// </summary>
        public string SocialToken { get; set; }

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
        /// 金币
        /// </summary>
        public int Coins { get; set; }

        /// <summary>
        /// 钻石
        /// </summary>
        public int Diamonds { get; set; }

        /// <summary>
        /// 背包
        /// </summary>
        public Dictionary<int, int> Inventory { get; set; }

        /// <summary>
        /// 创建账号时间
        /// </summary>
        public DateTime RegisterTime { get; set; }

        /// <summary>
        /// 绑定时间
        /// </summary>
        public DateTime BindingTime { get; set; }

        /// <summary>
        /// 最后登录时间
        /// </summary>
        public DateTime LastLoginTime { get; set; }

        /// <summary>
        /// 是否在线
        /// </summary>
        public bool IsOnline { get; set; }

        /// <summary>
        /// 浏览器用户代理字串
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Ex:ios/android/unity.editor/standalone/webgl
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// 是否被封
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// 国家
        /// </summary>
        public string Country { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether this instance need help.
        /// </summary>
        /// <value><c>true</c> if need help; otherwise, <c>false</c>.</value>
        public bool NeedHelp { get; set; }

        /// <summary>
        /// Copy of this player; Group, SocialToken, Version and Platform are not copied and stay
        /// null.
        /// </summary>
        public PlayerData Clone() {
            var clone = new PlayerData {
                Guid = Guid,
                ShortId = ShortId,
                DeviceId = DeviceId,
                SocialId = SocialId,
                SocialPlatform = SocialPlatform,
                Name = Name,
                Level = Level,
                Avatar = Avatar,
                CustomAvatar = CustomAvatar,
                Coins = Coins,
                Diamonds = Diamonds,
                RegisterTime = RegisterTime,
                BindingTime = BindingTime,
                LastLoginTime = LastLoginTime,
                IsOnline = IsOnline,
                Disabled = Disabled,
                Country = Country,
                NeedHelp = NeedHelp,
            };

            // A null Inventory stays null in the clone rather than becoming empty.
            if (Inventory == null) {
                return clone;
            }

            // The dictionary is rebuilt entry by entry so the clone never shares the source's
            // Inventory instance.
            foreach (var i in Inventory) {
                // Created lazily, so an empty source Inventory leaves the clone's Inventory null.
                if (clone.Inventory == null) {
                    clone.Inventory = new Dictionary<int, int>();
                }

                clone.Inventory[i.Key] = i.Value;
            }

            return clone;
        }
    }
}
