using System;

namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// Short values are the stored column names; changing one splits existing records from new
    /// ones.
    /// </summary>
    public class AnalyticsKeys
    {
        // Default partition key of AnalyticsInstantiation
        public const string PartitionKey = "PartitionKey";

        // track sessions order
        public const string RowKey = "RowKey";

        // version of tracking keys, int
        public const string TrackingVersion = "tv";

        // new users or returning users, string
        public const string Group = "gp";

        // players' country
        public const string Country = "co";

        // players' platform, string
        public const string Platform = "pf";

        // players' OS version
        public const string OsVersion = "ov";

        // APP version
        public const string AppVersion = "av";

        // Channel
        public const string Channel = "ch";

        // session length, int
        public const string SessionLength = "k1";

        // player level, int
        public const string PlayerLevel = "k2";

        // time spent by players in different scenes
        public const string SceneTime = "k3";

        // upgrade times of silo, int
        public const string SiloLevel = "k4";

        // silo used amount, int
        public const string SiloUsed = "k5";

        // upgrade times of Barn, int
        public const string BarnLevel = "k6";

        // barn used amount, int
        public const string BarnUsed = "k7";

        /// <summary>
        /// Stall slot count.
        /// </summary>
        public const string StallSlots = "k8";

        // players reclaim blocks' amount in playscene, int
        public const string BlockAmount = "k9";

        // times of produce all goods in all barn, int
        [Obsolete("Use produce event instead, removed in tracking version 2")]
        public const string ProduceAmount = "k10";

        // good amount bought from other stalls, int
        [Obsolete("Use buy from stall event instead, removed in tracking version 2")]
        public const string BuyAmountFromStall = "k11";

        // all goods amount bought from official stores, int
        [Obsolete("Use buy from store event instead, removed in tracking version 2")]
        public const string BuyAmountFromStore = "k12";

        // good amount sold by players, int
        [Obsolete("Use sell in stall event instead, removed in tracking version 2")]
        public const string SellAmountInStall = "k13";

        // all amount of goods players used, int
        [Obsolete("Use goods consume event instead, removed in tracking version 2")]
        public const string UsedAmount = "k14";

        // amount of goods of orders fullfilled, int
        public const string OrderAmount = "k15";

        // player get experience when building buildings, int
        public const string ExpInBuild = "k16";

        // player get experience when restoring blocks, int
        public const string ExpInClean = "k17";

        // player get experience from other activities, int
        public const string ExpInOther = "k18";

        // diamonds exchanged from activities, int
        public const string DiamondsInOther = "k19";

        // balance of coin, int
        public const string CoinBalance = "k20";

        // balance of diamond, int
        public const string DiamondBalance = "k21";

        // balance of experience, int
        public const string ExpBalance = "k22";

        // coin increase amount after each session, int
        public const string CoinsIn = "k23";

        // coin decrease amount after each session, int
        public const string CoinsCost = "k24";

        // diamond increase amount, int
        public const string DiamondsIn = "k25";

        // diamonc decrease amount, int
        public const string DiamondsCost = "k26";

        // experience increase amount, int
        public const string ExpIn = "k27";

        // click ship's times
        public const string ClickShipTimes = "k28";

        // pay in app, int
        public const string IAPEvent = "e1";

        // clean restornable blocks, int
        public const string ReclaimEvent = "e2";

        // upgrade barn, int
        public const string BarnUpgradeEvent = "e3";

        // upgrade silo, int
        public const string SiloUpgradeEvent = "e4";

        // unlock new mod, int
        public const string UnlockFeatureEvent = "e5";

        /// <summary>
        /// Events e6 to e18 carry no comment; their meaning follows their names.
        /// </summary>
        public const string MapChestEvent = "e6";
        public const string AchievementEvent = "e7";
        public const string LevelUpEvent = "e8";
        public const string SpeedUpEvent = "e9";
        public const string ExpandSlotsEvent = "e10";
        public const string InstantOrderEvent = "e11";
        public const string DiamondsToGoodsEvent = "e12";
        public const string DeleteStallGoodsEvent = "e13";
        public const string ExchangeCodeEvent = "e14";
        public const string SignEvent = "e15";
        public const string PointsToGiftPackageEvent = "e16";
        public const string OpenGiftPackageEvent = "e17";
        public const string LotteryEvent = "e18";

        // play video ad, int
        public const string VideoAdEvent = "e19";
        /// <summary>
        /// Events e21 to e25 replace the obsolete k10 to k14 counters.
        /// </summary>
        public const string ShipOrderEvent = "e20";
        public const string ProduceEvent = "e21";
        public const string BuyFromStallEvent = "e22";
        public const string BuyFromStoreEvent = "e23";
        public const string SellInStallEvent = "e24";
        public const string GoodsConsumeEvent = "e25";

    }
}
