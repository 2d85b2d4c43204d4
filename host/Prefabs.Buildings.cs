using Assets.Farm.Scripts;
using Language;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using static Host.Hierarchy;

namespace Host
{
    public static partial class Prefabs
    {
        public const string StoreButtonPath = "Prefabs/Store/StoreButton";
        public const string AnimalRowPath = "Prefabs/Store/AnimalItem";
        public const string TilePath = "Prefabs/Tile";
        public const string ClipboardButtonPath = "Prefabs/Edit/ClipboardButton";

        /// <summary>
        /// A clipboard row in edit mode: the icon dragged back onto the map, name and count.
        /// </summary>
        private static void ClipboardButtonPrefab(GameObject go)
        {
            go.AddComponent<RectTransform>();
            var row = go.AddComponent<Assets.Farm.Scripts.Controller.BuildingClipboardButton>();
            GameObject icon = Child(go, "Icon", typeof(Image), typeof(EditBuildingIcon));
            row.Icon = icon.GetComponent<Image>();
            row.IconController = icon.GetComponent<EditBuildingIcon>();
            row.Name = Child<Text>(go, "Name", typeof(LanguageText));
            row.Amount = Child<Text>(go, "Amount");
            Coded(go);
        }

        /// <summary>
        /// A shop row: the draggable icon, name, description, "n/limit", price with its currency,
        /// arrow, New tag, unlock level and charm; the row itself is a button.
        /// </summary>
        private static void StoreButtonPrefab(GameObject go)
        {
            go.AddComponent<RectTransform>();
            var row = go.AddComponent<StoreButton>();
            GameObject icon = Child(go, "Icon", typeof(Image), typeof(BuildingIconController));
            row.icon = icon.GetComponent<BuildingIconController>();
            row.icon.rt = icon.GetComponent<RectTransform>();
            row.Name = Child<Text>(go, "Name", typeof(LanguageText));
            row.Note = Child<Text>(go, "Note", typeof(LanguageText));
            row.Unlock = Child<Text>(go, "Unlock", typeof(LanguageText));
            Coded(go);
            row.Amount = Child<Text>(go, "Amount");
            row.Price = Child<Text>(go, "PriceGroup/Price");
            row.Currency = Child<Image>(go, "PriceGroup/Currency");
            row.Arrow = Child<Image>(go, "Arrow");
            row.NewTag = Child<Image>(go, "NewTag");
            row.CharmText = Child<Text>(go, "Charm");
            go.AddComponent<Button>().onClick.AddListener(row.OnClick);
        }

        /// <summary>
        /// The row's labels are written by its code, not translated from the editor's key at start.
        /// </summary>
        private static void Coded(GameObject row)
        {
            foreach (LanguageText label in row.GetComponentsInChildren<LanguageText>(true))
            {
                label.AutoInitialization = false;
            }
        }

        /// <summary>
        /// A shop row of the animal page, its icon dragged onto a pen.
        /// </summary>
        private static void AnimalRowPrefab(GameObject go)
        {
            go.AddComponent<RectTransform>();
            var row = go.AddComponent<AnimalUIController>();
            GameObject icon = Child(go, "Icon", typeof(Image), typeof(AnimalIconController));
            row.Icon = icon.GetComponent<AnimalIconController>();
            row.Name = Child<Text>(go, "Name", typeof(LanguageText));
            row.Note = Child<Text>(go, "Note", typeof(LanguageText));
            row.Unlock = Child<Text>(go, "Unlock", typeof(LanguageText));
            Coded(go);
            row.Amount = Child<Text>(go, "Amount");
            row.Price = Child<Text>(go, "Price");
            row.Currency = Child<Image>(go, "Currency");
            row.Arrow = Child<Image>(go, "Arrow");
            row.NewTag = Child<Image>(go, "NewTag");
        }

        /// <summary>
        /// A farm object's body as TouchController finds it: its tag, its layer (11 for placed
        /// buildings, which BuildingProperty turns to 10 while one moves) and a BoxCollider over
        /// its footprint of 4-unit tiles, standing on the ground.
        /// </summary>
        private static void Body(GameObject go, string tag, int layer, ExcelRow row)
        {
            int x = row == null ? 1 : row.GetInt("SizeX");
            int z = row == null ? 1 : row.GetInt("SizeY");
            go.tag = tag;
            go.layer = layer;
            var box = go.GetComponent<BoxCollider>();
            box.size = new Vector3(x * 4, 4, z * 4);
            box.center = new Vector3(0, 2, 0);
        }
    }
}
