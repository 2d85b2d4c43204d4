/*
 * Configuration for an achievement: an id, its AchievementManager type, a goods value, and an
 * int-keyed map of levels, each giving diamonds, exp, time and num.
 */
using System.Collections.Generic;
using Assets.Farm.Scripts.Data;
namespace Assets.Farm.Scripts.Config
{
    public class AchievementConfig
    {
        public int Id { get; set; }
        public AchievementManager.AchievementType Type { get; set; }
        public Dictionary<int, Achievement> AchiLevel;
        public int Goods;
    }

    public class Achievement
    {
        public int LevelID { get; set; }
        public int Diamond { get; set; }
        public int Exp { get; set; }
        public int Time { get; set; }
        public int Num { get; set; }
    }
}
