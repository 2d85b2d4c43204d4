// Stand-in for the game's leaderboard server: scores kept per player and category, ranked for all
// time, this week, today or among friends.
using System;
using System.Collections.Generic;
using System.Linq;
using JallaRio.ServiceClient.Models;

namespace GameServer
{
    public class LeaderboardApi
    {
        private const int TopCount = 100;

        private readonly ServerState _state;

        public LeaderboardApi(ServerState state)
        {
            _state = state;
        }

        public ApiResponse Handle(ApiRequest request)
        {
            lock (_state.SyncRoot)
            {
                PlayerRecord player = _state.FindPlayer(request["PlayerId"]);
                string category = request["Category"];
                LeaderboardCategory parsed;
                if (player == null || !Enum.TryParse(category, out parsed))
                {
                    return ApiResults.Fail(ErrorCodes.InvalidParameter, "unknown player or category");
                }
                category = parsed.ToString();
                switch (request["Action"])
                {
                    case "u":
                        return Update(player, category, request);
                    case "l":
                        LeaderboardMode mode;
                        if (!Enum.TryParse(request["Mode"], out mode))
                        {
                            return ApiResults.Fail(ErrorCodes.InvalidParameter, "unknown mode");
                        }
                        return List(player, category, mode);
                    default:
                        return ApiResults.Fail(ErrorCodes.InvalidParameter, "unknown action");
                }
            }
        }

        private ApiResponse Update(PlayerRecord player, string category, ApiRequest request)
        {
            LeaderboardEntry entry = _state.Leaderboard.FirstOrDefault(e => e.Category == category && e.Data.Guid == player.Data.Guid);
            if (entry == null)
            {
                entry = new LeaderboardEntry { Category = category, Data = new LeaderboardData { Guid = player.Data.Guid } };
                _state.Leaderboard.Add(entry);
            }
            LeaderboardData data = entry.Data;
            data.Score = request.GetLong("Score", 0);
            data.ReachedTime = request.GetLong("TS", DateTime.UtcNow.Ticks);
            data.Name = request["Name"] ?? player.Data.Name;
            data.Level = request.GetInt("Level", player.Data.Level);
            data.Country = request["Country"] ?? player.Data.Country;
            data.SocialPlatform = request.GetEnum("SocialPlatform", player.Data.SocialPlatform);
            data.SocialId = request["SocialId"] ?? player.Data.SocialId;
            data.Avatar = request.GetInt("Avatar", player.Data.Avatar);
            data.CustomAvatar = request["CustomAvatar"] ?? player.Data.CustomAvatar;
            _state.Save();
            return ApiResults.Ok();
        }

        private ApiResponse List(PlayerRecord player, string category, LeaderboardMode mode)
        {
            DateTime today = DateTime.UtcNow.Date;
            long since = 0;
            if (mode == LeaderboardMode.Daily)
            {
                since = today.Ticks;
            }
            else if (mode == LeaderboardMode.Weekly)
            {
                since = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)).Ticks;
            }
            IEnumerable<LeaderboardEntry> entries = _state.Leaderboard.Where(e => e.Category == category && e.Data.ReachedTime >= since);
            if (mode == LeaderboardMode.Friend)
            {
                entries = entries.Where(e => e.Data.Guid == player.Data.Guid || player.Friends.Contains(e.Data.Guid));
            }
            List<LeaderboardData> ranked = entries
                .OrderByDescending(e => e.Data.Score)
                .ThenBy(e => e.Data.ReachedTime)
                .Select((e, index) => Ranked(e.Data, index + 1))
                .ToList();
            LeaderboardData myself = ranked.FirstOrDefault(d => d.Guid == player.Data.Guid) ?? new LeaderboardData
            {
                Guid = player.Data.Guid,
                Name = player.Data.Name,
                Level = player.Data.Level,
                Avatar = player.Data.Avatar,
                CustomAvatar = player.Data.CustomAvatar,
                SocialId = player.Data.SocialId,
                SocialPlatform = player.Data.SocialPlatform,
                Country = player.Data.Country
            };
            return ApiResults.Ok(new LeaderboardResponse
            {
                TopPlayers = ranked.Take(TopCount).ToArray(),
                MySelf = myself,
                LeaderboardMode = mode.ToString(),
                LeaderboardCategory = category
            });
        }

        private static LeaderboardData Ranked(LeaderboardData data, int rank)
        {
            return new LeaderboardData
            {
                Rank = rank,
                Score = data.Score,
                ReachedTime = data.ReachedTime,
                Guid = data.Guid,
                SocialId = data.SocialId,
                SocialPlatform = data.SocialPlatform,
                Name = data.Name,
                Level = data.Level,
                Avatar = data.Avatar,
                CustomAvatar = data.CustomAvatar,
                Country = data.Country
            };
        }
    }
}
