/*
 * Shows a popup that either offers to buy a set of missing goods with diamonds or tells the player
 * they lack a currency and points them to the store. One of the two static Activate overloads
 * stores the request in static fields and opens the scene. OnActivated then runs UpdateValue,
 * which reads those fields to fill the goods grid, title, price and buttons, and then resets and
 * tweens the background panel in. The button handlers close the popup and report the outcome
 * through the stored callback. The currency-only Activate clears that callback, so in that mode
 * the handlers report nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Data;
using DG.Tweening;
using JallaRio.Framework;
using JallaRio.Framework.Controller;
using JallaRio.Manager;
using UnityEngine;
using UnityEngine.UI;

public class BuySthSceneController : BaseSceneController
{
    public GoodsItem GoodsItemPrefab;
    public Transform Content;

    public Text Title;
    public Text Price;
    public Button BtnOk;
    public GameObject IapRecommend;
    public Text IapTips;
    public Button BtnGoStore;
    public Transform BgTransform;
    /// <summary>
    /// Pool of goods item instances: grown on demand in UpdateValue and reused on later
    /// activations, with surplus entries hidden rather than destroyed.
    /// </summary>
    private List<GoodsItem> _goodsItems;
    /// <summary>
    /// Diamond cost of all needed goods, rounded up; charged in OnBtnOkClick and handed to the
    /// callback.
    /// </summary>
    private int _diamond;
    private UnityEngine.UI.GridLayoutGroup _gridyLayoutGroup;

    /// <summary>
    /// Static request state written by Activate and read by the instance once activated; each
    /// Activate call overwrites the previous request.
    /// </summary>
    private static System.Action<bool, Dictionary<int, int>, int> _callback;
    private static Dictionary<int, int> _neededResources;
    private static CurrencyType _currencyType;
    /// <summary>
    /// Read only in currency mode, that is, when _neededResources is null.
    /// </summary>
    private static int _currencyAmount;

    protected override void Start()
    {
        _goodsItems = new List<GoodsItem>();

        BtnOk.transform.FindChild("Text").GetComponent<Language.LanguageText>().SetText("UI", "ShortagesOK", "BUY ALL");
        BtnGoStore.transform.FindChild("Text").GetComponent<Language.LanguageText>().SetText("UI", "ShortagesGoStore", "Go Store");
        _gridyLayoutGroup = Content.GetComponent<UnityEngine.UI.GridLayoutGroup>();
        base.Start();
    }

    /// <summary>
    /// Picks one of two modes by whether _neededResources is null: a goods list priced in diamonds,
    /// or a bare "need more currency" notice.
    /// </summary>
    private void UpdateValue()
    {
        if (_neededResources != null)
        {
            var cost = 0f;
            // Declared outside the loop so that afterwards it equals the number of needed goods,
            // used to hide leftovers and to pick item scales.
            int i;
            for (i = 0; i < _neededResources.Count; i++)
            {
                if (i >= _goodsItems.Count)
                {
                    var temp = Instantiate(GoodsItemPrefab);
                    temp.transform.SetParent(Content);
                    _goodsItems.Add(temp);
                }

                // ElementAt walks the dictionary's enumeration order on each pass, so item i shows
                // the i-th enumerated entry.
                var xx = _neededResources.ElementAt(i);
                _goodsItems[i].SetNeedGoods(xx.Key, xx.Value, false, false, false);
                _goodsItems[i].gameObject.SetActive(true);

                // Adds per-unit diamond price times quantity; for example, 3 units at 2 plus 1
                // unit at 5 gives 11.
                cost += Assets.Farm.Scripts.Config.ConfigModel.GoodsConfigs[xx.Key].Diamond * xx.Value;
            }

            Content.gameObject.SetActive(true);
            // CeilToInt rounds any fractional total up, so 10.2 becomes 11.
            _diamond = Mathf.CeilToInt(cost);

            // Hides pool items left over from an earlier, larger request.
            for (var j = i; j < _goodsItems.Count; j++)
            {
                _goodsItems[j].gameObject.SetActive(false);
            }
            Title.GetComponent<Language.LanguageText>().SetText("UI", "ShortagesTitle", "Shortages");
            // Player can't afford it: the buy button gives way to the store offer, and items sit
            // six to a row at 0.9 scale.
            if (GameDataManager.GameData.Diamond < _diamond)
            {
                Title.GetComponent<Language.LanguageText>().SetText("UI", "NotEnoughDiamondsTitle", "Need More Diamonds");
                IapTips.GetComponent<Language.LanguageText>().SetText("UI", "IAPTipsWhenNotEnoughDiamonds", "You need {0} diamonds more, do you want buy them from store?", string.Format("<color=red>{0}</color>", _diamond));
                IapRecommend.SetActive(true);
                BtnGoStore.gameObject.SetActive(true);
                BtnOk.gameObject.SetActive(false);
                if (_goodsItems.Count > 0)
                {
                    _gridyLayoutGroup.constraintCount = 6;
                    for (int m = 0; m < i; m++)
                    {
                        _goodsItems[m].transform.localScale = Vector3.one * 0.9f;
                    }
                    // Spacing tightens to 4 once the pool holds more than four items.
                    _gridyLayoutGroup.spacing = _goodsItems.Count > 4 ? new Vector2(4, 20) : new Vector2(40, 20);
                }
            }
            else
            {
                Price.text = _diamond.ToString();
                BtnGoStore.gameObject.SetActive(false);
                IapRecommend.SetActive(false);
                BtnOk.gameObject.SetActive(true);
                if (_goodsItems.Count > 0)
                {
                    _gridyLayoutGroup.constraintCount = 4;
                    _gridyLayoutGroup.spacing = new Vector2(40, 20);
                    // Affordable case: one item is shown at 1.5 scale, two at 1.2, and otherwise
                    // every shown item is reset to 1 so scales from an earlier request don't carry
                    // over.
                    if (i == 1)
                    {
                        _goodsItems[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);
                    }
                    else if (i == 2)
                    {
                        _goodsItems[0].transform.localScale = new Vector3(1.2f, 1.2f, 1f);
                        _goodsItems[1].transform.localScale = new Vector3(1.2f, 1.2f, 1f);
                    }
                    else
                    {
                        for (int j = 0; j < i; j++)
                        {
                            _goodsItems[j].transform.localScale = Vector3.one;
                        }
                    }
                }
            }
        }
        else
        {
            // Currency mode: title and tip text follow the currency type, and the goods grid and
            // buy button are hidden.
            if (_currencyType == CurrencyType.Money)
            {
                Title.text = Language.LanguageService.GetFromFile("UI", "NotEnoughCoinsTitle", "Need More Coins");
                IapTips.GetComponent<Language.LanguageText>().SetText("UI", "IAPTipsWhenNotEnoughCoins", "You need {0} coins more, do you want buy them from store?", string.Format("<color=red>{0}</color>", _currencyAmount));
            }
            else
            {
                Title.text = Language.LanguageService.GetFromFile("UI", "NotEnoughDiamondsTitle", "Need More Diamonds");
                IapTips.GetComponent<Language.LanguageText>().SetText("UI", "IAPTipsWhenNotEnoughDiamonds", "You need {0} diamonds more, do you want buy them from store?", string.Format("<color=red>{0}</color>", _currencyAmount));
            }

            Content.gameObject.SetActive(false);
            BtnOk.gameObject.SetActive(false);
            BtnGoStore.gameObject.SetActive(true);
            IapRecommend.SetActive(true);
        }
    }

    /// <summary>
    /// Values are filled in before the panel is reset and tweened in.
    /// </summary>
    protected override void OnActivated()
    {
        UpdateValue();

        ResetUiPosition();
        UiShowEffects();
        base.OnActivated();
    }

    private void ResetUiPosition()
    {
        // Start pose below the screen centre and squashed; UiShowEffects tweens from here.
        BgTransform.localPosition = new Vector3(0, -920, 0);
        BgTransform.localScale = new Vector3(0.35f, 0.75f, 1.0f);
    }

    private void UiShowEffects()
    {
        // Timeline: 0 to 0.3 s rise to y 0 and full scale, 0.3 to 0.4 s overshoot to y 37 and
        // scale 1.05, 0.4 to 0.5 s settle back.
        BgTransform.DOLocalMoveY(0, 0.3f);
        BgTransform.DOScale(Vector3.one, 0.3f);

        BgTransform.DOLocalMoveY(37, 0.1f).SetDelay(0.3f);
        BgTransform.DOScale(new Vector3(1.05f, 1.05f, 1.0f), 0.1f).SetDelay(0.3f);
        BgTransform.DOLocalMoveY(0, 0.1f).SetDelay(0.4f);
        BgTransform.DOScale(Vector3.one, 0.1f).SetDelay(0.4f);
    }

    public void OnBtnOkClick()
    {
        // Goods are added to the inventory only when the diamonds were consumed; the callback runs
        // either way with the result.
        var success = GameDataManager.Consume(CurrencyType.Diamond, _diamond, ExchangeType.BuyGoods);

        if (success)
        {
            AnalyticsManager.ExchangeMaterialsEvent(_diamond, _neededResources);

            foreach (var pair in _neededResources)
            {
                GameDataManager.ChangeInventory(pair.Key, pair.Value);
            }
        }

        // The popup closes before the callback runs.
        Close();
        if (_callback != null)
        {
            _callback(success, _neededResources, _diamond);
        }
    }

    public void OnBtnGoStoreClick()
    {
        // Goods mode always opens the store on diamonds; currency mode opens it on the requested
        // currency.
        if (_neededResources != null)
        {
            Game.Current.SceneManager.Popup("IAPScene", new Dictionary<string, object>
            {
                {"Currency", CurrencyType.Diamond}
            });
        }
        else
        {
            Game.Current.SceneManager.Popup("IAPScene", new Dictionary<string, object>
            {
                {"Currency", _currencyType}
            });
        }


        Close();
        if (_callback != null)
        {
            _callback(false, _neededResources, _diamond);
        }
    }

    public void OnBtnCloseClick()
    {
        Close();
        if (_callback != null)
        {
            // Closing reports failure with a cost of 0, while the store button reports the
            // computed diamond cost.
            _callback(false, _neededResources, 0);
        }
    }

    /// <summary>
    /// Goods mode: the callback later receives success, the same resources dictionary and the
    /// diamond cost.
    /// </summary>
    public static void Activate(Dictionary<int, int> neededResources, System.Action<bool, Dictionary<int, int>, int> callback)
    {
        _neededResources = neededResources;
        _callback = callback;
        _currencyType = CurrencyType.Diamond;

        Game.Current.SceneManager.Popup("BuySomethingScene", false);
    }

    /// <summary>
    /// Currency mode: amount is shown in the tip text, and no callback is kept.
    /// </summary>
    public static void Activate(CurrencyType currencyType, int amount)
    {
        _neededResources = null;
        _callback = null;
        _currencyType = currencyType;
        _currencyAmount = amount;

        Game.Current.SceneManager.Popup("BuySomethingScene", false);
    }
}
