// Stand-in for the game's post server: the list of items other players have posted (advertised)
// in their stalls, for the newspaper.
using System;
using System.Collections.Generic;
using System.Linq;
using JallaRio.ServiceClient.Models;
using JallaRio.ServiceClient.StallService;
using JallaRio.ServiceClient.StallService.Responses;

namespace GameServer
{
    public class PostApi
    {
        private const int ListLimit = 30;

        private readonly ServerState _state;

        public PostApi(ServerState state)
        {
            _state = state;
        }

        /// <summary>
        /// Unsold posts of the other players, not expired, that the player's level may buy; newest first.
        /// </summary>
        public ApiResponse List(ApiRequest request)
        {
            string playerId = request["PlayerId"];
            int level = request.GetInt("Level", 0);
            long expiredBefore = DateTime.UtcNow.AddMinutes(-StallServer.PostExpiredAfterMinutes).Ticks;
            lock (_state.SyncRoot)
            {
                var posts = new List<KeyValuePair<long, PostItem>>();
                foreach (StallRecord stall in _state.Stalls.Values)
                {
                    PlayerRecord owner = _state.FindPlayer(stall.OwnerId);
                    if (owner == null || owner.Data.Guid == playerId)
                    {
                        continue;
                    }
                    foreach (BarnStory.ProtoData.StallItem item in stall.Items)
                    {
                        if (!item.IsPost || item.Status == StallItem.StallItemStatus.Sold || item.PostTime < expiredBefore || item.MinLevel > level)
                        {
                            continue;
                        }
                        posts.Add(new KeyValuePair<long, PostItem>(item.PostTime, new PostItem
                        {
                            PlayerId = owner.Data.Guid,
                            PlayerName = owner.Data.Name,
                            PlayerAvatar = owner.Data.Avatar.ToString(),
                            PlayerLevel = owner.Data.Level,
                            NeedHelp = _state.NeedsHelp(owner),
                            ItemId = item.ItemId,
                            Quantity = item.Quantity,
                            Price = item.Price
                        }));
                    }
                }
                return ApiResults.Ok(new PostResponse
                {
                    Items = posts.OrderByDescending(p => p.Key).Take(ListLimit).Select(p => p.Value).ToList()
                });
            }
        }
    }
}
