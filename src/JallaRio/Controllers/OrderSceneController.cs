/*
 * Drives the order screen: it lists every order as a synopsis, shows the selected order's goods in
 * a details panel, and gates the send button on a completion cooldown and the fire balloon.
 * OnActivated rebuilds the list only when the screen is not already shown, and Show then picks an
 * order and calls ShowDetails. ShowDetails reuses a pooled list of goods items and rewires their
 * press and release events. CheckSendState sets the shared _canSend flag, and a coroutine polls it
 * every second from Show until OnCloseClick stops it. The send and discard clicks hand the
 * selected order to its synopsis.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Language;
using JallaRio.Framework.Controller;
using UnityEngine.Events;
using JallaRio.Components;

namespace JallaRio.Controllers
{
    public class OrderSceneController : BaseSceneController
    {
        public OrderSynopsis OrderSynopsisPrefabs;
        private List<GoodsItem> _orderItemList;

        public GoodsItem GoodsItemPrefabs;
        public Transform ListContainer;
        public Transform DetailsContainer;
        public Text DiscardTips;
        public Button BtnSend;
        public GameObject BtnDiscard;
        public Canvas OrderCanvas;
        [HideInInspector]
        public OrderSynopsis SelectedOrderSynopsis;
        public Transform OrderPanelTransform;

        /// <summary>
        /// Plays a pop-in on the order panel in three timed stages. It starts at y -920 and scale
        /// (0.35, 0.75), then reaches y -50 and full size over 0.3 s. From 0.3 s to 0.4 s it
        /// overshoots to y -13 and scale 1.05, and from 0.4 s to 0.5 s it settles back to y -50 and
        /// scale 1.
        /// </summary>
        private void UiMoveOutEffects()
        {
            OrderPanelTransform.localPosition = new Vector3(0, -920, 0);
            OrderPanelTransform.localScale = new Vector3(0.35f, 0.75f, 1);

            OrderPanelTransform.DOLocalMoveY(-50, 0.3f);
            OrderPanelTransform.DOScale(Vector3.one, 0.3f);

            OrderPanelTransform.DOLocalMoveY(-13, 0.1f).SetDelay(0.3f);
            OrderPanelTransform.DOScale(new Vector3(1.05f, 1.05f), 0.1f).SetDelay(0.3f);

            OrderPanelTransform.DOLocalMoveY(-50, 0.1f).SetDelay(0.4f);
            OrderPanelTransform.DOScale(Vector3.one, 0.1f).SetDelay(0.4f);
        }

        protected override void OnActivated()
        {
            // While the tutorial runs, the order at GuideController.OrderIndex is overwritten with
            // fixed values: two of goods id 0, 2 exp, 2 money, ready and not discarded. The bounds
            // check skips this when the list has too few orders.
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver)
            {
                if (GameDataManager.MyGameData.OrderList.Count > GuideController.OrderIndex)
                {
                    var order = GameDataManager.MyGameData.OrderList[GuideController.OrderIndex];
                    order.Goods = new Dictionary<int, int> { { 0, 2 } };
                    order.Discard = false;
                    order.Exp = 2;
                    order.Index = GuideController.OrderIndex;
                    order.Money = 2;
                    order.Ok = true;
                }
            }

            // _shown keeps a repeated activation from rebuilding the list and replaying the
            // entrance; OnCloseClick clears it.
            if (!_shown)
            {
                // Parks the details panel's parent at its start position so that its MoveOut
                // animation begins from the same place each time.
                DetailsContainer.parent.localPosition = new Vector3(680, -480, 0);
                UiMoveOutEffects();
                Show();

                CheckSendState();
            }

            base.OnActivated();
        }

        private bool _shown;

        public void Show()
        {
            _shown = true;
            // Started by name so that the StopCoroutine call in OnCloseClick, which uses the same
            // string, can stop it.
            StartCoroutine("DelayCheckSendState");
            // Orders are shown sorted by Index, so the i-th list entry always shows the i-th order
            // in that sort.
            var list =
                GameDataManager.MyGameData.OrderList.OrderBy(o => o.Index).
                    ToList();
            for (var i = 0; i < list.Count(); i++)
            {
                // Existing children are reused and only missing synopses are created, so reopening
                // the screen creates nothing for orders that already have an entry.
                if (i >= ListContainer.childCount)
                {
                    var os = Instantiate(OrderSynopsisPrefabs);
                    os.transform.SetParent(ListContainer, false);
                    os.Container = this;
                    os.Index = i;
                    os.SetOrder(list[i]);
                }
                else
                {
                    ListContainer.GetChild(i).GetComponent<OrderSynopsis>().SetOrder(list[i]);
                }
            }

            // Keeps the previous selection across reopens, and otherwise selects the first entry
            // in the list.
            if (SelectedOrderSynopsis != null)
            {
                ShowDetails(SelectedOrderSynopsis);
                SelectedOrderSynopsis.OrderClickEffects();
            }
            else
            {
                ShowDetails(ListContainer.GetChild(0).GetComponent<OrderSynopsis>());
                ListContainer.GetChild(0).GetComponent<OrderSynopsis>().OrderClickEffects();
            }
        }


        public void ShowDetails(OrderSynopsis orderSynopsis)
        {
            // During the tutorial step that points at the order system, opening any order tells
            // the guide the click happened.
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver)
            {
                if (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.OpenOrderSystemArrow)
                {
                    GuideController.IsOrderOnClick = true;
                }
            }

            SelectedOrderSynopsis = orderSynopsis;
            // An order waiting for renewal shows neither goods nor buttons.
            if (orderSynopsis.WaitForRenew)
            {
                DetailsContainer.gameObject.SetActive(false);
                BtnSend.gameObject.SetActive(false);
                BtnDiscard.gameObject.SetActive(false);
            }
            else
            {
                DetailsContainer.gameObject.SetActive(true);
                // A discarded order shows the not-ready tip in place of the send and discard
                // buttons.
                if (orderSynopsis.Order.Discard)
                {
                    BtnSend.gameObject.SetActive(false);
                    BtnDiscard.SetActive(false);
                    DiscardTips.GetComponent<LanguageText>()
                        .SetText("UI", "OrderNotReady", "Order is not ready, please wait for a moment or spend diamond to ready.");
                    DiscardTips.gameObject.SetActive(true);
                    // Without any pooled goods items there is nothing to hide, so the panel only
                    // slides out.
                    if (_orderItemList == null || _orderItemList.Count == 0)
                    {
                        DetailsMoveOut();
                        return;
                    }
                    for (var i = 0; i < _orderItemList.Count; i++)
                    {
                        _orderItemList[i].gameObject.SetActive(false);
                    }
                    DetailsMoveOut();
                }
                else
                {
                    if (_orderItemList == null)
                    {
                        _orderItemList = new List<GoodsItem>();
                    }
                    var goodsTypeCnt = orderSynopsis.Order.Goods.Count;
                    // Grows the pool until it holds more items than the order has goods types; the
                    // loop after the foreach hides any items left over.
                    while (_orderItemList.Count <= goodsTypeCnt)
                    {
                        var nItem = Instantiate(GoodsItemPrefabs);
                        nItem.transform.SetParent(DetailsContainer, false);
                        _orderItemList.Add(nItem);
                        nItem.gameObject.AddComponent<ExtendButton>();
                    }
                    var cnt = 0;
                    // The goods dictionary fills pooled items from index 0 in its own enumeration
                    // order.
                    foreach (var pair in orderSynopsis.Order.Goods)
                    {
                        _orderItemList[cnt].SetNeedGoods(pair.Key, pair.Value, true);
                        _orderItemList[cnt].gameObject.SetActive(true);
                        var exBtn = _orderItemList[cnt].GetComponent<ExtendButton>();
                        // Listeners are cleared before adding new ones so that items reused across
                        // orders don't keep the handlers of an earlier order.
                        if (exBtn.Pressed == null)
                        {
                            exBtn.Pressed = new UnityEvent();
                        }
                        else
                        {
                            exBtn.Pressed.RemoveAllListeners();
                        }
                        if (exBtn.Released == null)
                        {
                            exBtn.Released = new UnityEvent();
                        }
                        else
                        {
                            exBtn.Released.RemoveAllListeners();
                        }
                        // Copied into a local so the press handler shows the description of this
                        // item's goods.
                        var id = pair.Key;
                        exBtn.Pressed.AddListener(() =>
                        {
                            // Converts the item's world position to screen space through the order
                            // canvas camera to place the description popup next to the item.
                            var screenPoint = RectTransformUtility.WorldToScreenPoint(OrderCanvas.worldCamera,
                            exBtn.transform.position);
                            GoodsDetailPanel.Init.ShowDescription(id, screenPoint, Category.Goods);
                        });
                        exBtn.Released.AddListener(() =>
                        {
                            GoodsDetailPanel.Init.Hide();
                        });
                        cnt++;
                    }
                    for (var i = cnt; i < _orderItemList.Count; i++)
                    {
                        _orderItemList[i].gameObject.SetActive(false);
                    }
                    BtnSend.gameObject.SetActive(true);
                    // Must run before the _canSend test below so that the pulse reflects the
                    // current cooldown and balloon state.
                    CheckSendState();
                    BtnDiscard.SetActive(true);
                    DiscardTips.gameObject.SetActive(false);
                    // The send button pulses only when the order is ready and sending is allowed;
                    // otherwise any running pulse is stopped and the scale reset.
                    if (orderSynopsis.Order.Ok && _canSend)
                    {
                        PlaySendReadyAnimation();
                    }
                    else
                    {
                        StopSendReadyAnimation();
                    }

                    DetailsMoveOut();
                }
            }
        }

        private bool _canSend = false;
        public void CheckSendState()
        {
            // Cooldown example: with an interval of 60 s and 45 s since the last completed order
            // it is false, and the button stays grey until 60 s have passed.
            var cooldownPassed = GameDataManager.LoginServerTime.Subtract(GameDataManager.MyGameData.LastOrderCompletedTime).TotalSeconds >=
                ConfigModel.OtherConfig.OrderCompleteIntervalSecond;
            var balloonEnabled = FireBalloonController.Enabled;
            _canSend = cooldownPassed && balloonEnabled;
            // Greys or restores every Image under the send button so the whole button shows the
            // state.
            var images = BtnSend.GetComponentsInChildren<Image>();
            foreach (var image in images)
            {
                if (_canSend)
                {
                    image.UnGreyOut();
                }
                else
                {
                    image.GreyOut();
                }
            }
        }

        private IEnumerator DelayCheckSendState()
        {
            // Runs for as long as the scene is shown, rechecking once a second so the button
            // ungreys when the cooldown ends.
            while (true)
            {
                yield return new WaitForSeconds(1);
                CheckSendState();
            }
        }

        void DetailsMoveOut()
        {
            // Plays MoveOut only when layer 0 is in its Empty state, so picking another order
            // while the panel is out doesn't restart the slide.
            if (DetailsContainer.parent.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Empty"))
            {
                DetailsContainer.parent.GetComponent<Animator>().Play("MoveOut");
            }
        }

        //丢弃订单
        public void OnDiscardClick()
        {
            AudioManager.ButtonClick();
            BtnDiscard.SetActive(false);
            SelectedOrderSynopsis.Discard();
        }

        // 发送订单
        public void OnSendClick()
        {
            AudioManager.ButtonClick();
            // The same flag that greys the button also blocks the click, and shows a message
            // rather than completing the order.
            if (!_canSend)
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "FireBalloonNotReady", "Fire balloon is not ready yet."));
                return;
            }
            SelectedOrderSynopsis.Complete();

            // Completing the order during the tutorial reports the send click to the guide.
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver)
            {
                GuideController.IsOrderSendOnClick = true;
            }
        }

        public void OnCloseClick()
        {
            _shown = false;
            AudioManager.ButtonClick();
            // Resets _shown before closing so the next activation rebuilds the list and replays
            // the entrance.
            PlaySceneController.UiMoveBackEffect();

            PlaySceneController.SyncOrderState();
            StopCoroutine("DelayCheckSendState");
            Close();
        }

        #region 发送按钮闪光效果

        private void PlaySendReadyAnimation()
        {
            // Pulses the send button between scale 1 and 1.2, 0.4 s each way; each cycle starts
            // the next from OnComplete, so it loops until StopSendReadyAnimation kills the
            // transform's tweens.
            BtnSend.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.4f).OnComplete(() =>
            {
                BtnSend.transform.DOScale(Vector3.one, 0.4f).OnComplete(PlaySendReadyAnimation);
            });
        }

        private void StopSendReadyAnimation()
        {
            BtnSend.transform.DOKill();
            BtnSend.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Handles a tap on the tutorial mask: only the order-detail step counts as a correct tap,
        /// and any other step shows a localized warning to follow the guide animation.
        /// </summary>
        public void BtnGuideMengBanOnClick()
        {
            if (GuideController.CurrentGuideEventArgs.State == GuideState.OpenOrderSystemShowOrderDetail)
            {
                GuideController.IsOrderDetailOnCick = true;
            }
            else
            {
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation",
                    "新手指引期间，请按照指引动画进行操作"));
            }
        }
        #endregion
    }
}
