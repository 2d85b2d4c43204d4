/*
 * Holds one order's data: required quantity per goods key, exp and money rewards, a ready flag,
 * and a discard flag with its time.
 */
using System;
using System.Collections.Generic;

namespace Assets.Farm.Scripts
{
    public class Order
    {
        public Order()
        {
            Goods = new Dictionary<int, int>();
        }

        public int Index { get; set; }

        public Dictionary<int, int> Goods { get; set; }

        public int Exp { get; set; }

        public int Money { get; set; }

        public bool Ok { get; set; }

        public bool Discard { get; set; }

        public DateTime DiscardTime { get; set; }
    }
}
