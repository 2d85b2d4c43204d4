/*
 * Drives one order card, bound to an Order by SetOrder. RefreshOrderState pulls the stock
 * shortfall from OrderManager and toggles the normal, ready and countdown visuals. Discarding
 * starts the CountDown coroutine, which replaces the order through Renew when the wait ends;
 * SpeedUp skips the wait for a diamond. Complete buys missing goods if needed, loads the fire
 * balloon, deducts inventory, then animates and renews the card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Data;
using DG.Tweening;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Framework;
using JallaRio.Manager;
using Language;
using UnityEngine;
using UnityEngine.UI;

public class OrderSynopsis : MonoBehaviour
{
    public int Index;
    public GameObject NormalUi;
    public Text TextMoney;
    public Text TextExp;
    public GameObject Ok;
    public GameObject TearingUi;
    public GameObject CountDownUi;
    public Text Time;
    [HideInInspector]
    public OrderSceneController Container;
    [HideInInspector]
    public Order Order;
    /// <summary>
    /// True from the start of the completion animation until the card has scaled back in about two
    /// seconds later.
    /// </summary>
    [HideInInspector]
    public bool WaitForRenew;
    private DateTime _renewTime;
    private Dictionary<int, int> _needBuyResources;
    /// <summary>
    /// Taps counted by SpeedUp; a second tap confirms, and disabling the card resets it.
    /// </summary>
    private int _doubleCheckCount;

    /// <summary>
    /// When true, the next refresh plays the wobble on a non-discarded card; Renew sets it again.
    /// </summary>
    private bool _isFirstShow = true;



    public void SetOrder(Order order)
    {
        Order = order;
        RefreshOrderState();
        if (order.Discard == false)
            return;
        // Resumes a discarded order's countdown from its stored DiscardTime instead of restarting
        // the wait.
        _renewTime = Order.DiscardTime.AddSeconds(OrderManager.RenewInterval);
        StartCoroutine("CountDown");
    }


    public void Discard()
    {
        Order.DiscardTime = GameDataManager.LoginServerTime;//用户请求时的服务器时间
        Order.Discard = true;
        _renewTime = Order.DiscardTime.AddSeconds(OrderManager.RenewInterval);
        RefreshOrderState();
        OrderDeleteEffects();
        StartCoroutine("CountDown");
        Container.ShowDetails(this);
    }

    public void Complete()
    {
        RefreshOrderState();
        if (Order.Ok == false)
        {
            // Opens the buy screen with the shortfall; on success Complete runs again and
            // re-checks stock before continuing.
            BuySthSceneController.Activate(_needBuyResources, (s, needBuyResources, costDiamonds) =>
            {
                if (s == false)
                    return;

                AnalyticsManager.InstantOrderEvent(costDiamonds);

                Complete();
            });

            return;
        }

        // A failed load stops here, before any inventory is deducted or order data recorded.
        if (FireBalloonController.Load(Order.Exp, Order.Money) == false)
        {
            MessageBox.Show(Language.LanguageService.GetFromFile("UI", "FireBalloonNotReady", "Fire balloon is not ready yet."));
            return;
        }

        TrackingManager.Init.Order(GameDataManager.MyGameData.Level, Order);
        GameDataManager.MyGameData.LastOrderCompletedTime = GameDataManager.LoginServerTime;//用户最后完成订单的服务器时间
        GameDataManager.MyGameData.LastOrderExp = Order.Exp;//用户最后一个订单获得的经验
        GameDataManager.MyGameData.LastOrderMoney = Order.Money;//用户最后一个订单获得的钱
        
        foreach (var good in Order.Goods)
        {
            GameDataManager.ChangeInventory(good.Key, -good.Value);
        }

        OrderCompletedEffects();
        Game.Current.SceneManager.GetScene<OrderSceneController>().OnCloseClick();
        AchievementManager.Add(AchievementId.Logistics, 1);//累计执行物流订单
        AchievementManager.Add(AchievementId.BestExpress, 1);
    }

    public void SpeedUp()
    {
        _doubleCheckCount++;

        if(_doubleCheckCount < 2)
        {
            MessageBox.Show(Language.LanguageService.GetFromFile("UI", "DoubleCheck", "Tap again to confirm"));
            return;
        }
        // Reset before spending, so a failed Consume needs two fresh taps.
        _doubleCheckCount = 0;

        if (GameDataManager.Consume(CurrencyType.Diamond, 1, ExchangeType.SpeedUp, 1f))
        {
            AnalyticsManager.SpeedUpEvent("Order", 1);
            // The coroutine was started by name, so it is stopped by name; its end would otherwise
            // call Renew as well.
            StopCoroutine("CountDown");
            Renew();
            Container.ShowDetails(this);
        }
    }

    public void OnClick()
    {
        AudioManager.ButtonClick();

        OrderClickEffects();
        Container.ShowDetails(this);
    }

    void OnEnable()
    {
        GameDataManager.InventoryChanged += InventoryChanged;
    }

    void OnDisable()
    {
        _doubleCheckCount = 0;
        GameDataManager.InventoryChanged -= InventoryChanged;
    }

    void InventoryChanged(int key, int value, bool barn, int used, int capacity)
    {
        // Re-evaluates the Ok flag on any inventory change and refreshes the details panel if this
        // card is selected.
        OrderManager.RefreshOrderState(Order);
        RefreshOrderState();
        if (Container.SelectedOrderSynopsis == this)
            Container.ShowDetails(this);
    }

    private void RefreshOrderState()
    {
        _needBuyResources = OrderManager.RefreshOrderState(Order);
        TextMoney.text = Order.Money.ToString();
        TextExp.text = Order.Exp.ToString();
        Ok.SetActive(Order.Ok);
        NormalUi.SetActive(!Order.Discard);
        CountDownUi.SetActive(Order.Discard);
        // The wobble plays only on the component's first refresh or the first after Renew, and
        // never for a discarded order.
        if (_isFirstShow == false)
            return;
        _isFirstShow = false;
        if (Order.Discard)
            return;
        OrderClickEffects();
    }

    private void Renew()
    {
        _isFirstShow = true;
        OrderManager.RenewOrder(Order);
        RefreshOrderState();
    }

    public void OrderClickEffects()
    {
        // The normal panel wobbles to 25, then -25 degrees and back over 0.6s; the countdown panel
        // pulses over 0.4s.
        if (NormalUi.activeInHierarchy)
        {
            Sequence s = DOTween.Sequence();
            s.Append(NormalUi.transform.DOLocalRotate(new Vector3(0, 0, 25), 0.15f));
            s.Append(NormalUi.transform.DOLocalRotate(new Vector3(0, 0, -25), 0.3f));
            s.Append(NormalUi.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.15f));
        }
        if (CountDownUi.activeInHierarchy)
        {
            Sequence s = DOTween.Sequence();
            s.Append(CountDownUi.transform.DOScale(new Vector3(1.2f, 1.1f, 1), 0.2f));
            s.Append(CountDownUi.transform.DOScale(Vector3.one, 0.2f));
        }
    }

    private void OrderCompletedEffects()
    {
        WaitForRenew = true;
        Container.ShowDetails(this);
        Vector3 originPosition = NormalUi.transform.localPosition;
        // Over 0.3s the panel moves to (825, -300) and shrinks to 0.8, then to zero in 0.1s; the
        // hidden panel is put back and given the new order, and after 2s it scales back in.
        NormalUi.transform.DOLocalMove(new Vector3(825, -300, 0), 0.3f);
        NormalUi.transform.DOScale(new Vector3(0.8f, 0.8f, 1), 0.3f);
        NormalUi.transform.DOLocalMove(new Vector3(825, -300, 0), 0.1f).SetDelay(0.3f);
        NormalUi.transform.DOScale(Vector3.zero, 0.1f).SetDelay(0.3f).OnComplete(() =>
        {
            NormalUi.transform.localPosition = originPosition;
            Renew();

        });

        NormalUi.transform.DOScale(Vector3.one, 0.3f).SetDelay(2).OnComplete(()=>
        {
            WaitForRenew = false;
            if (Container.SelectedOrderSynopsis == this)
                Container.ShowDetails(this);
        });
    }

    private void OrderDeleteEffects()
    {
        //添加撕碎效果
        TearingUi.SetActive(true);
        // Shakes the countdown panel through 10, -11 and 6 degrees back to 0, 0.1s per step.
        Sequence sequence = DOTween.Sequence();
        sequence.Append(CountDownUi.transform.DOLocalRotate(new Vector3(0, 0, 10), 0.1f));
        sequence.Append(CountDownUi.transform.DOLocalRotate(new Vector3(0, 0, -11), 0.1f));
        sequence.Append(CountDownUi.transform.DOLocalRotate(new Vector3(0, 0, 6), 0.1f));
        sequence.Append(CountDownUi.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.1f));

        Vector3 tearingUiLocalPosition = TearingUi.transform.localPosition;

        TearingUi.transform.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.45f);
        // Holds its height for 0.4s, then moves under the card's grandparent keeping its screen
        // position, so the fly-out to (1200, 150) at 0.6s is in that parent's coordinates.
        TearingUi.transform.DOLocalMoveY(tearingUiLocalPosition.y, 0.4f).OnComplete(()=>
        {
            TearingUi.transform.SetParent(this.transform.parent.parent);
        });
        TearingUi.transform.DOLocalMoveY(-260, 0.2f).SetDelay(.4f);


        TearingUi.transform.DOLocalMove(new Vector3(1200, 150, 0), 0.3f)
           .SetDelay(0.6f).OnComplete(() =>
           {
               // Reattached without keeping world position, restored to its saved local position
               // and hidden for the next discard.
               TearingUi.transform.SetParent(CountDownUi.transform, false);
               TearingUi.transform.localPosition = tearingUiLocalPosition;
               TearingUi.SetActive(false);
           });
    }

    IEnumerator CountDown()
    {
        // Updates the mm:ss label once a second from the Minutes and Seconds parts of the
        // remaining time.
        while (Order.Discard && _renewTime > GameDataManager.LoginServerTime)
        {
            TimeSpan time = _renewTime - GameDataManager.LoginServerTime;
            Time.text = time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
            yield return new WaitForSeconds(1);
        }

        // Reached when the wait has passed or the order is no longer discarded; the order is
        // replaced either way.
        Renew();
        if (Container.SelectedOrderSynopsis == this)
            Container.ShowDetails(this);
    }
}
