// Stand-in for the leaderboard server's row: one player's best score in one category.
using JallaRio.ServiceClient.Models;

namespace GameServer
{
    public class LeaderboardEntry
    {
        public string Category { get; set; }
        public LeaderboardData Data { get; set; }
    }
}
