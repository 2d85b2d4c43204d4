/*
 * Places a map treasure chest, marks it as alive in the saved game data and rolls what it
 * contains. Collecting it plays the opening animation and particles. After one second it grants
 * the reward with a matching UI animation, and after another second it hides the chest. Initialize
 * needs Awake to have run first, because it uses the cached Animation. The content fields filled
 * by Initialize are read later by PlayUiAnimation, so Initialize has to run again before the chest
 * can be collected a second time.
 */
using System;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Manager;
using JallaRio.Manager;
using UnityEngine;
using UUNI.Utilities;

namespace Assets.Farm.Scripts.Controller
{
    /// <summary>
    /// 地图宝箱控制器
    /// </summary>
    public class MapTreasureChestController : MonoBehaviour
    {
        /// <summary>
        /// 粒子特效
        /// </summary>
        public ParticleSystem Paticles;

        /// <summary>
        /// Key into GameDataManager.GameData.MapChestActiveOrNot, and the chest number reported in
        /// analytics events.
        /// </summary>
        public int Index;

        /// <summary>
        /// 动画
        /// </summary>
        private Animation _animation;

        private TypeId _type;    // 宝箱内容类型
        private int _goodsId;   // 宝箱内容道具ID
        private int _amount;    // 宝箱内容数量

        [HideInInspector]
        public int PositionIndex;

        private void Awake()
        {
            _animation = GetComponent<Animation>();
        }

        public void Initialize(Vector3 worldPosition, int rotationY, int positionIndex = -1)
        {
            // UiDelay deactivates the chest after collection, so Initialize turns it back on
            // before reusing it.
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
            }

            // Vector3.zero, a rotation of 0 and a position index of -1 all mean "keep the current
            // value", so this call can never move a chest to the world origin or set rotation 0.
            if (worldPosition != Vector3.zero)
            {
                transform.position = worldPosition;
            }

            if (rotationY != 0)
            {
                transform.eulerAngles = new Vector3(0, rotationY, 0);
            }

            if (positionIndex != -1)
            {
                PositionIndex = positionIndex;
            }
            //添加存活标记
            GameDataManager.GameData.MapChestActiveOrNot[Index] = true;
            // Undoes what Collect left behind: it stops the opening animation and resets the
            // rotation of the child named baoxianggai.
            _animation.Stop();
            transform.FindChild("baoxianggai").localEulerAngles = Vector3.zero;
            // Puts back the "MapTreasureBox" tag that Collect changes to "Untagged".
            gameObject.tag = "MapTreasureBox";
            Paticles.gameObject.SetActive(false);
            // Rolls again while RandomChestContent reports a goods id of -2, so a -2 result is
            // never kept as content.
            do
            {
                _type = MapChestManager.RandomChestContent(out _goodsId, out _amount);
            } while (_goodsId == -2);
            Debugger.Debug("_goodsId" + _goodsId);
            Debugger.Debug("type" + _type);
        }


        public void Collect()
        {
            // The tag and the alive flag change at once, while the reward itself waits for
            // UiDelay.
            gameObject.tag = "Untagged";
            GameDataManager.GameData.MapChestActiveOrNot[Index] = false;
            GetComponent<Animation>().Play();
            var main = Paticles.main;
            // The particles run at double speed and start 4 seconds into their simulation.
            main.simulationSpeed = 2;
            Paticles.time = 4f;
            Paticles.gameObject.SetActive(true);
            StartCoroutine(UiDelay());
        }



        /// <summary>
        /// 播放宝箱UI动画
        /// </summary>
        private void PlayUiAnimation()
        {
            // Item types go into the inventory through ChangeInventory. Experience, coins and
            // diamonds start their animation first and pass the returned delay on, so the total
            // updates when the animation lands. Default does nothing, and any unlisted value
            // throws.
            switch (_type)
            {
                case TypeId.Default:
                    break;
                // Crops, fruit and berries are added without an analytics event, unlike the
                // product and tool group below.
                case TypeId.Crop:         // 农作物
                case TypeId.Fruit:        // 树果
                case TypeId.Barry:        // 浆果                        
                    GameDataManager.ChangeInventory(_goodsId, _amount, true, true);
                    CollectionUIAnimationController.PlayAddGoodsAnimation(transform.position, _goodsId, _amount);
                    break;
                case TypeId.Product:      // 加工品
                case TypeId.BarrierTool:  // 障碍物工具
                case TypeId.UpgradeTool:  // 升级动物工具
                case TypeId.ReclaimTool:  // 开垦工具
                    GameDataManager.ChangeInventory(_goodsId, _amount, true, true);
                    CollectionUIAnimationController.PlayAddGoodsAnimation(transform.position, _goodsId, _amount);
                    AnalyticsManager.MapChestEvent(Index, 0, 0, 0, _goodsId);
                    break;
                case TypeId.Exp:         // 经验
                    {
                        var delay = CollectionUIAnimationController.PlayAddExpAnimation(transform.position, _amount);
                        GameDataManager.AddExp(_amount, delay);
                        AnalyticsManager.MapChestEvent(Index, 0, _amount, 0, -1);
                        break;
                    }
                case TypeId.Coin:         // 游戏币
                    {
                        var delay = CollectionUIAnimationController.PlayAddCoinsAnimation(transform.position, _amount);
                        GameDataManager.Income(CurrencyType.Money, _amount, IncomeReason.TreasureBox, null, delay);
                        AnalyticsManager.MapChestEvent(Index, _amount, 0, 0, -1);
                        break;
                    }
                case TypeId.Diamond:      // 砖石
                    {
                        var delay = CollectionUIAnimationController.PlayAddDiamondAnimation(transform.position, _amount);
                        GameDataManager.Income(CurrencyType.Diamond, _amount, IncomeReason.TreasureBox, null, delay);
                        AnalyticsManager.MapChestEvent(Index, 0, 0, _amount, -1);
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Collect starts this coroutine. After 1 second the reward is granted, and 1 second later
        /// the chest is hidden. Deactivating the object stops the coroutine.
        /// </summary>
        private System.Collections.IEnumerator UiDelay()
        {
            yield return new WaitForSeconds(1);
            PlayUiAnimation();
            yield return new WaitForSeconds(1);
            gameObject.SetActive(false);

        }
    }
}
