using System;

namespace Assets.Farm.Scripts.Helper
{
    /// <summary>
    /// The diamond price of skipping the rest of a wait: the remaining time times a rate, one
    /// diamond for every started block of seconds (at least one while any time is left, none when
    /// nothing is left). Producing goods costs one diamond per 5 minutes; finishing a building,
    /// bought from the shop or standing on the map, one per 10 minutes.
    /// </summary>
    public static class TimeToDiamondHelper
    {
        private const float ProducingSecondsPerDiamond = 300f;
        private const float BuildingSecondsPerDiamond = 600f;

        public static int ProducingTimeToDiamond(float restSeconds)
        {
            return ToDiamonds(restSeconds, ProducingSecondsPerDiamond);
        }

        public static int BuildingFromShopTimeToDiamond(float restSeconds)
        {
            return ToDiamonds(restSeconds, BuildingSecondsPerDiamond);
        }

        public static int BuildingOnMapTimeToDiamond(float restSeconds)
        {
            return ToDiamonds(restSeconds, BuildingSecondsPerDiamond);
        }

        private static int ToDiamonds(float restSeconds, float secondsPerDiamond)
        {
            if (float.IsNaN(restSeconds) || restSeconds <= 0)
            {
                return 0;
            }
            return Math.Max(1, (int)Math.Ceiling(restSeconds / secondsPerDiamond));
        }
    }
}
