/*
 * Drives a sell panel for goods in two kinds of stock: id 31 shows the silo and any other id shows
 * the barn. OnActivated resets to stock 31 on the first activation after a close, then refreshes
 * capacity and the goods list and animates the panel in. Picking a goods item through the
 * SelectGoods callback unfolds the sell pane and sets the starting amount, price and their limits.
 * Pressed and Released set step directions that Update applies with accelerating repeats. Sell
 * hands the listing to StallManager and closes through OnCloseClick, which resets the layout and
 * flags. A post cooldown, measured from LastPostTime, can be skipped for diamonds after a second
 * confirming tap.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using DG.Tweening;
using JallaRio.Components;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using Language;
using UnityEngine;
using UnityEngine.UI;

public class SellSceneController : BaseSceneController
{
    /// <summary>
    /// 商店控制逻辑
    /// </summary>
    public ExtendButton BtnSubPrice;
    public ExtendButton BtnAddPrice;
    public ExtendButton BtnSubAmount;
    public ExtendButton BtnAddAmount;
    public Image ImageIcon;
    public Text TextAmount;
    public Text TextPrice;
    public GameObject SpeedUpPostGroup;
    public GameObject PostGroup;
    public GameObject PostSelected;
    public Text CountDown;
    public Text SpeedUpNeedDiamond;
    //选中价格的增减按钮的名称
    const String BtnSubPriceName = "btn_sub_price";
    const String BtnAddPriceName = "btn_add_price";
    const String BtnSubAmountName = "btn_sub_amount";
    const String BtnAddAmountName = "btn_add_amount";
    // 选中的商品
    private GoodsConfig _goods;
    // 售价
    private Int32 _price = 10;
    // 售价调整
    private Int32 _priceOffset;
    // 售出数量调整
    private Int32 _amountOffet;
    // 售出数量
    private Int32 _amount = 1;
    // 售出数量上限
    private Int32 _amountMax = 10;
    // 售出价格上限
    private Int32 _priceMax = 200;

    // 点下价格调整按钮后到有调整所需时间
    private Single _intervalTime;
    // 点下价格调整按钮后累计时间
    private Single _deltaTime;
    // 界面元素
    public Transform ScollViewContent;
    public GoodsItem GoodsItemPrefab;
    public Image Bar;
    public Text CapacityText;
    public GameObject BarnIcon;
    public GameObject WarehouseIcon;
    public Text TitleBg;
    public Text TitleFront;
    // 交易邮局坐标
    public static Int32 Postion;
    /// <summary>
    /// Pool of list items that Show reuses; it grows when needed but never shrinks, and surplus
    /// items are only hidden.
    /// </summary>
    private readonly List<GoodsItem> _goodsList = new List<GoodsItem>();
    /// <summary>
    /// Set on the first activation and cleared only by OnCloseClick, so a reactivation without a
    /// close keeps the current stock and layout.
    /// </summary>
    private Boolean _shown;
    /// <summary>
    /// Cached in Start; OnSpeedUpClick uses it to convert the speed-up group's world position into
    /// canvas-local coordinates.
    /// </summary>
    private Canvas _root;

    public Transform MainTransform;
    public Transform BgTransform;
    public Transform SellTransform;
    public Transform BarnButton;
    public Transform WarehouseButton;
    /// <summary>
    /// Ensures the sell pane slide-out plays once per opening, however many goods are picked.
    /// </summary>
    private Boolean _unfold;
    /// <summary>
    /// Remaining post cooldown in seconds, counted down in Update with unscaled time.
    /// </summary>
    private float _countDownSeconds;
    /// <summary>
    /// Counts speed-up taps; deactivation clears it so the confirmation starts over.
    /// </summary>
    private Int32 _doubleCheckCount;

    /// <summary>
    /// 按照仓库类型刷新容量（粮仓类型）
    /// </summary>
    /// <param name="stockId">仓库类型</param>
    private void RefreshStockCapacity(Int32 stockId)
    {
        // The early return makes the following block act as the else branch for every other stock
        // id.
        if (stockId == 31)
        {
            BarnIcon.SetActive(true);
            WarehouseIcon.SetActive(false);
            this.TitleBg.GetComponent<LanguageText>().SetText("UI", "Silo", "Silo");
            this.TitleFront.GetComponent<LanguageText>().SetText("UI", "Silo", "Silo");
            var capacity = ValuesManager.GetCapacity(true);
            this.CapacityText.text = GameDataManager.GameData.SiloUsed + "/" + capacity;
            // The float cast avoids integer division: 30 used of 50 fills 0.6 of the bar, not 0.
            this.Bar.fillAmount = (float)GameDataManager.GameData.SiloUsed / capacity;
            return;
         }
        {
            BarnIcon.SetActive(false);
            WarehouseIcon.SetActive(true);
            this.TitleBg.GetComponent<LanguageText>().SetText("UI", "Barn", "Barn");
            this.TitleFront.GetComponent<LanguageText>().SetText("UI", "Barn", "Barn");
            var capacity = ValuesManager.GetCapacity(false);
            this.CapacityText.text = GameDataManager.GameData.BarnUsed + "/" + capacity;
            this.Bar.fillAmount = (float)GameDataManager.GameData.BarnUsed / capacity;
        }
    }

    public void SelectStock(Int32 stockId)
    {
        // Global.StockId is set first, then the tab buttons, the list and the capacity display are
        // refreshed for the same id.
        Global.StockId = stockId;
        this.SwitchButtonMoveEffects(stockId);
        this.Show(stockId);
        this.RefreshStockCapacity(stockId);
    }

    /// <summary>
    /// 刷新仓库内商品列表 
    /// </summary>
    /// <param name="stockId"></param>
    public void Show(Int32 stockId)
    {
        // index counts listed goods and doubles as the pool slot to fill next.
        var index = 0;
        foreach (var g in GameDataManager.GameData.GoodsStock)
        {
            //列入售卖的商品必须符合2个条件：1.数量大于0；2.商品存在并符合指定的仓库类型
            if (g.Value > 0 && ConfigModel.GoodsConfigs[g.Key].Stock == stockId)
            {
                // A new item is instantiated only when every pooled item is already taken.
                if (this._goodsList.Count <= index)
                {
                    var item = Instantiate(this.GoodsItemPrefab);
                    item.transform.SetParent(this.ScollViewContent, false);
                    this._goodsList.Add(item);
                }
                this._goodsList[index].SetStockGoods(g.Key, this.SelectGoods);
                this._goodsList[index].gameObject.SetActive(true);
                index++;
            }
        }
        // Pooled items left over from a longer earlier list are hidden.
        for (var i = index; i < this._goodsList.Count; i++)
        {
            this._goodsList[i].gameObject.SetActive(false);
        }
    }

    private void PlayUiMoveOutEffects()
    {
        // Grows to full size over 0.3s, bounces up to y 37 at 1.1 scale, then settles back at y 11
        // by 0.5s, starting from the folded layout that ResetUiPosition sets.
        MainTransform.DOLocalMoveY(11, 0.3f);
        MainTransform.DOScale(Vector3.one, 0.3f);

        MainTransform.DOLocalMoveY(37, 0.1f).SetDelay(0.3f);
        MainTransform.DOScale(new Vector3(1.1f, 1.1f, 1), 0.1f).SetDelay(0.3f);

        MainTransform.DOLocalMoveY(11, 0.1f).SetDelay(0.4f);
        MainTransform.DOScale(Vector3.one, 0.1f).SetDelay(0.4f);
    }

    private void PlaySellUiMoveOutEffects()
    {
        // Both panes slide apart in 0.2s, overshoot by 15 units with a 0.9 by 1.1 squash, then
        // return to -260 and 280 at full scale by 0.4s.
        BgTransform.DOLocalMoveX(-260, 0.2f);
        SellTransform.DOLocalMoveX(280, 0.2f);

        BgTransform.DOLocalMoveX(-275, 0.1f).SetDelay(0.2f);
        SellTransform.DOLocalMoveX(295, 0.1f).SetDelay(0.2f);
        BgTransform.DOScale(new Vector3(0.9f, 1.1f, 1), 0.1f).SetDelay(0.2f);
        SellTransform.DOScale(new Vector3(0.9f, 1.1f, 1), 0.1f).SetDelay(0.2f);

        BgTransform.DOLocalMoveX(-260, 0.1f).SetDelay(0.3f);
        SellTransform.DOLocalMoveX(280, 0.1f).SetDelay(0.3f);
        BgTransform.DOScale(Vector3.one, 0.1f).SetDelay(0.3f);
        SellTransform.DOScale(Vector3.one, 0.1f).SetDelay(0.3f);
    }

    private void ResetUiPosition()
    {
        // Restores the folded layout so the next opening can replay both slide-out animations.
        BgTransform.localPosition = new Vector3(-127, -39);
        SellTransform.localPosition = new Vector3(0, -40);

        MainTransform.localPosition = new Vector3(131f, -650);
        MainTransform.localScale = new Vector3(0.6f, 0.3f, 1);
    }

    private void SwitchButtonMoveEffects(Int32 stockId)
    {
        // The active tab slides to -398 in white; the other sits at -378, tinted grey.
        if (stockId == 31)
        {
            BarnButton.DOLocalMoveX(-398, 0.2f);
            WarehouseButton.DOLocalMoveX(-378, 0.2f);
            BarnButton.GetComponent<Image>().color = Color.white;
            BarnButton.GetChild(0).GetComponent<Image>().color = Color.white;
            WarehouseButton.GetComponent<Image>().color = new Color(0.62352943f, 0.62352943f, 0.62352943f);
            WarehouseButton.GetChild(0).GetComponent<Image>().color = new Color(0.62352943f, 0.62352943f, 0.62352943f);
        }
        else
        {
            BarnButton.DOLocalMoveX(-378, 0.2f);
            WarehouseButton.DOLocalMoveX(-398, 0.2f);
            BarnButton.GetComponent<Image>().color = new Color(0.62352943f, 0.62352943f, 0.62352943f);
            BarnButton.GetChild(0).GetComponent<Image>().color = new Color(0.62352943f, 0.62352943f, 0.62352943f);
            WarehouseButton.GetComponent<Image>().color = Color.white;
            WarehouseButton.GetChild(0).GetComponent<Image>().color = Color.white;
        }
    }


    /// <summary>
    /// 选中一种商品
    /// </summary>
    /// <param name="goodsId"></param>
    private void SelectGoods(Int32 goodsId)
    {
        if (!this._unfold)
        {
            this.PlaySellUiMoveOutEffects();
            this._unfold = true;
        }
        this._goods = ConfigModel.GoodsConfigs[goodsId];
        this.ImageIcon.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + goodsId, "Icons/GoodsIcon/goods_" + goodsId);
        // The amount limit is the stock capped at 10, and the start is half the stock within 1 to
        // 10: stock 7 gives a limit of 7 and a start of 3.
        this._amountMax = Math.Min(GameDataManager.GameData.GoodsStock[goodsId], 10);
        this._amount = Math.Max(1, Math.Min(GameDataManager.GameData.GoodsStock[goodsId] / 2, 10));
        // The price limit is 3.6 times the unit price per unit: with unit price 5 and amount 3,
        // the limit is 54 and the start price is 15.
        this._priceMax = (Int32)Math.Round(this._goods.Price*3.6f * this._amount);
        this._price = (Int32)Math.Round((float)this._goods.Price * this._amount);
        this.TextAmount.text = "X" + this._amount;
        this.TextPrice.text = this._price.ToString();
        // Cooldown left is PostIntervalSecond minus the whole seconds between LastPostTime and
        // LoginServerTime; an interval of 300 with 120 elapsed leaves 180.
        this._countDownSeconds = (Int32)(ConfigModel.OtherConfig.PostIntervalSecond - GameDataManager.LoginServerTime.Subtract(GameDataManager.GameData.LastPostTime).TotalSeconds);
        // While cooling down, the speed-up group with its diamond cost replaces the post option;
        // otherwise the post option shows already ticked.
        if (this._countDownSeconds > 0)
        {
            this.SpeedUpPostGroup.SetActive(true);
            this.SpeedUpNeedDiamond.text = ConfigModel.OtherConfig.PostSpeedUpCost.ToString();
            this.CountDown.text = TimeFormatter.FormatWithoutUnit(this._countDownSeconds);
            this.PostGroup.SetActive(false);
        }
        else
        {
            this.SpeedUpPostGroup.SetActive(false);
            this.PostGroup.SetActive(true);
            this.PostSelected.SetActive(true);
        }
    }


    protected override void Start()
    {
        this._root = this.GetComponent<Canvas>();
        base.Start();
    }

    protected override void OnActivated()
    {
        // The reset to stock 31 and the entry animation run only on the first activation since the
        // last close.
        if (!this._shown)
        {
            this._shown = true;
            //重置为默认粮仓
            Global.StockId = 31;
            this.SwitchButtonMoveEffects(Global.StockId);
            this.RefreshStockCapacity(Global.StockId);
            this.Show(Global.StockId);
            this.PlayUiMoveOutEffects();
        }

        base.OnActivated();
    }

    public void Pressed(GameObject sender)
    {
        AudioManager.ButtonClick();
        switch (sender.name)
        {
            case BtnSubPriceName:
                this._priceOffset = -1;
                break;
            case BtnAddPriceName:
                this._priceOffset = 1;
                break;
            case BtnSubAmountName:
                this._amountOffet = -1;
                break;
            case BtnAddAmountName:
                this._amountOffet = 1;
                break;
        }
        // Both timers start at 0.3, so the first frame in Update already passes the interval and
        // steps once; later repeats get faster.
        this._deltaTime = this._intervalTime = 0.3f;
    }

    public void Released(GameObject sender)
    {
        // Both directions are cleared whichever button is released.
        this._priceOffset = 0;
        this._amountOffet = 0;
    }

    public void OnCloseClick()
    {
        AudioManager.ButtonClick();
        // Clearing both flags and the layout lets the next activation replay the full opening
        // sequence.
        this.ResetUiPosition();
        this._shown = false;
        this._unfold = false;
        base.Close(false);
    }

    public void OnPostToggle()
    {
        AudioManager.ButtonClick();
        this.PostSelected.SetActive(!this.PostSelected.activeSelf);
    }

    protected override void OnDeactivated()
    {
        this._doubleCheckCount = 0;
        base.OnDeactivated();
    }

    public void OnSpeedUpClick()
    {
        AudioManager.ButtonClick();
        // The first tap only shows the confirm message; the second tap goes on to spend.
        this._doubleCheckCount++;
        if (this._doubleCheckCount < 2)
        {
            MessageBox.Show(LanguageService.GetFromFile("UI", "DoubleCheck", "Tap again to confirm"));
            return;
        }
        this._doubleCheckCount = 0;
        // 消耗钻石加速，直接设置CD时间
        if (!GameDataManager.Consume(CurrencyType.Diamond, ConfigModel.OtherConfig.PostSpeedUpCost, ExchangeType.SpeedUp))
        {
            // The counter is already zero, so a failed payment needs two new taps to retry.
            return;
        }
        AnalyticsManager.SpeedUpEvent("Post", ConfigModel.OtherConfig.PostSpeedUpCost);
        // Setting LastPostTime a full interval before LoginServerTime makes the cooldown computed
        // in SelectGoods come out at zero.
        GameDataManager.GameData.LastPostTime = GameDataManager.LoginServerTime.AddSeconds(-ConfigModel.OtherConfig.PostIntervalSecond);
        this._countDownSeconds = 0;
        this.SpeedUpPostGroup.SetActive(false);
        this.PostGroup.SetActive(true);
        this.PostSelected.SetActive(true);

        // p1 is the speed-up group in canvas-local space and p2 is 150 units above it; both are
        // passed to the diamond animation.
        var p1 = this._root.transform.InverseTransformPoint(this.SpeedUpPostGroup.transform.position);
        var p2 = p1 + new Vector3(0, 150);
        CollectionUIAnimationController.PlayConsumeDiamondsAnimation(this._root.transform, p2, p1, ConfigModel.OtherConfig.PostSpeedUpCost);
    }

    public void Sell()
    {
        // A premium post needs the post group visible, which means the cooldown is over, and the
        // option ticked; it restarts the cooldown.
        var isPremium = this.PostGroup.activeSelf && this.PostSelected.activeSelf;
        if (isPremium)
        {
            GameDataManager.GameData.LastPostTime = GameDataManager.LoginServerTime;
        }
        // GetBytes(...)[0] keeps the low byte on little-endian platforms, which fits the amount
        // since it stays within 1 to 10.
        StallManager.AddItemToStall((UInt16)Postion, (UInt16)this._goods.Id, BitConverter.GetBytes(this._amount)[0],
            (UInt16) this._price, BitConverter.GetBytes(this._goods.Level)[0], isPremium);
        OnCloseClick();
    }

    private void Update()
    {
        // Unscaled time keeps the countdown running even when Time.timeScale changes; at zero the
        // post option returns, ticked.
        if (this._countDownSeconds > 0)
        {
            this._countDownSeconds -= Time.unscaledDeltaTime;
            if (this._countDownSeconds <= 0)
            {
                this.SpeedUpPostGroup.SetActive(false);
                this.PostGroup.SetActive(true);
                this.PostSelected.SetActive(true);
            }
            else
            {
                this.CountDown.text = TimeFormatter.FormatWithoutUnit(this._countDownSeconds);
            }
        }


        // Time builds up only while a step button is held, and an amount step takes priority over
        // a price step.
        if (_amountOffet != 0)
        {
            this._deltaTime += Time.deltaTime;
        }
        else if (_priceOffset != 0)
        {
            this._deltaTime += Time.deltaTime;
        }

        //修改售出数量
        if (_amountOffet != 0)
        {
            // Each repeat shortens the interval by 10 percent down to 0.01s (0.3, 0.27, 0.243 and
            // so on), so a single frame may apply several steps.
            while (this._deltaTime >= this._intervalTime)
            {
                var amount = _amount;
                this._deltaTime -= this._intervalTime;
                this._intervalTime = Mathf.Max(0.01f, this._intervalTime * 0.9f);
                amount += _amountOffet;
                if (amount <= 1 && _amountOffet < 0)
                {
                    amount = 1;
                    _amountOffet = 0;
                }
                else if (_amount >= this._amountMax && _amountOffet > 0)
                {
                    amount = this._amountMax;
                    this._amountOffet = 0;
                }
                if (amount == _amount)
                {
                    continue;
                }
                // The price scales with the amount, then is clamped to 1 and the new limit: 15 for
                // 3 units becomes round(15*4/3) = 20 for 4.
                this._price = (Int32)Math.Round((float)this._price * amount / this._amount);
                this._amount = amount;
                this._priceMax = (Int32)Math.Round(this._goods.Price*3.6f * this._amount);
                this.TextAmount.text = "X" + this._amount;
                this._price = Math.Min(this._price, this._priceMax);
                this._price = Math.Max(this._price, 1);
                this.TextPrice.text = this._price.ToString();
            }
        }
            //修改售价
        else if (_priceOffset != 0)
        {
            {
                while (this._deltaTime >= this._intervalTime)
                {
                    this._deltaTime -= this._intervalTime;
                    // Price repeats speed up faster than amount repeats, by 20 percent per step,
                    // down to 0.01s.
                    this._intervalTime = Mathf.Max(0.01f, this._intervalTime * 0.8f);
                    this._price += _priceOffset;
                    // Reaching 1 or the limit clamps the price there and stops the repeat until
                    // the next press.
                    if (this._price <= 1 && _priceOffset < 0)
                    {
                        this._price = 1;
                        this._priceOffset = 0;
                    }
                    else if (this._price >= this._priceMax && _priceOffset > 0)
                    {
                        this._price = this._priceMax;
                        _priceOffset = 0;
                    }
                    this.TextPrice.text = this._price.ToString();
                }
            }
        }

        //设置售出数量增减可用
        if (this.BtnSubAmount.Interactable)
        {
            // Each button is enabled or greyed only when it crosses a bound, so the image greying
            // is not re-applied on every frame.
            if (this._amount == 1)
            {
                this.BtnSubAmount.Interactable = false;
                this.BtnSubAmount.GetComponent<Image>().GreyOut();
            }
        }
        else if (this._amount > 1)
        {
            this.BtnSubAmount.Interactable = true;
            this.BtnSubAmount.GetComponent<Image>().UnGreyOut();
        }
        if (this.BtnAddAmount.Interactable)
        {
            if (this._amount == this._amountMax)
            {
                this.BtnAddAmount.Interactable = false;
                this.BtnAddAmount.GetComponent<Image>().GreyOut();
            }
        }
        else if (this._amount < this._amountMax)
        {
            this.BtnAddAmount.Interactable = true;
            this.BtnAddAmount.GetComponent<Image>().UnGreyOut();
        }

        //设置售价增减可用
        if (this.BtnSubPrice.Interactable)
        {
            if (this._price == 1)
            {
                this.BtnSubPrice.Interactable = false;
                this.BtnSubPrice.GetComponent<Image>().GreyOut();
            }
        }
        else if (this._price > 1)
        {
            this.BtnSubPrice.Interactable = true;
            this.BtnSubPrice.GetComponent<Image>().UnGreyOut();
        }
        if (this.BtnAddPrice.Interactable)
        {
            // The add-price button reactivates once a larger amount raises the limit above the
            // current price.
            if (this._price == this._priceMax)
            {
                this.BtnAddPrice.Interactable = false;
                this.BtnAddPrice.GetComponent<Image>().GreyOut();
            }
        }
        else if (this._price < this._priceMax)
        {
            this.BtnAddPrice.Interactable = true;
            this.BtnAddPrice.GetComponent<Image>().UnGreyOut();
        }
    }

}
