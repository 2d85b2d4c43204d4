using JallaRio.Controllers;
using Language;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The reward screens' rows and cards: achievement rows, gift-box packages, promotion cards,
    /// and the achievement popup of the message box.
    /// </summary>
    public static partial class Prefabs
    {
        public const string AchieveItemPath = "Prefabs/AchieveItem";
        public const string GiftBoxPath = "Prefabs/GiftBox/GiftBox";
        public const string GiftBoxItemPath = "Prefabs/GiftBox/GiftBoxItem";
        public const string BonusItemPath = "Prefabs/Bonus/BonusItem";
        public const string BonusGiftItemPath = "Prefabs/Bonus/BonusGiftItem";

        /// <summary>
        /// One achievement row: title, note, progress bar, three trophies, the rewards and the
        /// claim button, and the icon that flies from it when claimed.
        /// </summary>
        private static void AchieveItem(GameObject go)
        {
            go.AddComponent<RectTransform>();
            var item = go.AddComponent<AchievementItemController>();
            Children(go,
                "BarBtn/BarImage", typeof(Image),
                "BarBtn/Text", typeof(Text), typeof(LanguageText),
                "Trophy1", typeof(Image), "Trophy2", typeof(Image), "Trophy3", typeof(Image),
                "Exp/Amount", typeof(Text),
                "Diamond/Amount", typeof(Text),
                "Title", typeof(Text), typeof(LanguageText),
                "Note", typeof(Text), typeof(LanguageText),
                "btn_Reward", typeof(Image), typeof(Button),
                "Icon");
            Child<Button>(go, "btn_Reward").onClick.AddListener(item.OnClick);
            // The bar's text is the code's (progress or "Reward"), not the label's own key.
            Child<LanguageText>(go, "BarBtn/Text").AutoInitialization = false;
            GameObject fly = GameObject.CreateAsset("RewardFly");
            fly.AddComponent<Image>();
            Child(fly, "Text", typeof(Text));
            item.RewardPrefab = fly;
        }

        private static void GiftBox(GameObject go)
        {
            go.AddComponent<RectTransform>();
            Children(go, "Icon/Amount", typeof(Text), "btn_exchange", typeof(Image), typeof(Button), "possible/Content/unknownItems");
        }

        private static void GiftBoxItem(GameObject go)
        {
            go.AddComponent<Image>();
            Child(go, "Amount", typeof(Text));
        }

        /// <summary>
        /// One promotion card: the bundle's icon, its base and total amounts, the bonus, the price
        /// on the buy button and the gifts that come with it.
        /// </summary>
        private static void BonusItem(GameObject go)
        {
            Components(go, typeof(Image), typeof(Button));
            Children(go,
                "btn_buy", typeof(Button),
                "btn_buy/Text_Price", typeof(Text),
                "Icon/Image", typeof(Image),
                "Original/Original_Icon", typeof(Image),
                "Original/Original_Quantity", typeof(Text),
                "Total/Total_Icon", typeof(Image),
                "Total/Total_Quantity", typeof(Text),
                "Total/Total_Quantity/Total_Quantity", typeof(Text),
                "Bonus_Rate/Text", typeof(Text),
                "Bonus_Quantity", typeof(Text),
                "Bonus_Quantity/Bonus_Quantity", typeof(Text),
                "itemsContent");
        }

        private static void BonusGiftItem(GameObject go)
        {
            go.AddComponent<Image>();
            Child(go, "Text", typeof(Text));
        }

        /// <summary>
        /// The message box's achievement popup (MessageBox.ObtainedAchievement): three trophies,
        /// title and note; a tap hides it.
        /// </summary>
        internal static ObtainedAchievementMsgController ObtainedAchievement(GameObject messageBox)
        {
            const string popup = "ObtainedAchievement";
            Children(messageBox,
                popup + "/Trophy/Trophy1", popup + "/Trophy/Trophy2", popup + "/Trophy/Trophy3",
                popup + "/Title", typeof(Text), typeof(LanguageText),
                popup + "/Note", typeof(Text), typeof(LanguageText));
            var controller = Child<ObtainedAchievementMsgController>(messageBox, popup);
            // A tap on the popup puts it away.
            Child<Button>(messageBox, popup, typeof(Image)).onClick.AddListener(controller.Hide);
            controller.gameObject.SetActive(false);
            return controller;
        }
    }
}
