// Stand-in for how the game's servers show a player to clients: the player's own data and a
// friend entry.
using JallaRio.ServiceClient.Models;
using Newtonsoft.Json;

namespace GameServer
{
    public static class PlayerViews
    {
        /// <summary>
        /// A copy of the player's data with NeedHelp and IsOnline as they are now; callers hold SyncRoot.
        /// </summary>
        public static PlayerData Own(ServerState state, PlayerRecord player, bool isOnline)
        {
            PlayerData data = JsonConvert.DeserializeObject<PlayerData>(JsonConvert.SerializeObject(player.Data));
            data.NeedHelp = state.NeedsHelp(player);
            data.IsOnline = isOnline;
            return data;
        }

        public static FriendData Friend(ServerState state, PlayerRecord player)
        {
            return new FriendData
            {
                Guid = player.Data.Guid,
                SocialId = player.Data.SocialId,
                SocialPlatform = player.Data.SocialPlatform,
                Name = player.Data.Name,
                Level = player.Data.Level,
                Avatar = player.Data.Avatar,
                CustomAvatar = player.Data.CustomAvatar,
                NeedHelp = state.NeedsHelp(player)
            };
        }
    }
}
