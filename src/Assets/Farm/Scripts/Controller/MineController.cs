/*
 * Runs a mine building through the MineState values. UnderConstruction counts down to a completion
 * time. Mining runs a 4 second timer and then rolls minerals. Idle shows the collectible icons
 * above the building. Every state change is mirrored into GameDataManager.GameData.MineralsData
 * (held as _data), and Initialize rebuilds the controller from it. Pending rewards live in two
 * parallel lists, _data.GoodsIds and ProductCompletedList, and index 0 of each is always the next
 * one collected. Icon spacing depends on the camera distance read from TouchController.
 */
using System.Collections.Generic;
using System.Globalization;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.Manager;
using JallaRio.Components;
using JallaRio.Framework;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using JetBrains.Annotations;
using Language;
using UnityEngine;
using ConfigModel = Assets.Farm.Scripts.Config.ConfigModel;

namespace Assets.Farm.Scripts.Controller
{
    /// <summary>
    /// 矿厂挂载器
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class MineController : MonoBehaviour
    {
        /// <summary>
        /// 已完成产品UI
        /// </summary>

        public List<ProductUIFollowController> ProductCompletedList = new List<ProductUIFollowController>();

        /// <summary>
        /// Shown once the player reaches the mine's first unlock level while the mine has not been
        /// opened; hidden when construction starts or the mine is already open.
        /// </summary>
        public GameObject TipUi;

        /// <summary>
        /// Public, but every change made by this class is copied into _data.State, so the saved
        /// state follows it.
        /// </summary>
        public MineState State;

        private MineData _data;


        /// <summary>
        /// 建筑属性
        /// </summary>
        private BuildingProperty _buildingProperty;


        /// <summary>
        /// 动画组件
        /// </summary>
        public GameObject _particles;
        private Animator _animator;

        /// <summary>
        /// The child named "Particles"; hidden when mining starts and shown again when mining
        /// finishes.
        /// </summary>
        private GameObject _smokeParticle;
        /// <summary>
        /// 矿厂建筑配置
        /// </summary>
        private BuildingConfig _buildingConfig;

        /// <summary>
        /// 建筑建成日期
        /// </summary>
        private System.DateTime _completeTime;

        /// <summary>
        /// 挖矿计时
        /// </summary>
        private float _miningTime;

        /// <summary>
        /// 动画间隔
        /// </summary>
        private float _animationInterval;

        /// <summary>
        /// 用以确定挖矿出的矿物是钻石还是boss
        /// </summary>
        private int _goodsId;

        /// <summary>
        /// ui水平间隔
        /// </summary>
        private float _xOffset;

        /// <summary>
        /// 当前相机距离
        /// </summary>
        private float _currentDistance;

        /// <summary>
        /// 矿厂配置
        /// </summary>
        public BuildingConfig BuildingConfig
        {
            // Looked up on first use by building id, so it depends on Awake having set
            // _buildingProperty.
            get
            {
                if (_buildingConfig == null)
                {
                    _buildingConfig = ConfigModel.BuildingConfigs[_buildingProperty.Id];
                }
                return _buildingConfig;
            }
        }

        private void Awake()
        {
            _buildingProperty = GetComponent<BuildingProperty>();
            _animator = GetComponent<Animator>();
            _smokeParticle = transform.FindChild("Particles").gameObject;
        }

        private void OnEnable()
        {
            // Subscribing in OnEnable and unsubscribing in OnDisable means a disabled mine does
            // not react to level changes.
            GameDataManager.LevelChanged += OnLevelup;
        }

        private void OnDisable()
        {
            GameDataManager.LevelChanged -= OnLevelup;
        }

        private void Start()
        {
            // On the first Start, _currentDistance still holds its default 0, so _xOffset starts
            // at 20; the camera distance is only read after Initialize.
            if (_currentDistance >= 56f)
            {
                if (_currentDistance > 98f)
                {
                    _currentDistance = 98f;
                }
                // Linear shrink from 20 at distance 56 down to 10 at the clamp of 98, scaled by
                // screen width over 1280. Example: distance 77 gives 20 - 21/84*20 = 15, which is
                // 15 pixels on a 1280-wide screen.
                _xOffset = (20 - (_currentDistance - 56f) / 84f * 20f) * Screen.width / 1280f;
            }
            else
            {
                _xOffset = 20f;
            }
            Initialize();
            _currentDistance = TouchController.Init.Distance;
        }


        public void OnLevelup(int value, float delay)
        {
            // Fires only when the new level equals the first unlock level, so the tip appears at
            // the moment of unlocking.
            if (GameDataManager.GameData.Level == ConfigModel.BuildingConfigs[_buildingProperty.Id].Unlock[0]&&!TipUi.activeInHierarchy)
            {
                TipUi.SetActive(true);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize()
        {
            // Restores the completion time, the tool id and the state from saved data. A restored
            // Mining state leaves _miningTime at 0 on a fresh component, so Update finishes that
            // mining run on the next frame.
            _data = GameDataManager.GameData.MineralsData;
            _completeTime = _data.CTime;
            _goodsId = _data.ToolId;
            State = _data.State;
            switch (_data.State)
            {
                case MineState.Idle:
                    // Only an Idle mine with leftover goods rebuilds its icons.
                    if (_data.GoodsIds.Count > 0)
                    {
                        CreateMinerials(_data.GoodsIds);
                    }
                    break;
                case MineState.UnderConstruction:
                    break;
            }
            // At or above the unlock level, the tip shows only if the mine was never opened and is
            // not under construction; otherwise it is hidden. Below the unlock level, TipUi is
            // left as it is.
            if (GameDataManager.GameData.Level >= ConfigModel.BuildingConfigs[_buildingProperty.Id].Unlock[0])
            {
                if (!GameDataManager.GameData.HasOpenMine)
                {
                    if (State != MineState.UnderConstruction)
                    {
                        if (TipUi.gameObject.activeInHierarchy == false)
                        {

                            TipUi.SetActive(true);
                        }
                    }
                    else
                    {
                        if (TipUi.activeInHierarchy)
                        {
                            TipUi.SetActive(false);
                        }
                    }
                }
                else
                {
                    if (TipUi.activeInHierarchy)
                    {
                        TipUi.SetActive(false);
                    }

                }
            }
        }

        /// <summary>
        /// 当挖掘机挖掘时
        /// </summary>
        /// <param name="id"></param>
        public void Mining(int id)
        {
            // The tool id is saved in _data.ToolId so a reload knows which tool was used; Update
            // picks the result from it when the 4 seconds run out.
            State = MineState.Mining;
            _animator.Play("Mining");
            _miningTime = 4f;
            _smokeParticle.SetActive(false);
            _goodsId = id;
            _data.State = State;
            _data.ToolId = id;
        }

        /// <summary>
        /// 创造矿物
        /// </summary>
        /// <param name="goodsId"></param>
        private void CreateMinerials(List<int> goodsId)
        {
            // Each id becomes one icon. Id 0 stands for a diamond and is stored as ProductId -1;
            // any other id uses its goods icon. Icons are appended in id order, which keeps
            // ProductCompletedList aligned with _data.GoodsIds.
            if (goodsId.Count < 1)
            {
                return;
            }
            for (int i = 0; i < goodsId.Count; i++)
            {
                Debug.Log(goodsId[i]);
                // Creates the icon from the asset bundle prefab and parents it under the scene's
                // CollectionUI.
                var obj = PrefabManager.AbInstantiate<GameObject>("Prefabs/ProductUIForCollection", "ProductUIForCollection", "Prefabs/ProductUIForCollection");
                ProductUIFollowController uiController = obj.GetComponent<ProductUIFollowController>();
                uiController.gameObject.transform.SetParent(GameObject.Find("PlaySceneUi/OwnerUi/CollectionUI").transform, false);
                if (goodsId[i] == 0)
                {
                    uiController.ProductId = -1;
                    uiController.IconImage.sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
                }
                else
                {
                    uiController.ProductId = goodsId[i];
                    uiController.IconImage.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + goodsId[i], "Icons/GoodsIcon/goods_" + goodsId[i]);
                }
                // Each new icon is moved to the front of the sibling list, so it renders behind
                // the icons made before it and the first icon stays on top.
                uiController.transform.SetAsFirstSibling();
                uiController.Initialize(transform);
                uiController.InitializeScale();
                uiController.gameObject.SetActive(true);
                ProductCompletedList.Add(uiController);
            }
            CompletedProductsUiLayout();
            ActiveLastUIAnimation();
        }

        /// <summary>
        /// 转至建造状态
        /// </summary>
        public void GoToConstruction()
        {
            // Completion is LoginServerTime plus BuildingConfig.Time seconds and is saved in
            // _data.CTime. Setting _animationInterval to 0 makes the animation play on the next
            // Update.
            State = MineState.UnderConstruction;
            _data.State = MineState.UnderConstruction;
            _animationInterval = 0f;
            _completeTime = GameDataManager.LoginServerTime.AddSeconds(BuildingConfig.Time);
            _data.CTime = _completeTime;
            if (TipUi.activeInHierarchy)
            {
                TipUi.SetActive(false);
            }
        }

        /// <summary>
        /// 建造中被点击
        /// </summary>
        public void UnderConstructionClick()
        {
            if (State != MineState.UnderConstruction) return;
            // Example: Time 600 with 150 seconds left gives passSecond 450. The remaining double
            // is converted to float through an invariant-culture string.
            if (_completeTime > GameDataManager.LoginServerTime)
            {
                var leftSecond = (_completeTime - GameDataManager.LoginServerTime).TotalSeconds; // 剩余需要等待的时间
                var passSecond = BuildingConfig.Time - float.Parse(leftSecond.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); // 建造时间 - 剩余时间 = 已经过去的时间
                SectorMenuController.ShowProgressBar(BuildingConfig.Time, passSecond, _buildingProperty.Id, 0, SpeedUpType.BuildingOnMap);
                TouchController.Init.ChangeState(UIState.PopupBuildingMenu);
            }
        }

        /// <summary>
        /// 挖掘机立刻完成建造
        /// </summary>
        public void SpeedUp()
        {
            // On the next frame Update sees the completion time reached and moves the mine to
            // Idle.
            _completeTime = GameDataManager.LoginServerTime;
        }

        /// <summary>
        /// 产出物被点击
        /// </summary>
        public void Selected()
        {
            // When icons are waiting, the front one is collected. Goods need barn capacity for
            // their first HarvestAmount, while diamonds (ProductId -1) skip that check. With no
            // icons, the mine menu opens instead.
            if (ProductCompletedList.Count > 0)
            {
                ProductUIFollowController target = ProductCompletedList[0];
                if (target.ProductId != -1)
                {
                    if (GameDataManager.GetAvailableCapacity(target.ProductId) >= ConfigModel.GoodsConfigs[target.ProductId].HarvestAmount[0])
                    {
                        Collect();
                    }
                    else
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "BarnFull", "You need upgrade your barn."));
                    }
                }
                else
                {
                    Collect();
                }
            }
            else
            {
                SectorMenuController.ShowMineMenu(_buildingProperty.Id);
            }

        }

        /// <summary>
        /// 收集矿物
        /// </summary>
        public void Collect()
        {
            // Both lists are trimmed at index 0, which relies on them staying in step. The reward
            // is booked at once with a display delay of 1.8 plus TouchAnimationLength, and the
            // flying animation starts after TouchAnimationLength.
            if (_data.GoodsIds.Count <= 0)
            {
                return;
            }

            ProductUIFollowController collectionUi = ProductCompletedList[0];
            int id = collectionUi.ProductId;


            _data.GoodsIds.RemoveAt(0);
            ProductCompletedList.RemoveAt(0);

            var exp = 0;
            if (id == -1)
            {
                // A diamond icon always pays exactly 1 diamond.
                GameDataManager.Income(CurrencyType.Diamond, 1, IncomeReason.Mine, "Mine", 1.8f + ProductUIFollowController.TouchAnimationLength);
                AnalyticsManager.GetDiamondFromMine(1);
            }
            else
            {
                // Goods add their first HarvestAmount to the inventory and ProduceCounter, and
                // give the goods config's Exp.
                GameDataManager.ChangeInventory(id, ConfigModel.GoodsConfigs[id].HarvestAmount[0]);
                GameDataManager.GameData.ProduceCounter += ConfigModel.GoodsConfigs[id].HarvestAmount[0];
                exp = ConfigModel.GoodsConfigs[id].Exp;
                AnalyticsManager.ProduceEvent(id, ConfigModel.GoodsConfigs[id].HarvestAmount[0], exp);
                GameDataManager.AddExp(exp, 1.8f + ProductUIFollowController.TouchAnimationLength);
            }
            Game.Current.Delay(() =>
            {
                if (id == -1)
                {
                    CollectionUIAnimationController.PlayAddDiamondAnimation2D(collectionUi.transform.position, 1, 0);
                }
                else
                {
                    CollectionUIAnimationController.PlayAddExpAnimation2D(collectionUi.transform.position, exp, true);
                    CollectionUIAnimationController.PlayAddGoodsAnimation2D(collectionUi.transform.position, id, ConfigModel.GoodsConfigs[id].HarvestAmount[0]);
                }
            }, ProductUIFollowController.TouchAnimationLength);
            // Re-centres the remaining icons and promotes the new front icon; the collected icon
            // plays "Touch".
            CompletedProductsUiLayout();
            ActiveLastUIAnimation();
            collectionUi.UiAnimator.Play("Touch");
        }

        /// <summary>
        /// 收集物UI布局
        /// </summary>
        private void CompletedProductsUiLayout()
        {
            // Centres the icons around the building, and index 0 gets the largest positive offset.
            // Even example with num 4 and spacing 20: offsets 30, 10, -10, -30. Odd example with
            // num 3, where half is 2: offsets 20, 0, -20.
            if (ProductCompletedList.Count < 1)
            {
                return;
            }

            var UiSpace = _xOffset;
            int num = ProductCompletedList.Count;
            if (num % 2 == 0)
            {
                int half = num / 2;
                for (int i = 0; i < half; i++)
                {
                    ProductCompletedList[i].OffsetX = UiSpace / 2 + (half - 1 - i) * UiSpace;
                    ProductCompletedList[i].RefreshPosition();
                }
                for (int i = half; i < num; i++)
                {
                    ProductCompletedList[i].OffsetX = -(UiSpace / 2) - (i - half) * UiSpace;
                    ProductCompletedList[i].RefreshPosition();
                }
            }
            else
            {
                int half = num / 2 + 1;
                for (int i = 0; i < half; i++)
                {
                    ProductCompletedList[i].OffsetX = (half - 1 - i) * UiSpace;
                    ProductCompletedList[i].RefreshPosition();
                }
                for (int i = half; i < num; i++)
                {
                    ProductCompletedList[i].OffsetX = -(i - half + 1) * UiSpace;
                    ProductCompletedList[i].RefreshPosition();
                }
            }

        }

        /// <summary>
        /// 收集物被移动
        /// </summary>
        public void ActiveLastUIAnimation()
        {
            if (ProductCompletedList.Count < 1)
            {
                return;
            }
            // Only index 0 is marked IsFirstOne and bobs with "UpDownMove"; all the others play
            // "Idle".
            for (int i = 0; i < ProductCompletedList.Count; i++)
            {
                if (i == 0)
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
        /// 刷新x偏移量
        /// </summary>
        private void RefreshXOffset()
        {
            // Changes under 0.1 are ignored. Below distance 56 the spacing grows by 1 per unit
            // closer, so distance 50 gives (20 + 6) * Screen.width / 1280.
            var distance = TouchController.Init.Distance;
            if (Mathf.Abs(distance - _currentDistance) < 0.1f)
            {
                return;
            }
            _currentDistance = distance;
            if (_currentDistance >= 56f)
            {
                if (_currentDistance > 98f)
                {
                    _currentDistance = 98f;
                }
                _xOffset = (20 - (_currentDistance - 56f) / 84f * 20f) * Screen.width / 1280f;
            }
            else
            {
                _xOffset = (20f + (56 - _currentDistance)) * Screen.width / 1280f;
            }
            CompletedProductsUiLayout();
        }

        private void Update()
        {
            switch (State)
            {
                case MineState.Mining:
                    // Unscaled time keeps the timers running even when Time.timeScale is changed.
                    if (_miningTime > 0)
                    {
                        _miningTime -= Time.unscaledDeltaTime;
                    }
                    else
                    {
                        State = MineState.Idle;
                        _data.State = State;
                        _smokeParticle.SetActive(true);
                        List<int> goodsGots = new List<int>();
                        // With goods id 0 the method returns after switching to Idle, without
                        // touching _data.GoodsIds. Ids 112 and 113 roll 2 and 3 minerals; any
                        // other id yields an empty list, which replaces the saved goods.
                        if (_goodsId == 0) return;
                        if (_goodsId == 112)
                        {
                            goodsGots = MinerialsCreatorHelper.RandomGetMinerials(2);
                        }
                        else if (_goodsId == 113)
                        {
                            goodsGots = MinerialsCreatorHelper.RandomGetMinerials(3);

                        }
                        _data.GoodsIds = goodsGots;
                        CreateMinerials(goodsGots);

                    }
                    break;
                case MineState.UnderConstruction:
                    // Restarts the Mining animation from frame 0 every 4 seconds while
                    // construction lasts.
                    if (_animationInterval > 0)
                    {
                        _animationInterval -= Time.unscaledDeltaTime;
                    }
                    else
                    {
                        _animator.Play("Mining", -1, 0f);
                        _animationInterval = 4f;
                    }
                    //检查是否建造更新状态
                    if (_completeTime <= GameDataManager.LoginServerTime)
                    {
                        State = MineState.Idle;
                        _data.State = MineState.Idle;
                        GameDataManager.GameData.HasOpenMine = true;
                    }
                    break;
            }
        }
    }


}
