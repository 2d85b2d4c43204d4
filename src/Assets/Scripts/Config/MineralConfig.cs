/*
 * Pairs a mineral id with a goods id and a probability list that the constructor starts empty
 * rather than null.
 */
using System.Collections.Generic;

namespace Assets.Farm.Scripts.Config
{
    public class MineralConfig
    {
        public MineralConfig()
        {
            Probability = new List<int>();
        }

        public int Id { get; set; }

        public int GoodsId { get; set; }

        public List<int> Probability { get; set; }
    }
}
