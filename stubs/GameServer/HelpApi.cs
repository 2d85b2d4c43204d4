// Stand-in for the game's help server: a player asks for help with fruit trees, friends give it,
// the owner reads the answers and deletes the requests.
using System.Collections.Generic;
using System.Linq;
using JallaRio.ServiceClient.Models;

namespace GameServer
{
    public class HelpApi
    {
        private readonly ServerState _state;

        public HelpApi(ServerState state)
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
                string[] guids = request.GetList("Guid");
                switch (name)
                {
                    case "needhelp":
                        return NeedHelp(player, guids);
                    case "givehelp":
                        return GiveHelp(player, request["PlayerName"], _state.FindPlayer(request["ReceiverId"]), guids);
                    case "deletehelp":
                        return DeleteHelp(player, guids);
                    case "needhelpitems":
                        PlayerRecord receiver = _state.FindPlayer(request["ReceiverId"]);
                        if (receiver == null)
                        {
                            return ApiResults.Fail(ErrorCodes.PlayerDataMissing, "unknown receiver");
                        }
                        return ApiResults.Ok(new NeedHelpItemsResponse { Items = receiver.HelpItems.ToList() });
                    default:
                        return null;
                }
            }
        }

        private ApiResponse NeedHelp(PlayerRecord player, string[] guids)
        {
            if (guids.Length == 0)
            {
                return ApiResults.Fail(ErrorCodes.InvalidParameter, "no guid");
            }
            foreach (string guid in guids)
            {
                NeedHelpItem item = player.HelpItems.FirstOrDefault(h => h.Guid == guid);
                if (item == null)
                {
                    player.HelpItems.Add(new NeedHelpItem { Guid = guid });
                }
            }
            _state.Save();
            return ApiResults.Ok();
        }

        /// <summary>
        /// Answers the receiver's open requests among the guids; fails when none was open.
        /// </summary>
        private ApiResponse GiveHelp(PlayerRecord giver, string giverName, PlayerRecord receiver, string[] guids)
        {
            if (receiver == null || receiver == giver)
            {
                return ApiResults.Fail(ErrorCodes.InvalidParameter, "unknown receiver");
            }
            List<NeedHelpItem> open = receiver.HelpItems.Where(h => guids.Contains(h.Guid) && string.IsNullOrEmpty(h.GiverId)).ToList();
            if (open.Count == 0)
            {
                return ApiResults.Fail(ErrorCodes.InvalidParameter, "no open request");
            }
            foreach (NeedHelpItem item in open)
            {
                item.GiverId = giver.Data.Guid;
                item.GiverName = string.IsNullOrEmpty(giverName) ? giver.Data.Name : giverName;
            }
            _state.Save();
            return ApiResults.Ok();
        }

        private ApiResponse DeleteHelp(PlayerRecord player, string[] guids)
        {
            var failed = new List<string>();
            foreach (string guid in guids)
            {
                if (player.HelpItems.RemoveAll(h => h.Guid == guid) == 0)
                {
                    failed.Add(guid);
                }
            }
            _state.Save();
            return ApiResults.Ok(new DeleteHelpResponse { FailedList = failed });
        }
    }
}
