/*
 * Holds treasure tables: a TreasureConfig owns a list of Treasure entries, each an award id, a
 * probability and an amount, with the award type defaulting to Goods. It also has an Id and a
 * ProbSum that nothing here fills; TreasureAccum holds three plain ints.
 */
using System.Collections.Generic;

namespace Assets.Farm.Scripts.Config
{
    public class Treasure
    {
        public Treasure()
        {
            AwardType = Config.AwardType.Goods;
        }
        public int AwardId { get; set; }
        public int Prob { get; set; }
        public int Amount { get; set; }

        public AwardType AwardType { get; set; }
    }

    public class TreasureConfig
    {
        public List<Treasure> List;
        public int ProbSum;
        public int Id;

        public TreasureConfig()
        {
            List = new List<Treasure>();
        }
    }

    public class TreasureAccum
    {
        public int Level;
        public int Accum;
        public int TreasureId;
    }
}
