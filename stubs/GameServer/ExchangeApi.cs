// Stand-in for the game's exchange server: gift codes, each redeemed once per player.
using System.Collections.Generic;
using JallaRio.ServiceClient.Models;

namespace GameServer
{
    public class ExchangeApi
    {
        private readonly ServerState _state;

        public ExchangeApi(ServerState state)
        {
            _state = state;
        }

        public ApiResponse Exchange(ApiRequest request)
        {
            lock (_state.SyncRoot)
            {
                PlayerRecord player = _state.FindPlayer(request["PlayerId"]);
                if (player == null)
                {
                    return ApiResults.Fail(ErrorCodes.PlayerDataMissing, "unknown player");
                }
                string code = (request["Code"] ?? string.Empty).Trim();
                List<RewardItem> rewards;
                if (!_state.GiftCodes.TryGetValue(code, out rewards))
                {
                    return ApiResults.Fail(ErrorCodes.InvalidParameter, "unknown code");
                }
                if (player.RedeemedCodes.Contains(code))
                {
                    return ApiResults.Fail(ErrorCodes.NoPermission, "code already redeemed");
                }
                player.RedeemedCodes.Add(code);
                _state.Save();
                return ApiResults.Ok(new ExchangeResponse { Items = rewards });
            }
        }
    }
}
