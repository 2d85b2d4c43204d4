/*
 * Holds one decoration's shop, charm and availability settings, and prices it by quantity with an
 * optional cap.
 */
using System;
using UnityEngine;

namespace Assets.Farm.Scripts.Config
{
    public class DecorationsConfig
    {
        public int Id { get; set; }
        public int Group2 { get; set; }
        public CurrencyType Currency { get; set; }
        public int BasicPrice { get; set; }
        public int MaxQuantity { get; set; }
        public int Ascending { get; set; }
        public int MaxPrice { get; set; }
        public int BasicCharm { get; set; }
        public int AscendingCharm { get; set; }
        public int MaxCharm { get; set; }
        public DateTime StartingTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// Grows linearly as BasicPrice + quantity × Ascending and is capped at MaxPrice only when
        /// MaxPrice is positive. For example, a base of 100, a step of 20 and quantity 3 give 160,
        /// or 150 when MaxPrice is 150.
        /// </summary>
        public int GetPrice(int quantity)
        {
            return MaxPrice > 0 ? Mathf.Min(MaxPrice, BasicPrice + quantity * Ascending) : BasicPrice + quantity * Ascending;
        }

        /// <summary>
        /// Returns the same price as the overload above, paired with the configured currency.
        /// </summary>
        public void GetPrice(int quantity, out CurrencyType currency, out int price)
        {
            price = GetPrice(quantity);
            currency = Currency;
        }

        public bool Permanent { get; set; }
    }
}
