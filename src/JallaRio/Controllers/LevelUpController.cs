/*
 * Shows the level-up reward screen: OnActivated rebuilds a grid of icons for the buildings,
 * animals and goods that become available at the static NewLevel. Each icon gets press/release
 * handlers that open and hide a detail panel at the icon's screen position. The same activation
 * resizes the grid cells to fit the icon count and reports the player's level to the leaderboard.
 * While the screen is up, Update fires a limited series of randomly placed particle bursts through
 * the Play coroutine. OnCloseClick closes the screen and may queue a rating popup.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Controller;
using System.Collections.Generic;
using Assets.Farm.Scripts.Data;
using JallaRio;
using JallaRio.Framework.Controller;
using Assets.Farm.Scripts.LeaderBoards;

namespace JallaRio.Controllers {
    /// <summary>
    /// The required Canvas guarantees that Start's GetComponent finds one, so the cached world
    /// camera can be read.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class LevelUpController : BaseSceneController {
        /// <summary>
        /// Effect prefabs; Play picks one at random, so the array must hold at least one entry.
        /// </summary>
        public ParticleSystem[] BombPrefab;
        public float MaxIntervalTime = 0.7f;
        public float MinIntervalTime = 0.4f;
        /// <summary>
        /// Countdown to the next burst; it starts at zero, so the first burst fires on the first
        /// frame.
        /// </summary>
        private float _intervalTime;
        /// <summary>
        /// Number of bursts fired so far; Update stops after 12.
        /// </summary>
        private int _index;
        public Text Text_Level;
        public Transform ItemContent;
        public GoodsItem GoodsItemPrefab;
        /// <summary>
        /// Static, so whatever level is stored here is what every activation lists and displays.
        /// </summary>
        public static int NewLevel = 2;
        private Camera _worldCamera;

        protected override void Start() {
            // The press handlers need this camera to turn an icon's world position into the screen
            // point for the detail panel.
            _worldCamera = GetComponent<Canvas>().worldCamera;
            base.Start();
        }

        protected override void OnActivated() {
            SectorMenuController.Hide(false);
            // Unity's Destroy is deferred to the end of the frame, so childCount stays fixed while
            // this index loop walks every old icon.
            for(int i=0;i<ItemContent.childCount;i++) {
                Destroy(ItemContent.GetChild(i).gameObject);
            }

            Text_Level.text = NewLevel.ToString();

            int cnt = 0;
            // Each listed icon adds one to cnt, which later picks the grid cell size.
            foreach(var d in ConfigModel.BuildingConfigs) {
                int buildingId = d.Key;
                // Building 0 is listed by how much its build limit grows rather than by an unlock
                // level.
                if (buildingId == 0) {
                    int bsAddCount = 0, bsSubCount = 0, bsExAddCount = 0, bsExSubCount = 0;
                    ValuesManager.GetBuildingLimit(buildingId, LevelUpController.NewLevel, out bsAddCount, out bsExAddCount);
                    ValuesManager.GetBuildingLimit(buildingId, LevelUpController.NewLevel - 1, out bsSubCount, out bsExSubCount);
                    // Example: a limit of 3 at NewLevel and 2 at the level before gives itemCount
                    // 1, shown as "X1"; if the limit does not grow, no icon is added.
                    int itemCount = bsAddCount - bsSubCount;
                    if (bsAddCount > bsSubCount) {
                        GoodsItem goodsItem = Instantiate(GoodsItemPrefab);
                        goodsItem.SetIcon("BuildingIcon", "buildingIcon_" + buildingId, "Icons/BuildingIcon/buildingIcon_" + buildingId, "X" + itemCount);
                        goodsItem.transform.SetParent(ItemContent, false);
                        cnt++;
                        goodsItem.name = "building_" + buildingId;
                        goodsItem.transform.localScale = Vector3.one;
                        var exBtn = goodsItem.gameObject.AddComponent<ExtendButton>();
                        // A new event is created if none exists; otherwise old listeners are
                        // cleared so a press fires only one handler.
                        if (exBtn.Pressed == null) {
                            exBtn.Pressed = new UnityEngine.Events.UnityEvent();
                        } else {
                            exBtn.Pressed.RemoveAllListeners();
                        }
                        if (exBtn.Released == null) {
                            exBtn.Released = new UnityEngine.Events.UnityEvent();
                        } else {
                            exBtn.Released.RemoveAllListeners();
                        }
                        // buildingId is declared inside the loop, so each handler keeps its own id
                        // instead of the last one seen.
                        exBtn.Pressed.AddListener(() => {
                            Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(_worldCamera, exBtn.transform.position);
                            GoodsDetailPanel.Init.ShowDescription(buildingId, screenPos, Category.Building);
                        });
                        exBtn.Released.AddListener(() => {
                            GoodsDetailPanel.Init.Hide();
                        });
                        // Marks the config entry as new for other code that reads IsNew.
                        d.Value.IsNew = true;
                    }

                } else if (d.Value.Unlock.Contains(NewLevel)) {
                    GoodsItem goodsItem = Instantiate(GoodsItemPrefab);
                    goodsItem.SetIconOne("BuildingIcon", "buildingIcon_" + buildingId, "Icons/BuildingIcon/buildingIcon_" + buildingId);
                    goodsItem.transform.SetParent(ItemContent, false);
                    cnt++;
                    goodsItem.transform.localScale = Vector3.one;
                    goodsItem.name = "building_" + buildingId;
                    var exBtn = goodsItem.gameObject.AddComponent<ExtendButton>();
                    if (exBtn.Pressed == null) {
                        exBtn.Pressed = new UnityEngine.Events.UnityEvent();
                    } else {
                        exBtn.Pressed.RemoveAllListeners();
                    }
                    if (exBtn.Released == null) {
                        exBtn.Released = new UnityEngine.Events.UnityEvent();
                    } else {
                        exBtn.Released.RemoveAllListeners();
                    }
                    exBtn.Pressed.AddListener(() => {
                        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(_worldCamera, exBtn.transform.position);
                        GoodsDetailPanel.Init.ShowDescription(buildingId, screenPos, Category.Building);
                    });
                    exBtn.Released.AddListener(() => {
                        GoodsDetailPanel.Init.Hide();
                    });
                    d.Value.IsNew = true;
                    // Every livestock housed in the newly unlocked building is listed after it
                    // with its own icon and handlers.
                    foreach (var lv in ConfigModel.LivestockConfigs) {
                        int lvId = lv.Key;
                        if (lv.Value.Building == buildingId) {
                            GoodsItem goodsItemLv = Instantiate(GoodsItemPrefab);
                            goodsItemLv.SetIconOne("AnimalsIcon", "animals_" + lvId, "Icons/AnimalsIcon/animals_" + lvId);
                            goodsItemLv.transform.SetParent(ItemContent, false);
                            cnt++;
                            goodsItemLv.transform.localScale = Vector3.one;
                            goodsItemLv.name = "animals_" + lvId;
                            var exBtnLv = goodsItemLv.gameObject.AddComponent<ExtendButton>();
                            if (exBtnLv.Pressed == null) {
                                exBtnLv.Pressed = new UnityEngine.Events.UnityEvent();
                            } else {
                                exBtnLv.Pressed.RemoveAllListeners();
                            }
                            if (exBtnLv.Released == null) {
                                exBtnLv.Released = new UnityEngine.Events.UnityEvent();
                            } else {
                                exBtnLv.Released.RemoveAllListeners();
                            }
                            exBtnLv.Pressed.AddListener(() => {
                                Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(_worldCamera, exBtnLv.transform.position);
                                // The animal id is sent under the Animal category, so the panel
                                // looks it up among animals, not buildings.
                                GoodsDetailPanel.Init.ShowDescription(lvId, screenPos, Category.Animal);
                            });
                            exBtnLv.Released.AddListener(() => {
                                GoodsDetailPanel.Init.Hide();
                            });
                            lv.Value.IsNew = true;
                        }
                    }
                }
            }
           
            
            foreach (var g in ConfigModel.GoodsConfigs) {
                // Goods are listed only when their level equals NewLevel exactly.
                if (g.Value.Level == LevelUpController.NewLevel) {
                    int goodsId = g.Key;
                    GoodsItem goodsItem = Instantiate(GoodsItemPrefab);
                    // A positive Gift adds a count label, for example Gift 5 shows "X5"; otherwise
                    // the icon has no count.
                    if (g.Value.Gift > 0) {
                        goodsItem.SetIcon("GoodsIcon", "goods_" + goodsId, "Icons/GoodsIcon/goods_" + goodsId, "X" + g.Value.Gift);
                    } else {
                        goodsItem.SetIconOne("GoodsIcon", "goods_" + goodsId, "Icons/GoodsIcon/goods_" + goodsId);
                    }
                    goodsItem.transform.SetParent(ItemContent, false);
                    cnt++;
                    goodsItem.transform.localScale = Vector3.one;
                    goodsItem.name = "goods_" + goodsId;
                    var exBtn = goodsItem.gameObject.AddComponent<ExtendButton>();
                    if (exBtn.Pressed == null) {
                        exBtn.Pressed = new UnityEngine.Events.UnityEvent();
                    } else {
                        exBtn.Pressed.RemoveAllListeners();
                    }
                    if (exBtn.Released == null) {
                        exBtn.Released = new UnityEngine.Events.UnityEvent();
                    } else {
                        exBtn.Released.RemoveAllListeners();
                    }
                    exBtn.Pressed.AddListener(() => {
                        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(_worldCamera, exBtn.transform.position);
                        GoodsDetailPanel.Init.ShowDescription(goodsId, screenPos, Category.Goods);
                    });
                    exBtn.Released.AddListener(() => {
                        GoodsDetailPanel.Init.Hide();
                    });
                    g.Value.IsNew = true;
                }
            }
            // Run after all three loops so cnt covers buildings, animals and goods together.
            ElementCountSizeFit(cnt);		

            //Level
            NewLeaderBoardSceneController.LevelScoreChanged();
            // Sends the level stored in game data, not NewLevel, with the login server time as UTC
            // ticks.
            ServiceClient.Gateway.LeaderboardUpdate(ServiceClient.Models.LeaderboardCategory.Level, GameDataManager.MyGameData.Level, GameDataManager.LoginServerTime.ToUniversalTime().Ticks);

            // Called last, after the grid is filled and the leaderboard is updated.
            base.OnActivated();
        }
        /// <summary>
        /// Cells shrink as the count grows: up to 10 icons get 128, 11 or 12 get 100, and 13 or
        /// more get 80; for example, 12 icons get 100-pixel cells.
        /// </summary>
        private void ElementCountSizeFit(int itemCount) {
            GridLayoutGroup grid = ItemContent.GetComponent<GridLayoutGroup>();
            if (itemCount < 11) {
                grid.cellSize = new Vector2(128, 128);
            } else if (itemCount <= 12) {
                grid.cellSize = new Vector2(100, 100);
            } else {
                grid.cellSize = new Vector2(80, 80);
            }
        }

        private IEnumerator Play() {
            // Random.Range with int bounds excludes the maximum, so any index from 0 to Length-1
            // can be picked.
            ParticleSystem go = Instantiate(BombPrefab[Random.Range(0, BombPrefab.Length)]);
            go.transform.SetParent(transform, false);
            // The int ranges give x from -380 to 379 and y from -280 to 299; a z of -100 sets the
            // effect's depth on the canvas.
            go.transform.localPosition = new Vector3(Random.Range(-380, 380), Random.Range(-280, 300), -100);
            go.Play();
            // The effect is destroyed 3.4 seconds after it starts.
            yield return new WaitForSeconds(3.4f);
            Destroy(go.gameObject);
        }

        private void Update() {
            // Only this method changes _index here, and it only increases it, so at most 12 bursts
            // fire.
            if (_index < 12) {
                _intervalTime -= Time.deltaTime;
                if (_intervalTime <= 0) {
                    _index++;
                    // Adding rather than assigning keeps any overshoot from this frame, so the
                    // gaps average out to between MinIntervalTime and MaxIntervalTime.
                    _intervalTime += UnityEngine.Random.Range(MinIntervalTime, MaxIntervalTime);

                    StartCoroutine(Play());
                }
            }
        }

        public void OnCloseClick() {
            // Hides the detail panel in case an icon is still held down when the screen closes.
            GoodsDetailPanel.Init.Hide();
            Close(false);
            PlaySceneController.UiMoveBackEffect();

            // The rating popup is considered only at level 10 exactly, when the player has not
            // rated yet.
            if (GameDataManager.MyGameData.Level == 10)
            {
                    if (!GameDataManager.MyGameData.IsRateUs)
                    {
                        // Only the day of the year is compared, so a stored date with the same day
                        // number in another year also blocks the popup.
                        if (GameDataManager.LoginServerTime.DayOfYear != GameDataManager.MyGameData.PopupRateTime.DayOfYear)
                        {
                            Popup("RateUs", null);
                        }
                    }
            }

            //guide
            GuideController.IsCloseLevepUpUi = true;	
        }
    }
}
