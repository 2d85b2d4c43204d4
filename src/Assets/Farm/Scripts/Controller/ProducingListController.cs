/*
 * Runs one factory building's production queue. Items waiting or in production sit in the factory
 * data's PIDs list, and finished items move to CIDs. Each finished item gets a floating collection
 * icon in ProductCompletedList, so index 0 of CIDs and of the icon list refer to the same product.
 * Initialzie must supply the FactoryData before Start runs LoadFactoryData, which replays elapsed
 * server time and builds the icons; after that a one-second coroutine completes the head item when
 * its time is up. Players queue items with Fabricate and AddToSlot, open the menu with Select, and
 * take the head item with Collect. On pause the coroutine stops, and it restarts through
 * OnPauseComeBack after the next server time sync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Components;
using JallaRio.Framework;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using Language;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Farm.Scripts.Controller
{
    public class ProducingListController : MonoBehaviour
    {
        /// <summary>
        /// Start reassigns both fields from this object's Animator and its child named Particles,
        /// so values set in the Inspector are overwritten.
        /// </summary>
        public Animator BuildingAnimator;
        public GameObject Particles;

        /// <summary>
        /// Set only through Initialzie. PIDs[0] is the item in production and STime/CTime are its
        /// start and end. DateTime.MaxValue in STime means no timer is running.
        /// </summary>
        private FactoryData _factoryData;
        private BuildingProperty _bp;
		/// <summary>
		/// Looked up under the scene root in Start; it is never assigned in visitor mode.
		/// </summary>
		private Transform _collectionUiParent;


        public int MaxSlots
        {
            get { return _factoryData.MaxSlots; }
        }

        public bool IsProducing
        {
            get { return _factoryData.PIDs.Count > 0; }
        }

        /// <summary>
        /// Icons for finished products, in the same order as CIDs. The first one is collected next
        /// and is drawn larger with a bobbing animation.
        /// </summary>
        public List<ProductUIFollowController> ProductCompletedList = new List<ProductUIFollowController>();

        // Use this for initialization
        void Start()
        {	
            // Visitor mode loads no data and starts no coroutine; it only shows the animation for
            // IsProducing, which reads the factory data, so Initialzie must have run.
            if (GameDataManager.VisitorMode)
			{
				_bp = GetComponent<BuildingProperty>();
				BuildingAnimator = GetComponent<Animator>();
				Particles = transform.FindChild("Particles").gameObject;
				Particles.SetActive(false);
				ChangeAnimation(IsProducing);
                return;
            }

			// Horizontal spacing of collection icons comes from camera distance. At distance 77:
			// (77-56)/84 = 0.25, 20 - 5 = 15, scaled by Screen.width/1280, giving 22.5 on a
			// 1920-wide screen. Distance is clamped at 98, giving 10 before scaling. Below 56,
			// distance 40 gives 20 + 16 = 36.
			_currentDistance = TouchController.Init.Distance;
			if (_currentDistance >= 56f)
			{
				if (_currentDistance > 98f)
					_currentDistance = 98f;
				_xOffset = (20f - ((_currentDistance - 56f) / 84f) * 20f) * Screen.width / 1280f;
			}
			else
			{
				_xOffset = (20f + (56f - _currentDistance)) * Screen.width / 1280f;
			}

			_bp = GetComponent<BuildingProperty>();
            BuildingAnimator = GetComponent<Animator>();
			_collectionUiParent = transform.root.FindChild("PlaySceneUi/OwnerUi/CollectionUI");

            Particles = transform.FindChild("Particles").gameObject;
            Particles.SetActive(false);

            // factory data,and check the last one state
            LoadFactoryData();
            // Started by name so that StopCoroutine("UpdateProduceState") in the pause handlers
            // can stop it.
            StartCoroutine("UpdateProduceState");
        }

        /// <summary>
        /// Has to be called before Start; otherwise LoadFactoryData returns early and the coroutine
        /// idles.
        /// </summary>
        public void Initialzie(FactoryData factoryData)
        {
            _factoryData = factoryData;
        }

        private float _xOffset;
        private float _currentDistance;
        /// <summary>
        /// If finished products are waiting, it tries to collect the first one, checking barn space
        /// only for that product's first harvest amount. When space is short it shows a message and
        /// opens the factory menu instead. With nothing finished it just opens the menu and
        /// progress bar.
        /// </summary>
        public void Select()
        {
            if (_factoryData == null || _factoryData.CIDs == null)
                return;

            // complete
            if (_factoryData.CIDs.Count > 0)
            {
                int productId = _factoryData.CIDs[0];
                if (GameDataManager.GetAvailableCapacity(productId) >= ConfigModel.GoodsConfigs[productId].HarvestAmount[0])
                    Collect();
                else
                {
                    MessageBox.Show(LanguageService.GetFromFile("UI", "BarnFull", "You need upgrade your barn."));
                    SectorMenuController.ShowFactoryUi(_bp.Id, MaxSlots, _factoryData.PIDs);
                    ShowProgress();
                }

                return;
            }

			SectorMenuController.ShowFactoryUi(_bp.Id, MaxSlots, _factoryData.PIDs);
            // Record Producing progress
            ShowProgress();
        }

        /// <summary>
        /// Requires CIDs and ProductCompletedList to be non-empty and aligned. Inventory, the
        /// produce counter and analytics update at once. Experience is added with a delay of 1.8 s
        /// plus the icon's Touch length. The fly-out animations start from the icon's position
        /// after the Touch length.
        /// </summary>
        public void Collect()
        {
            ProductUIFollowController collectionUi = ProductCompletedList[0];
            int id = _factoryData.CIDs[0];
            {
                _factoryData.CIDs.RemoveAt(0);
                ProductCompletedList.RemoveAt(0);
                GameDataManager.ChangeInventory(id, ConfigModel.GoodsConfigs[id].HarvestAmount[0], false, true);
                GameDataManager.GameData.ProduceCounter += ConfigModel.GoodsConfigs[id].HarvestAmount[0];
                int exp = ConfigModel.GoodsConfigs[id].Exp;
                AnalyticsManager.ProduceEvent(id, ConfigModel.GoodsConfigs[id].HarvestAmount[0], exp);

                GameDataManager.AddExp(exp, 1.8f + ProductUIFollowController.TouchAnimationLength);
                Game.Current.Delay(() =>
                {
                    CollectionUIAnimationController.PlayAddExpAnimation2D(collectionUi.transform.position, exp, true);
                    CollectionUIAnimationController.PlayAddGoodsAnimation2D(collectionUi.transform.position, id, ConfigModel.GoodsConfigs[id].HarvestAmount[0], 0);
                },ProductUIFollowController.TouchAnimationLength);
            }
            // The collected icon keeps IsFirstOne set, so its own Update destroys it when Touch
            // ends; the remaining icons are laid out again and the new head is promoted.
            CompletedProductsUiLayout();
            ActiveLastUIAnimation();
            collectionUi.UiAnimator.Play("Touch");
        }

        public bool AddSlot()
        {
            // Five slots is the cap.
            if (_factoryData.MaxSlots >= 5)
                return false;

            // The price index is MaxSlots-2, clamped to the last entry. Going from 2 slots uses
            // entry 0; from 4 slots with a two-entry list it uses entry 1.
            int needDiamonds = ConfigModel.OtherConfig.FactoryExpandDiamonds[Math.Min(ConfigModel.OtherConfig.FactoryExpandDiamonds.Count - 1, MaxSlots - 2)];
            if (GameDataManager.Consume(CurrencyType.Diamond, needDiamonds, ExchangeType.ExpandFactory))
            {
                _factoryData.MaxSlots += 1;
				AnalyticsManager.ExpandSlotsEvent(_bp.Id, _factoryData.MaxSlots, needDiamonds);
                SectorMenuController.ShowFactoryUi(_bp.Id, MaxSlots, _factoryData.PIDs);
                ShowProgress();
            }
			// False is returned only at the cap; a failed diamond payment also returns true, with
			// no slot added.
			return true;
        }

        /// <summary>
        /// A drop not already flagged as valid is accepted if it lies between 80 units left of the
        /// first slot and 45 right of the last open slot, with y between -197 and -37. When every
        /// open slot is filled, the message depends on whether expansion is still possible.
        /// </summary>
        public void Fabricate(Vector3 selectedPos, int productId,bool inRightPlace)
        {
            if (!inRightPlace)
            {
                if (selectedPos.x > SectorMenuController.ProducingListPosition[0].x - 80 && selectedPos.x < SectorMenuController.ProducingListPosition[MaxSlots-1].x+45 && selectedPos.y > -197 && selectedPos.y < -37)
                {
                    inRightPlace = true;
                }
            }
            if (inRightPlace)
            {
                if (_factoryData.PIDs.Count >= _factoryData.MaxSlots)
                {
                    MessageBox.Show(_factoryData.MaxSlots < 5 ? LanguageService.GetFromFile("UI", "FactorySlotsNeedMore", "You need more slots, try expand them by diamonds.")
                        : LanguageService.GetFromFile("UI","FactorySlotsFull","All slots are in use."));
                    return;
                }
                AddToSlot(productId);
            }
        }

        /// <summary>
        /// FormulaConsume takes the recipe materials or reports what is missing. If materials are
        /// missing, the purchase screen opens and this method runs again after a successful
        /// purchase. On success the item is appended to the queue and its icon is shown at the
        /// matching child of the menu's list panel.
        /// </summary>
        void AddToSlot(int productId)
        {
            Dictionary<int,int> need;
            if (!GameDataManager.FormulaConsume(productId, out need))
            {
                BuySthSceneController.Activate(need, (s,neededResouces,costDiamonds) =>
                {
                    if (s)
                    {
                        AddToSlot(productId);
                    }
                });
                return;
            }

            StartCoroutine(PlayFormulaConsumeUiAnimation(productId));
            _factoryData.PIDs.Add(productId);
            // Only an item that lands in an empty queue starts a timer here; later items get
            // theirs in CompleteFirst.
            if (_factoryData.PIDs.Count == 1)
            {
                _factoryData.STime = GameDataManager.LoginServerTime;
                GoodsConfig cfg = ConfigModel.GoodsConfigs[productId];
                _factoryData.CTime = GameDataManager.LoginServerTime.AddSeconds(cfg.Time);
                BuildingAnimator.Play("Ready");
                BuildingAnimator.SetBool("IsProducing", true);
                Particles.SetActive(true);

                ShowProgress();
            }

            int produceIndex = _factoryData.PIDs.Count - 1;
            // Relies on the list panel having one child per slot, each with the icon as its first
            // child.
            var lastProducingIcon = SectorMenuController.Instance.ListBoundPanel.transform.GetChild(produceIndex).GetChild(0);
            lastProducingIcon.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + productId,"Icons/GoodsIcon/goods_" + productId);
            lastProducingIcon.gameObject.SetActive(true);
            
            Debug.Log(_factoryData.STime);
        }

        /// <summary>
        /// Plays one consume animation per recipe material, 0.5 s apart, so three materials start
        /// at 0, 0.5 and 1.0 s.
        /// </summary>
        IEnumerator PlayFormulaConsumeUiAnimation(int id)
        {
            for (int i = 0; i < ConfigModel.GoodsConfigs[id].Materials.Count; ++i)
            {
                var cfg = ConfigModel.GoodsConfigs[id].Materials[i];
                CollectionUIAnimationController.PlayConsumeGoodsAnimation(transform.position,cfg.Id,cfg.Amount);
                yield return new WaitForSeconds(.5f);
            }
        }
        /// <summary>
        /// Moves the head item to the end of CIDs. The next item's timer starts from
        /// LoginServerTime, not from the previous CTime. An empty queue sets both times to
        /// DateTime.MaxValue, which the coroutine treats as idle.
        /// </summary>
        public void CompleteFirst()
        {
            if (_factoryData.PIDs.Count > 0)
            {
                int p = _factoryData.PIDs[0];
                _factoryData.CIDs.Add(p);
                _factoryData.PIDs.RemoveAt(0);

                if (_factoryData.PIDs.Count > 0)
                {
                    _factoryData.STime = GameDataManager.LoginServerTime;
                    GoodsConfig cfg = ConfigModel.GoodsConfigs[_factoryData.PIDs[0]];
                    _factoryData.CTime = GameDataManager.LoginServerTime.AddSeconds(cfg.Time);
                }
                else
                {
                    _factoryData.STime = DateTime.MaxValue;
                    _factoryData.CTime = DateTime.MaxValue;
                }

                ChangeAnimation(_factoryData.PIDs.Count > 0);
                CreateCollectUi(p);

                // used for refresh menu ui
                RefreshMenuUi();
            }
        }

        /// <summary>
        /// True when queued plus finished items reach twice the slot count; with 3 slots that is 6.
        /// </summary>
        public bool CompletedProductsCheck()
        {
            if ((_factoryData.CIDs.Count + _factoryData.PIDs.Count) >= _factoryData.MaxSlots * 2)
                return true;
            return false;
        }

        /// <summary>
        /// Takes one or many ids. Each icon becomes the first sibling, so newer icons render behind
        /// older ones, and is appended to the list. Layout and head animation are redone once after
        /// the loop.
        /// </summary>
        void CreateCollectUi(params int[] productIds)
        {
            foreach (var id in productIds)
            {
				var obj = PrefabManager.AbInstantiate<GameObject>("Prefabs/ProductUIForCollection", "ProductUIForCollection", "Prefabs/ProductUIForCollection");
                ProductUIFollowController ui = obj.GetComponent<ProductUIFollowController>();
                ui.gameObject.transform.SetParent(_collectionUiParent, false);
                ui.ProductId = id;
				ui.IconImage.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + id,
					"Icons/GoodsIcon/goods_" + id);
                ui.transform.SetAsFirstSibling();
                ui.Initialize(transform);
                ui.InitializeScale();
                ui.gameObject.SetActive(true);
                ProductCompletedList.Add(ui);
            }
            CompletedProductsUiLayout();
            ActiveLastUIAnimation();
        }

        /// <summary>
        /// Record Building Info, refresh it if it selected
        /// </summary>
        void RefreshMenuUi()
        {
            // Visitors never see the factory menu.
            if (GameDataManager.VisitorMode)
                return;
            // The menu is refreshed only while this building is the selected one.
            if (_bp.Selected)
            {
                ShowProgress();
                SectorMenuController.ShowFactoryUi(_bp.Id, MaxSlots, _factoryData.PIDs);
                
            }
        }

        /// <summary>
        /// Spreads icons symmetrically around the building with spacing _xOffset; index 0 gets the
        /// largest positive offset. With 4 icons the offsets are 1.5x, 0.5x, -0.5x and -1.5x. With
        /// 3 icons they are x, 0 and -x.
        /// </summary>
        void CompletedProductsUiLayout()
        {
            if (ProductCompletedList.Count < 1)
                return;

            float xOffSet = _xOffset;
            int size = ProductCompletedList.Count;
            if (size % 2 == 0)
            {
                int xIndex = size / 2;
                for (int i = 0; i < xIndex; i++)
                {
                    ProductCompletedList[i].OffsetX = xOffSet / 2 + (xIndex - 1 - i) * xOffSet;
                    ProductCompletedList[i].RefreshPosition();
                }
                for (int i = xIndex; i < size; i++)
                {
                    ProductCompletedList[i].OffsetX = -xOffSet / 2 - (i - xIndex) * xOffSet;
                    ProductCompletedList[i].RefreshPosition();
                }
            }
            else
            {
                int xIndex = (size / 2) + 1;
                for (int i = 0; i < xIndex; i++)
                {
                    ProductCompletedList[i].OffsetX = (xIndex-1-i) * xOffSet;
                    ProductCompletedList[i].RefreshPosition();
                }
                for (int i = xIndex; i < size; i++)
                {
                    ProductCompletedList[i].OffsetX = -(i+1-xIndex) * xOffSet;
                    ProductCompletedList[i].RefreshPosition();
                }
            }
        }

        /// <summary>
        /// The head icon gets IsFirstOne, the 1.2x scale and UpDownMove; all others are reset to
        /// Idle so a former head loses its emphasis.
        /// </summary>
        public void ActiveLastUIAnimation()
        {
            if (ProductCompletedList.Count < 1)
                return;

            for (int i = 0; i < ProductCompletedList.Count; i++)
            {
                if(i == 0)
                {
                    ProductCompletedList[0].IsFirstOne = true;
                    ProductCompletedList[0].InitializeScale();
                    ProductCompletedList[0].UiAnimator.Play("UpDownMove");
                }
                else
                {
                    ProductCompletedList[i].IsFirstOne = false;
                    ProductCompletedList[i].InitializeScale();
                    ProductCompletedList[i].UiAnimator.Play("Idle");
                }
            }
        }

        /// <summary>
        /// Runs each coroutine tick. It ignores distance changes under 0.1, then repeats the
        /// spacing formula from Start and re-lays out the icons.
        /// </summary>
        void RefreshXOffset()
        {
            var distance = TouchController.Init.Distance;
            if (Mathf.Abs(distance - _currentDistance) < .1f)
                return;
			_currentDistance = distance;
            if (_currentDistance >= 56f)
            {
                if (_currentDistance > 98f)
                    _currentDistance = 98f;
                _xOffset = (20f - ((_currentDistance - 56f) / 84f) * 20f) * Screen.width / 1280;
            }
            else
            {
                _xOffset = (20f + (56f - _currentDistance)) * Screen.width / 1280;
            }
            CompletedProductsUiLayout();
        }

        /// <summary>
        /// Replays offline time. If items are queued with no timer (STime at MaxValue), timing
        /// starts at LoginServerTime. Each finished head starts the next at its own completion
        /// time. With STime t, items of 60 s and 120 s, and now t+150, the first finishes at t+60
        /// and the second keeps CTime t+180.
        /// </summary>
        void LoadFactoryData()
        {
            if (_factoryData == null)
                return;

            if (_factoryData.PIDs.Count > 0)
            {
                // back to game
                if (_factoryData.STime.ApproEqual(DateTime.MaxValue))
                {
                    _factoryData.STime = GameDataManager.LoginServerTime;
                }

                while (_factoryData.PIDs.Count > 0)
                {
                    var ct = _factoryData.STime.AddSeconds(ConfigModel.GoodsConfigs[_factoryData.PIDs[0]].Time);
                    if (ct <= GameDataManager.LoginServerTime)
                    {
                        _factoryData.CIDs.Add(_factoryData.PIDs[0]);
                        _factoryData.PIDs.RemoveAt(0);
                        _factoryData.STime = ct;
                        continue;
                    }
                    _factoryData.CTime = ct;
                    break;
                }
            }

            // Creates icons only for CIDs beyond the existing icon count, assuming the existing
            // icons match the first entries.
            if (_factoryData.CIDs.Count > 0)
            {
                if (ProductCompletedList.Count == 0)
                {
                    CreateCollectUi(_factoryData.CIDs.ToArray());
                }
                else
                {
                    if (_factoryData.CIDs.Count > ProductCompletedList.Count)
                    {
                        for (int i = ProductCompletedList.Count; i < _factoryData.CIDs.Count; i++)
                            CreateCollectUi(_factoryData.CIDs[i]);
                    }
                }
            }

            ChangeAnimation(_factoryData.PIDs.Count > 0);
        }

        /// <summary>
        /// No-op without an Animator. The producing branch finds Particles by name again instead of
        /// using the field.
        /// </summary>
        void ChangeAnimation(bool producing)
        {
            if (BuildingAnimator == null)
                return;

            if (producing)
            {
                BuildingAnimator.Play("Producing");
                BuildingAnimator.SetBool("IsProducing", true);
                transform.FindChild("Particles").gameObject.SetActive(true);
            }
            else
            {
                BuildingAnimator.Play("Idle");

                Particles.SetActive(false);
                BuildingAnimator.SetBool("IsProducing", false);
            }
        }

        /// <summary>
        /// The progress bar gets the head item's total time and the seconds elapsed since STime.
        /// </summary>
        void ShowProgress()
        {
            if (_factoryData.PIDs.Count > 0)
            {
                SectorMenuController.ShowProgressBar(ConfigModel.GoodsConfigs[_factoryData.PIDs[0]].Time, (float)GameDataManager.LoginServerTime.Subtract(_factoryData.STime).TotalSeconds,
                      _bp.Id, _factoryData.PIDs[0], SpeedUpType.Product, true);
            }
            else
            {
                SectorMenuController.HideProgressBar();
            }
        }

        /// <summary>
        /// Ticks once a second and completes at most one item per tick. Icon spacing is refreshed
        /// even when the factory is idle.
        /// </summary>
        IEnumerator UpdateProduceState()
        {
            while (true)
            {
                yield return new WaitForSeconds(1);
                if (_factoryData == null || _factoryData.PIDs == null)
                    continue;

				RefreshXOffset();
                if (_factoryData.STime.ApproEqual(DateTime.MaxValue) || _factoryData.PIDs.Count <= 0)
                    continue;

                if (_factoryData.STime.AddSeconds(ConfigModel.GoodsConfigs[_factoryData.PIDs[0]].Time) <= GameDataManager.LoginServerTime)
                {
                    CompleteFirst();
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so each sync runs this once. It then reloads elapsed time, refreshes
        /// the menu, and stops the coroutine before starting it so only one copy runs.
        /// </summary>
        public void OnPauseComeBack()
        {
            GameDataManager.OnServerTimeSyncCompleted -= OnPauseComeBack;
            if (GameDataManager.VisitorMode)
                return;

            LoadFactoryData();
            RefreshMenuUi();
            StopCoroutine("UpdateProduceState");
            StartCoroutine("UpdateProduceState");
        }

        /// <summary>
        /// Removes the handler so the sync event does not call a destroyed controller.
        /// </summary>
        void OnDestroy()
        {
            GameDataManager.OnServerTimeSyncCompleted -= OnPauseComeBack;
        }

        void OnApplicationPause(bool pauseStatus)
        {
			// Only pausing is handled here; resuming waits for the server time sync.
			if (pauseStatus)
			{
                if (GameDataManager.VisitorMode)
                    return;
                StopCoroutine("UpdateProduceState");
                // Subscribes once per pause; the handler removes itself when it runs.
                GameDataManager.OnServerTimeSyncCompleted -= OnPauseComeBack;
                GameDataManager.OnServerTimeSyncCompleted += OnPauseComeBack;
			}
        }
    }
}
