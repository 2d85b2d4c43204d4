/*
 * Shows a floating tooltip for goods, animals or buildings in three forms. The description form
 * shows name, text and time. The small form shows name with time or stock. The big form shows
 * name, stock, time and up to four material icons. Start publishes the panel through the static
 * Init, creates four reusable GoodsItem slots and hides the small and big panels. Each Show method
 * sets IsShowing, activates its panel and positions the tooltip. None of them deactivates the
 * other panels; Hide clears the flag and deactivates all three.
 */
using System.Collections.Generic;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Language;
using UnityEngine;
using UnityEngine.UI;

namespace JallaRio.Controllers
{
    public class GoodsDetailPanel : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it is null until this panel has started; the last panel to start
        /// wins.
        /// </summary>
        public static GoodsDetailPanel Init;
        public GameObject SmallPanel;
        public GameObject BigPanel;
        public GameObject DescriptionPanel;
        public Text SmallName;
        public Text SmallDetail;
        public Text BigName;
        public Text BigStorage;
        public Text BigTimer;
        public Text DescriptionDetail;
        public Text DescriptionName;
        public Text DescriptionTime;
        public GameObject DescriptionTimeIcon;
        public GoodsItem GoodsItemPrefab;
        public GridLayoutGroup GoodsContainer;
        private List<GoodsItem> _goodsItems;
        private Canvas _canvas;

        public bool IsShowing;

        private void Start()
        {
            Init = this;
            _goodsItems = new List<GoodsItem>();
            _canvas = transform.GetComponentInParent<Canvas>();
            // ShowBigDetail reuses these four slots for materials instead of creating items per
            // call.
            for (int i = 0; i < 4; i++)
            {
                GoodsItem item = Instantiate(GoodsItemPrefab);
                item.transform.SetParent(GoodsContainer.transform,false);
                _goodsItems.Add(item);
            }
            SmallPanel.SetActive(false);
            BigPanel.SetActive(false);
            IsShowing = false;
        }

        public void SetPosition(Vector2 touchPisi)
        {
            // The (-50, 50) canvas-unit offset is multiplied by scaleFactor to get screen pixels,
            // placing the tooltip up and left of the touch. With scaleFactor 2 it moves (-100,
            // 100).
            transform.position = touchPisi + new Vector2(-50, 50)*_canvas.scaleFactor;
        }

        public void ShowDescription(int goodsId, Vector2 touchPisi, Category category=Category.Goods)
        {
            IsShowing = true;

            string name = string.Empty;
            string desc = string.Empty;
            // Animals never set a time, so their time row stays hidden.
            int time = 0;
            switch (category)
            {
                case Category.Goods:
                    name = Language.LanguageService.GetFromFile("Name", "goods_" + goodsId);
                    desc = Language.LanguageService.GetFromFile("Description", "desc_goods_" + goodsId);
                    time = ConfigModel.GoodsConfigs[goodsId].Time;
                    break;
                case Category.Animal:
                    name = Language.LanguageService.GetFromFile("Name", "Livestock_" + goodsId);
                    desc = Language.LanguageService.GetFromFile("Description", "desc_Livestock_" + goodsId);
                    break;
                case Category.Building:
                    name = Language.LanguageService.GetFromFile("Name", "building_" + goodsId);
                    desc = Language.LanguageService.GetFromFile("Description", "desc_building_" + goodsId);
                    time = ConfigModel.BuildingConfigs[goodsId].Time;
                    break;
            }
            DescriptionPanel.SetActive(true);
            DescriptionName.text = name;
            DescriptionDetail.text = desc;
            if (time > 0)
            {
                DescriptionTime.text = TimeFormatter.FormatWithUnit(time);
                DescriptionTime.gameObject.SetActive(true);
                DescriptionTimeIcon.gameObject.SetActive(true);
            }
            else
            {
                DescriptionTime.gameObject.SetActive(false);
                DescriptionTimeIcon.gameObject.SetActive(false);
            }
            // Unlike SetPosition, the touch point is used directly, without the offset.
            transform.position = touchPisi;
        }

        public void ShowSmallDetail(int goodsId, int pos)
        {
            IsShowing = true;
            SmallPanel.SetActive(true);
            SmallName.text = Language.LanguageService.GetFromFile("Name", "goods_" + goodsId);
            // Goods with a build time show that time. Timeless goods show their current stock
            // instead.
            if (ConfigModel.GoodsConfigs[goodsId].Time != 0)
            {
                SmallDetail.text = TimeFormatter.FormatWithUnit(ConfigModel.GoodsConfigs[goodsId].Time);
            }
            else
            {
                SmallDetail.text = $"Storage:{GameDataManager.GameData.GoodsStock[goodsId]}";
            }
            // pos indexes the five preset offsets at the end of the class, so it must be 0 to 4.
            transform.localPosition = _smallPositions[pos];
        }

        public void ShowBigDetail(int goodsId, int pos)
        {
            IsShowing = true;
            BigPanel.SetActive(true);
            GoodsConfig config = ConfigModel.GoodsConfigs[goodsId];
            BigName.text = Language.LanguageService.GetFromFile("Name", "goods_" + goodsId);
            // For goods with no time, BigStorage and BigTimer keep the text of the previous call.
            if (config.Time != 0)
            {
                BigStorage.text = GameDataManager.GameData.GoodsStock[goodsId].ToString();
                BigTimer.text = TimeFormatter.FormatWithUnit(config.Time);
            }

            for (int j = 0; j < config.Materials.Count; j++)
            {
                _goodsItems[j].SetNeedGoods(config.Materials[j].Id, config.Materials[j].Amount,false);
                _goodsItems[j].gameObject.SetActive(true);
            }
            // Unused slots are hidden so fewer than four materials leave no stale icons.
            for (int j = config.Materials.Count; j < 4; j++)
            {
                _goodsItems[j].gameObject.SetActive(false);
            }

            // Three or four materials shrink each icon to 0.8 so they fit the grid.
            if (config.Materials.Count > 2)
            {
                for (int j = 0; j < config.Materials.Count; j++)
                {
                    _goodsItems[j].transform.localScale=new Vector3(0.8f,0.8f,1);
                }
            }
            else
            {
                for (int j = 0; j < config.Materials.Count; j++)
                {
                    _goodsItems[j].transform.localScale = Vector3.one;
                }
            }

            transform.localPosition = _bigPosition[pos];
        }

        public void Hide()
        {
            IsShowing = false;
            if (SmallPanel.activeSelf)
            {
                SmallPanel.SetActive(false);
            }
            if (BigPanel.activeSelf)
            {
                BigPanel.SetActive(false);
            }
            if (DescriptionPanel.activeSelf)
            {
                DescriptionPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Preset local positions for the small panel, indexed by the pos argument of
        /// ShowSmallDetail.
        /// </summary>
        readonly Vector2[] _smallPositions =
        {
            new Vector2(-50, 13),
            new Vector2(-24, 114),
            new Vector2(-376, 154),
            new Vector2(-415, 86),
            new Vector2(-435, -32)
        };
        /// <summary>
        /// Preset local positions for the big panel, indexed by the pos argument of ShowBigDetail.
        /// </summary>
        readonly Vector2[] _bigPosition =
        {
            new Vector2(-209, 84),
            new Vector2(110, 70),
            new Vector2(-463, 91),
            new Vector2(-463, -161),
            new Vector2(-316, 55),
        };
    }


}
