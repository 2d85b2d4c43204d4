using JallaRio.ServiceClient.StallService;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The prefabs the trade screens reference: an order card, a goods cell, a stall cell, the
    /// flying coin, and a newspaper page with its post.
    /// </summary>
    public static partial class Prefabs
    {
        public const string OrderSynopsisPath = "Prefabs/Trade/OrderSynopsis";
        public const string GoodsItemPath = "Prefabs/Trade/GoodsItem";
        public const string StallItemPath = "Prefabs/Trade/StallItem";
        public const string FlyCoinPath = "Prefabs/Trade/FlyCoin";
        public const string PaperPath = "Prefabs/Trade/Paper";
        public const string PaperItemPath = "Prefabs/Trade/PaperItem";

        private static void OrderSynopsisPrefab(GameObject go)
        {
            var card = go.AddComponent<OrderSynopsis>();
            card.CountDownUi = Child(go, "CountDown");
            card.TearingUi = Child(go, "CountDown/Tearing");
            // Under the discard countdown: renew the order at once for a diamond.
            Child<Button>(go, "CountDown/BtnSpeedUp", typeof(Image)).onClick.AddListener(card.SpeedUp);
            go.AddComponent<Button>().onClick.AddListener(card.OnClick);
        }

        private static void GoodsItemPrefab(GameObject go)
        {
            var item = go.AddComponent<GoodsItem>();
            go.AddComponent<Button>().onClick.AddListener(item.OnClick);
        }

        private static void FlyCoinPrefab(GameObject go)
        {
            go.AddComponent<Image>();
            Child(go, "Text", typeof(Text));
        }

        private static void PaperPrefab(GameObject go)
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<PaperController>().PaperItemPrefab = Resources.Load<PaperItemController>(PaperItemPath);
        }
    }
}
