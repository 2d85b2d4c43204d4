/*
 * Holds one level's settings as plain get/set properties with no logic; the ints default to 0 and
 * the three Percent values to 0f until assigned.
 */
namespace Assets.Farm.Scripts.Config
{
    public class LevelConfig
    {
        public int Exp { get; set; }

        public int OrderCount { get; set; }

        public int Order { get; set; }

        public int Kind { get; set; }

        public int Time { get; set; }

        public int Farmland { get; set; }

        public float Percent { get; set; }

        public float Percent1 { get; set; }

        public float Percent2 { get; set; }

    }
}
