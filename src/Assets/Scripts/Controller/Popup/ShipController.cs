/*
 * Drives one ship at a wharf: a bubble icon shows whether the ship's order can be filled, and
 * animator states are chosen by a suffix taken from WharfIndex. WharfIndex has to be set before
 * PlayIdle, SetSail or ComeBack, because only values above 200 give a suffix and select a state.
 * SetTimeData arms a countdown that Update runs down in unscaled time, and at zero it calls
 * SetSail once. Inventory events refresh the icon while the bubble is visible. Selected opens the
 * wharf order popup only while the idle state for this ship is playing.
 */
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Language;
using System.Linq;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Framework.Manager;
using UnityEngine;
using UUNI.Utilities;

namespace Assets.Farm.Scripts.Controller
{
    public class ShipController : MonoBehaviour
    {
        //船的位置控制
        private readonly Vector3 _originalPostion = new Vector3(991.1f, 2.03f, 327.4f);
        //泡泡
        public GameObject ShipBubble;
        //泡泡里面的图标
        public MeshRenderer IconMesh;
        private Animator _animator;
        /// <summary>
        /// Seconds left before the ship sails by itself; Update lowers it only while
        /// _isCountingDown is true.
        /// </summary>
        private float _countDown;
        private bool _isCountingDown;

        /// <summary>
        /// Suffix for animator state names such as "Idle_3"; it stays 0 until WharfIndex is set
        /// above 200.
        /// </summary>
        private int _animationIndex;
        private int _wharfIndex;
        public int WharfIndex
        {
            get
            {
                return _wharfIndex;
            }
            set
            {
                _wharfIndex = value;
                // Only values above 200 change the suffix: 203 gives 3 and the states "Idle_3",
                // "Leaving_3" and "Coming_3". A smaller value keeps whatever suffix was set
                // before.
                if (value > 200)
                {
                    _animationIndex = value - 200;
                }
            }
        }
        public Sprite TickTexture;
        private Transform _body,_huowu;

        /// <summary>
        /// Holds the last value passed to UpdateBubble; InventoryChanged checks the bubble's active
        /// state instead of this flag.
        /// </summary>
        public bool _showBubbleTag = false;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        // Use this for initialization
        void Start()
        {
            // These lookups run in Start, so LoadGoodsEffect or UnloadGoodsEffect called before
            // Start find null references and change nothing.
            _body = transform.FindChild("Body");
            _huowu = transform.FindChild("Body/huowu");
        }

        private void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable, so a disabled ship gets no inventory
            // events.
            GameDataManager.InventoryChanged += InventoryChanged;
        }
     
        private void OnDisable()
        {
            GameDataManager.InventoryChanged -= InventoryChanged;
        }

        /// <summary>
        /// The event arguments are ignored. Any inventory change re-checks the icon, but only while
        /// the bubble is showing, so a hidden bubble is never reopened here.
        /// </summary>
        private void InventoryChanged(int key, int value, bool barn, int used, int capacity)
        {
            if (ShipBubble != null && ShipBubble.activeSelf)
                _updateBubble(true);
        }

        public void UpdateBubble(bool show)
        {
            _showBubbleTag = show;
            _updateBubble(show);
        }
        private void _updateBubble(bool show)
        {
            ShipBubble.SetActive(show);
            if (show) 
            {
                // Picks the order whose WharfBuildingId equals WharfIndex; if there are
                // duplicates, the first one wins.
                ShipOrderData gameDataOrder = GameDataManager.GameData.ShipOrderDatas.FirstOrDefault(data => data.WharfBuildingId == WharfIndex);
                if (gameDataOrder == null) 
                {
                    // With no matching order, the bubble stays active and keeps its previous icon.
                    Debugger.Error("为什么没有数据");
                    return;
                }
                // The tick shows when stock covers the need or the reward is already being
                // collected. Needing 5 with 7 in stock shows the tick; with 3 in stock the goods
                // icon is loaded instead.
                if (GameDataManager.GameData.GoodsStock[gameDataOrder.NeededGoodsId] >= gameDataOrder.NeededGoodsAmount || gameDataOrder.GettingReward)
                {
                    IconMesh.material.mainTexture = TickTexture.SpriteToTexture();
                }
                else
                    IconMesh.material.mainTexture = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + gameDataOrder.NeededGoodsId, "Icons/GoodsIcon/goods_" + gameDataOrder.NeededGoodsId).texture;
            }
        }

        /// <summary>
        /// 重置船位置
        /// </summary>
        public void ResetPosition()
        {
            UpdateBubble(false);
            // Disabling the animator before moving the ship keeps it from driving the transform
            // that is set next.
            _animator.enabled = false;
            transform.position = _originalPostion;
        }

        /// <summary>
        /// Arms the automatic departure, or stops it when isCountingDown is false.
        /// </summary>
        public void SetTimeData(float remainingSecond, bool isCountingDown)
        {
            _countDown = remainingSecond;
            _isCountingDown = isCountingDown;
        }

        /// <summary>
        /// 被选中后执行此方法
        /// </summary>
        public void Selected()
        {
            // Only layer 0 is checked. A click during a leaving or coming state shows the
            // not-ready message.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Idle_" + _animationIndex))
            {
                // The static is set before the popup opens so the order scene can reach this ship.
                WharfOrderSceneController.CurrentShipController = this;
                PlaySceneController.PopupWharfOrderScene();
            }else{
                MessageBox.Show(LanguageService.GetFromFile("UI", "NoShip", "Your ship isn't ready!"));
            } 
        }

        public void PlayIdle()
        {
            UpdateBubble(true);
            if (!_animator.enabled)
            {
                _animator.enabled = true;
            }
            if (WharfIndex > 200)
            {
                _animator.Play("Idle_" + _animationIndex);
            }
        }
        public void SetSail()
        {
            // Cargo is hidden and the body put back before the leaving animation starts.
            UnloadGoodsEffect();
            UpdateBubble(false);
            if (!_animator.enabled)
            {
                _animator.enabled = true;
            }
            if (WharfIndex > 200)
            {
                _animator.Play("Leaving_" + _animationIndex);
            }
        }
        public void ComeBack()
        {
            UpdateBubble(false);
            if (!_animator.enabled)
            {
                _animator.enabled = true;
            }
            if (WharfIndex > 200)
            {
                _animator.Play("Coming_" + _animationIndex);
            }
        }
        public void LoadGoodsEffect()
        {
            if (_huowu != null)
            {
                _huowu.gameObject.SetActive(true);
            }
            if (_body != null)
            {
                // Lowers the body by 0.4 while loaded; UnloadGoodsEffect resets it to zero.
                _body.transform.localPosition = new Vector3(0, -0.4f, 0);
            }
        }
        public void UnloadGoodsEffect()
        {
            if (_huowu != null)
            {
                _huowu.gameObject.SetActive(false);
            }
            if (_body != null)
            {
                _body.transform.localPosition = Vector3.zero;
            }
        }

        private void Update()
        {
            if (_isCountingDown)
            {
                if (_countDown > 0f)
                {    
                    // Unscaled time keeps the countdown independent of Time.timeScale.
                    _countDown -= Time.unscaledDeltaTime;
                }
                else
                {
                    // The flag is cleared before SetSail so the departure fires only once, even if
                    // the countdown dipped below zero.
                    _isCountingDown = false;
                    SetSail();
                }
            }
        }
    }
}
