using System;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using Language;
using UnityEngine;
using UnityEngine.UI;

namespace JallaRio.ServiceClient.StallService
{
    /// <summary>
    /// Screen for one unsold item of the player's own stall, the one at Position: change its price
    /// (kept within 1 and 3.6 times the goods' worth, as when selling), advertise it if it is not
    /// yet and the advert cooldown is over, or take it back to storage for diamonds.
    /// </summary>
    public class StallModifySceneController : BaseSceneController
    {
        /// <summary>
        /// Stall cell (1-based) of the item; the stall screen sets it before opening this screen.
        /// </summary>
        public static int Position;

        public Image ImageIcon;
        public Text TextAmount;
        public Text TextPrice;
        public Button BtnSubPrice;
        public Button BtnAddPrice;
        public GameObject PostGroup;
        public GameObject PostSelected;
        public Text DeleteCost;

        private StallItem _item;
        private int _price;
        private int _priceMax;

        protected override void OnActivated()
        {
            if (!GameDataManager.MyGameData.MyStallItemList.TryGetValue(Position, out _item))
            {
                // The item was sold or taken away meanwhile.
                Close(false);
                return;
            }
            var goods = ConfigModel.GoodsConfigs[_item.ItemId];
            ImageIcon.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + goods.Id, "Icons/GoodsIcon/goods_" + goods.Id);
            TextAmount.text = "X" + _item.Quantity;
            _priceMax = (int)Math.Round(goods.Price * 3.6f * _item.Quantity);
            _price = Math.Max(1, Math.Min((int)_item.Price, _priceMax));
            ShowPrice();
            DeleteCost.text = ConfigModel.OtherConfig.DeleteStallItemCost.ToString();

            // An advertised item stays advertised; another advert waits for the cooldown.
            var sinceLastPost = GameDataManager.LoginServerTime.Subtract(GameDataManager.MyGameData.LastPostTime).TotalSeconds;
            var canPost = !_item.IsPost && sinceLastPost >= ConfigModel.OtherConfig.PostIntervalSecond;
            PostGroup.SetActive(canPost);
            PostSelected.SetActive(canPost);
            base.OnActivated();
        }

        private void ShowPrice()
        {
            TextPrice.text = _price.ToString();
            BtnSubPrice.interactable = _price > 1;
            BtnAddPrice.interactable = _price < _priceMax;
        }

        public void OnSubPriceClick()
        {
            AudioManager.ButtonClick();
            _price = Math.Max(1, _price - 1);
            ShowPrice();
        }

        public void OnAddPriceClick()
        {
            AudioManager.ButtonClick();
            _price = Math.Min(_priceMax, _price + 1);
            ShowPrice();
        }

        public void OnPostToggle()
        {
            AudioManager.ButtonClick();
            PostSelected.SetActive(!PostSelected.activeSelf);
        }

        /// <summary>
        /// Sends the new price and the advert choice; nothing is sent when neither changed.
        /// </summary>
        public void OnConfirmClick()
        {
            AudioManager.ButtonClick();
            var isPost = PostGroup.activeSelf && PostSelected.activeSelf;
            if (_price != _item.Price || isPost)
            {
                StallManager.ModifyItemFromStall((ushort)Position, (ushort)_price, isPost);
            }
            Close(false);
        }

        /// <summary>
        /// Takes the item off the stall for DeleteStallItemCost diamonds and puts the goods back
        /// into storage; refused while storage has no room for them.
        /// </summary>
        public void OnDeleteClick()
        {
            AudioManager.ButtonClick();
            var silo = ConfigModel.GoodsConfigs[_item.ItemId].Stock == 31;
            var used = silo ? GameDataManager.MyGameData.SiloUsed : GameDataManager.MyGameData.BarnUsed;
            if (used + _item.Quantity > ValuesManager.GetCapacity(silo))
            {
                MessageBox.Show(silo
                    ? LanguageService.GetFromFile("UI", "SiloFull", "You need upgrade your silo.")
                    : LanguageService.GetFromFile("UI", "BarnFull", "You need upgrade your barn."));
                return;
            }
            var cost = ConfigModel.OtherConfig.DeleteStallItemCost;
            if (!GameDataManager.Consume(CurrencyType.Diamond, cost, ExchangeType.DeleteStallItem))
            {
                return;
            }
            GameDataManager.ChangeInventory(_item.ItemId, _item.Quantity);
            StallManager.DeleteItemFromStall((ushort)Position);
            var stallScene = GetScene<StallSceneController>();
            if (stallScene != null)
            {
                stallScene.PlayDeleteConsumeAnimation((ushort)Position, cost);
            }
            Close(false);
        }

        public void OnCloseClick()
        {
            AudioManager.ButtonClick();
            Close(false);
        }
    }
}
