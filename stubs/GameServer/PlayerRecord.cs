// Stand-in for the account server's player record: the player's data and what hangs off it.
using System.Collections.Generic;
using JallaRio.ServiceClient.Models;

namespace GameServer
{
    public class PlayerRecord
    {
        public PlayerData Data { get; set; }

        /// <summary>
        /// Guids of the player's friends (friendship goes both ways).
        /// </summary>
        public List<string> Friends { get; set; } = new List<string>();

        /// <summary>
        /// The player's open help requests (fruit tree guids) and who answered them.
        /// </summary>
        public List<NeedHelpItem> HelpItems { get; set; } = new List<NeedHelpItem>();

        public List<string> RedeemedCodes { get; set; } = new List<string>();

        public string UtmSource { get; set; }
        public string UtmCampaign { get; set; }
    }
}
