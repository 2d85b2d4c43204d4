// Stand-in for the game's account server: auto recovery, social binding, name changes, player
// data updates, friends (list, add by guid, short id or social id, delete, update) and player status.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JallaRio.ServiceClient.Models;
using Newtonsoft.Json;

namespace GameServer
{
    public class AccountApi
    {
        private readonly ServerState _state;

        public AccountApi(ServerState state)
        {
            _state = state;
        }

        public ApiResponse Handle(string name, ApiRequest request)
        {
            lock (_state.SyncRoot)
            {
                PlayerRecord player = _state.FindPlayer(request["PlayerId"]);
                if (player == null)
                {
                    return ApiResults.Fail(ErrorCodes.PlayerDataMissing, "unknown player");
                }
                switch (name)
                {
                    case "autorecovery":
                        return ApiResults.Ok(new AutoRecoveryResponse { DeviceId = player.Data.DeviceId });
                    case "socialbinding":
                        return Bind(player, request);
                    case "changename":
                        return ChangeName(player, request);
                    case "updateplayerdata":
                        return UpdatePlayerData(player, request);
                    case "friends":
                        return Friends(player, request);
                    case "playerstatus":
                        return PlayerStatus(player);
                    default:
                        return null;
                }
            }
        }

        private ApiResponse Bind(PlayerRecord player, ApiRequest request)
        {
            string socialId = request["SocialId"];
            SocialPlatform platform = request.GetEnum("SocialPlatform", SocialPlatform.Guest);
            if (string.IsNullOrEmpty(socialId) || platform == SocialPlatform.Guest)
            {
                return ApiResults.Fail(ErrorCodes.InvalidParameter, "social id missing");
            }
            PlayerRecord holder = _state.FindBySocial(socialId, platform);
            if (holder != null && holder != player)
            {
                return ApiResults.Fail(ErrorCodes.SocialBindingExists, "bound to another player");
            }
            player.Data.SocialId = socialId;
            player.Data.SocialPlatform = platform;
            player.Data.BindingTime = DateTime.UtcNow;
            _state.Save();
            return ApiResults.Ok();
        }

        private ApiResponse ChangeName(PlayerRecord player, ApiRequest request)
        {
            string name = (request["Name"] ?? string.Empty).Trim();
            if (name.Length == 0 || name.Length >= 30)
            {
                return ApiResults.Fail(ErrorCodes.InvalidName, "invalid name");
            }
            player.Data.Name = name;
            player.Data.Avatar = request.GetInt("Avatar", player.Data.Avatar);
            _state.Save();
            return ApiResults.Ok();
        }

        private ApiResponse UpdatePlayerData(PlayerRecord player, ApiRequest request)
        {
            player.Data.Level = request.GetInt("Level", player.Data.Level);
            player.Data.Coins = request.GetInt("Coins", player.Data.Coins);
            player.Data.Diamonds = request.GetInt("Diamonds", player.Data.Diamonds);
            if (!string.IsNullOrEmpty(request["Inventory"]))
            {
                var inventory = JsonConvert.DeserializeObject<Dictionary<int, int>>(request["Inventory"]);
                if (player.Data.Inventory == null)
                {
                    player.Data.Inventory = new Dictionary<int, int>();
                }
                foreach (KeyValuePair<int, int> entry in inventory ?? new Dictionary<int, int>())
                {
                    player.Data.Inventory[entry.Key] = entry.Value;
                }
            }
            player.UtmSource = request["UtmSource"] ?? player.UtmSource;
            player.UtmCampaign = request["UtmCampaign"] ?? player.UtmCampaign;
            _state.Save();
            return ApiResults.Ok();
        }

        private ApiResponse PlayerStatus(PlayerRecord player)
        {
            StallRecord stall;
            bool selling = _state.Stalls.TryGetValue(player.Data.Guid, out stall)
                && stall.Items.Any(i => i.Status != JallaRio.ServiceClient.StallService.StallItem.StallItemStatus.Sold);
            return ApiResults.Ok(new PlayerStatusResponse { HasSelling = selling });
        }

        private ApiResponse Friends(PlayerRecord player, ApiRequest request)
        {
            string[] keys = request.GetList("F");
            switch (request["Action"])
            {
                case "list":
                    return FriendList(player.Friends.Select(_state.FindPlayer).Where(f => f != null));
                case "add":
                    return AddFriends(player, keys.Select(_state.FindPlayer));
                case "adds":
                    return AddFriends(player, keys.Select(_state.FindByShortId));
                case "addf":
                    SocialPlatform platform = request.GetEnum("P", SocialPlatform.Guest);
                    return AddFriends(player, keys.Select(k => _state.FindBySocial(k, platform)));
                case "delete":
                    foreach (PlayerRecord friend in keys.Select(_state.FindPlayer).Where(f => f != null))
                    {
                        player.Friends.Remove(friend.Data.Guid);
                        friend.Friends.Remove(player.Data.Guid);
                    }
                    _state.Save();
                    return ApiResults.Ok();
                case "update":
                    return UpdateFriends(player, keys);
                default:
                    return ApiResults.Fail(ErrorCodes.InvalidParameter, "unknown action");
            }
        }

        /// <summary>
        /// Befriends every player found (both ways) and answers them all, old friends included.
        /// </summary>
        private ApiResponse AddFriends(PlayerRecord player, IEnumerable<PlayerRecord> found)
        {
            List<PlayerRecord> friends = found.Where(f => f != null && f != player).Distinct().ToList();
            foreach (PlayerRecord friend in friends)
            {
                if (!player.Friends.Contains(friend.Data.Guid))
                {
                    player.Friends.Add(friend.Data.Guid);
                }
                if (!friend.Friends.Contains(player.Data.Guid))
                {
                    friend.Friends.Add(player.Data.Guid);
                }
            }
            _state.Save();
            return FriendList(friends);
        }

        /// <summary>
        /// Entries "Guid_Base64(Name)_Level_Avatar_Base64(CustomAvatar)": what the player saw of a
        /// friend's farm, written to that friend.
        /// </summary>
        private ApiResponse UpdateFriends(PlayerRecord player, string[] entries)
        {
            foreach (string entry in entries)
            {
                string[] parts = entry.Split('_');
                if (parts.Length < 4 || !player.Friends.Contains(parts[0]))
                {
                    continue;
                }
                PlayerRecord friend = _state.FindPlayer(parts[0]);
                if (friend == null)
                {
                    continue;
                }
                try
                {
                    friend.Data.Name = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
                    if (parts.Length > 4)
                    {
                        friend.Data.CustomAvatar = Encoding.UTF8.GetString(Convert.FromBase64String(parts[4]));
                    }
                }
                catch (FormatException)
                {
                    return ApiResults.Fail(ErrorCodes.InvalidParameter, "bad friend entry " + entry);
                }
                int level;
                int avatar;
                if (int.TryParse(parts[2], out level))
                {
                    friend.Data.Level = level;
                }
                if (int.TryParse(parts[3], out avatar))
                {
                    friend.Data.Avatar = avatar;
                }
            }
            _state.Save();
            return ApiResults.Ok();
        }

        private ApiResponse FriendList(IEnumerable<PlayerRecord> friends)
        {
            return ApiResults.Ok(new FriendsResponse { Friends = friends.Select(f => PlayerViews.Friend(_state, f)).ToList() });
        }
    }
}
