/*
 * Spawns short-lived icon-and-number UI popups that fly from where something was gained or spent
 * to a fixed spot on the HUD, then destroy themselves. Each public static method goes through the
 * single live controller held in `_instance`. It clones `UIPrefab`, sets the icon and "+N"/"-N"
 * text, places the clone and builds DOTween moves, scales or fades. Goods gains also briefly pop
 * open a crop or other storage panel, whose "used/capacity" label counts up when each icon lands.
 * `Update` hides that panel again after five seconds with no new gains. Methods that return a
 * float return how long their animation takes, and return 0 when no controller exists.
 */
namespace Assets.Farm.Scripts.Controller
{
    using Assets.Farm.Scripts.Config;
    using Assets.Farm.Scripts.Data;
    using DG.Tweening;
    using JallaRio.Components;
    using JallaRio.Framework.Manager;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Scene component that serves as both the parent canvas object for most popups and the owner
    /// of the two storage panels. Callers never hold a reference; they use the static methods.
    /// </summary>
    public class CollectionUIAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Template for every popup. The code expects an `Image` on its root and a `Text` on its
        /// first child, and every Play method writes to both.
        /// </summary>
        public GameObject UIPrefab;
        /// <summary>
        /// Storage panel that is shrunk to 0.01 when hidden and scaled back to 1 when shown; its
        /// first child must carry the `Text` that shows "used/capacity".
        /// </summary>
        public Transform CropStorageTransform;
        public Transform OtherStorageTransform;
        public Text CropStorageAmountText;
        public Text OtherStorageAmountText;

        /// <summary>
        /// Set in both `Awake` and `Start`, so the most recently started controller wins. Unity's
        /// overloaded `==` makes a destroyed controller compare equal to null, so the static
        /// methods return early after it is gone.
        /// </summary>
        private static CollectionUIAnimationController _instance;

        /// <summary>
        /// Running value shown on the crop panel. It is seeded from saved data when the panel opens
        /// and then raised by each landing icon, so it can lag the saved total while icons are in
        /// flight.
        /// </summary>
        private int _currentCropStorage;
        private int _currentOtherStorage;
        /// <summary>
        /// Fixed targets in this object's local space, one per HUD destination. Flights end at
        /// these points regardless of screen size, so they only line up while the canvas layout
        /// keeps those widgets at the same local coordinates.
        /// </summary>
        private readonly Vector2 _cropStorageLocalPosition = new Vector2(-590, 232);
        private readonly Vector2 _otherStorageLocalPosition = new Vector2(-590, 132);
        private readonly Vector2 _expBarLocalPosition = new Vector2(-155, 310);
        private readonly Vector2 _coinLocalPosition = new Vector2(545, 325);
        private readonly Vector2 _diamondLocalPosition = new Vector2(545, 255);
        private readonly Vector2 _storeLocalPosition = new Vector2(-550, -300);
        private readonly Vector2 _editLocalPosition = new Vector2(550, -300);
        private readonly Vector2 _giftLocalPosition = new Vector2(565, 50);

        /// <summary>
        /// Seconds left before the panel hides; reset to 5 on every gain and counted down in
        /// `Update`.
        /// </summary>
        private float _showCropStorageTime;
        private float _showOtherStorageTime;
        /// <summary>
        /// True from the moment a panel starts opening until `Update` starts closing it. It keeps
        /// the counter from being reseeded while the panel is already visible.
        /// </summary>
        private bool _showCropStorage;
        private bool _showOtherStorage;

        /// <summary>
        /// Opens the crop panel, or keeps it open, for a gain of `cut` items whose icon is still
        /// flying. `cut` defaults to 0, which shows the saved total immediately.
        /// </summary>
        private static void ShowCropStorageUi(int cut = 0)
        {
            if (_instance == null)
            {
                return;
            }
            // Only a closed panel is reseeded. If it is already open, the running counter is kept,
            // so icons that are still flying add their counts on top of it rather than being lost.
            if (!_instance._showCropStorage)
            {
                _instance._showCropStorage = true;
                _instance.CropStorageTransform.DOScale(new Vector3(1, 1, 1), 0.4f);
                // `SiloUsed` already includes the new items, so the label starts without them and
                // the landing callback adds them back. For example, with `SiloUsed` 50 and `cut`
                // 5, the label shows 45 and then 50 when the icon arrives.
                _instance._currentCropStorage = GameDataManager.GameData.SiloUsed - cut;
                _instance.CropStorageTransform.GetChild(0).GetComponent<Text>().text = _instance._currentCropStorage + "/" + ValuesManager.GetCapacity(true);
            }
            // Every call restarts the five-second countdown, so a stream of gains keeps the panel
            // open.
            _instance._showCropStorageTime = 5;
        }

        /// <summary>
        /// Same as `ShowCropStorageUi` but for the other storage panel, seeded from `BarnUsed` and
        /// labelled with `GetCapacity(false)`.
        /// </summary>
        private static void ShowOtherStorageUi(int cut = 0)
        {
            if (_instance == null)
            {
                return;
            }
            if (!_instance._showOtherStorage)
            {
                _instance._showOtherStorage = true;
                _instance.OtherStorageTransform.DOScale(new Vector3(1, 1, 1), 0.4f);
                _instance._currentOtherStorage = GameDataManager.GameData.BarnUsed - cut;
                _instance.OtherStorageTransform.GetChild(0).GetComponent<Text>().text = _instance._currentOtherStorage + "/" + ValuesManager.GetCapacity(false);
            }
            _instance._showOtherStorageTime = 5;
        }

        private void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// Both panels start nearly invisible at 0.01 scale; `ShowCropStorageUi` and
        /// `ShowOtherStorageUi` grow them to full size over 0.4 s.
        /// </summary>
        private void Start()
        {
            _instance = this;
            CropStorageTransform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            OtherStorageTransform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            // The handler is attached to a static event, so it is removed in `OnDestroy` to stop
            // the event from calling into a destroyed component.
            AchievementManager.Achieve += Achieve;
        }

        private void OnDestroy()
        {
            AchievementManager.Achieve -= Achieve;
        }

        /// <summary>
        /// Forwards each achievement event to the achievement message box. The type argument is not
        /// used.
        /// </summary>
        private void Achieve(AchievementManager.AchievementType type, int id, int level)
        {
            MessageBox.ShowAchieve(id, level);
        }

        /// <summary>
        /// Counts down each open panel's timer and starts its 0.4 s shrink once the timer reaches
        /// zero. A later gain can reopen the panel, because the flag is cleared here.
        /// </summary>
        private void Update()
        {
            if (_showCropStorage)
            {
                if (_showCropStorageTime > 0)
                {
                    // Unscaled time keeps the countdown running even if `Time.timeScale` is 0 or
                    // changed.
                    _showCropStorageTime -= Time.unscaledDeltaTime;
                }
                else
                {
                    _showCropStorage = false;
                    CropStorageTransform.DOScale(new Vector3(0.01f, 0.01f, 0.01f), 0.4f);
                }
            }
            if (_showOtherStorage)
            {
                if (_showOtherStorageTime > 0)
                {
                    _showOtherStorageTime -= Time.unscaledDeltaTime;
                }
                else
                {
                    _showOtherStorage = false;
                    OtherStorageTransform.DOScale(new Vector3(0.01f, 0.01f, 0.01f), 0.4f);
                }
            }
        }

        /// <summary>
        /// Gain popup for goods picked up at a 3D world point. It chooses which storage panel to
        /// open and update from the goods config. The icon rises, dips and then flies to a storage
        /// panel over 1.8 s, shrinking to 0.6 during the final 1 s. When it lands, the panel
        /// counter is increased by `count`.
        /// </summary>
        public static void PlayAddGoodsAnimation(Vector3 pos, int id, int count)
        {
            if (_instance == null)
            {
                return;
            }
            var UI = Instantiate(_instance.UIPrefab);
            UI.transform.SetParent(_instance.transform, false);
            UI.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + id, "Icons/GoodsIcon/goods_" + id);
            UI.transform.GetChild(0).GetComponent<Text>().text = "+" + count;
            // Converts the world point to this canvas's centred local units. `WorldToScreenPoint`
            // gives pixels from the bottom-left corner, subtracting half the screen moves the
            // origin to the centre, and dividing by `MainCanvas.Scale` gives canvas units. For
            // example, on a 1920x1080 screen with scale 2, a point at (1460, 540) becomes (250,
            // 0).
            var localPosition = (RectTransformUtility.WorldToScreenPoint(Camera.main, pos) + new Vector2(Screen.width, Screen.height) * -0.5f) / MainCanvas.Scale;
            UI.transform.rectTransform().anchoredPosition = localPosition;
            // The `Stock` value compared with 31 picks which storage panel and counter this gain
            // affects; the flight target below is chosen separately.
            var isSilo = ConfigModel.GoodsConfigs[id].Stock == 31;
            if (isSilo)
            {
                ShowCropStorageUi(count);
            }
            else
            {
                ShowOtherStorageUi(count);
            }
            var seq = DOTween.Sequence();
            // Both bounce targets are computed now from the starting position, not chained.
            // Starting at y 100, the icon moves to 140 and then to 60, so it ends 40 below where
            // it began.
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y + 40), 0.4f));
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y - 40), 0.4f));
            // Goods with no production building, or with more than one harvest amount entry, fly
            // to the crop panel; all others fly to the other panel.
            if (ConfigModel.GoodsConfigs[id].ProductionBuilding == 0 || ConfigModel.GoodsConfigs[id].HarvestAmount.Count > 1)
            {
                seq.Append(UI.transform.DOLocalMove(_instance._cropStorageLocalPosition, 1));
            }
            else
            {
                seq.Append(UI.transform.DOLocalMove(_instance._otherStorageLocalPosition, 1));
            }
            // Inserted at 0.8 s, which is when the two 0.4 s bounce steps end, so the shrink runs
            // alongside the 1 s flight.
            seq.Insert(0.8f, UI.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1f));
            // Runs only after every appended step has finished. It raises the label by the amount
            // that was subtracted when the panel opened, then destroys the popup.
            seq.AppendCallback(() =>
            {
                if (isSilo)
                {
                    _instance._currentCropStorage += count;
                    _instance.CropStorageTransform.GetChild(0).GetComponent<Text>().text = _instance._currentCropStorage + "/" + ValuesManager.GetCapacity(true);
                }
                else
                {
                    _instance._currentOtherStorage += count;
                    _instance.OtherStorageTransform.GetChild(0).GetComponent<Text>().text = _instance._currentOtherStorage + "/" + ValuesManager.GetCapacity(false);
                }
                Destroy(UI);
            });
        }

        /// <summary>
        /// Variant of `PlayAddGoodsAnimation` whose `pos` is already a world position in UI space,
        /// so there is no camera conversion. `offset` shifts the start sideways in local units.
        /// </summary>
        public static void PlayAddGoodsAnimation2D(Vector3 pos, int id, int count, int offset = 0)
        {
            if (_instance == null)
            {
                return;
            }
            var UI = Instantiate(_instance.UIPrefab);
            UI.transform.SetParent(_instance.transform, false);
            UI.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + id, "Icons/GoodsIcon/goods_" + id);
            UI.transform.GetChild(0).GetComponent<Text>().text = "+" + count;
            UI.transform.position = pos;
            // The offset is applied after the world position is set, so it is measured in this
            // canvas's local units, not in world units.
            UI.transform.localPosition = UI.transform.localPosition + new Vector3(offset, 0, 0);
            var isSilo = ConfigModel.GoodsConfigs[id].Stock == 31;
            if (isSilo)
            {
                ShowCropStorageUi(count);
            }
            else
            {
                ShowOtherStorageUi(count);
            }
            var seq = DOTween.Sequence();
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y + 40), 0.4f));
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y - 40), 0.4f));
            // Here the flight target depends only on the id, with ids below 21 going to the crop
            // panel. The counter still follows the `Stock` check above.
            if (id < 21)
            {
                seq.Append(UI.transform.DOLocalMove(_instance._cropStorageLocalPosition, 1));
            }
            else
            {
                seq.Append(UI.transform.DOLocalMove(_instance._otherStorageLocalPosition, 1));
            }
            seq.Insert(0.8f, UI.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1f));
            seq.AppendCallback(() =>
            {
                if (isSilo)
                {
                    _instance._currentCropStorage += count;
                    _instance.CropStorageTransform.GetChild(0).GetComponent<Text>().text = _instance._currentCropStorage + "/" + ValuesManager.GetCapacity(true);
                }
                else
                {
                    _instance._currentOtherStorage += count;
                    _instance.OtherStorageTransform.GetChild(0).GetComponent<Text>().text = _instance._currentOtherStorage + "/" + ValuesManager.GetCapacity(false);
                }
                Destroy(UI);
            });
        }

        /// <summary>
        /// Gain popup positioned by anchored canvas coordinates. It always opens and increases the
        /// other storage panel, whatever the id, while the flight target still depends on the id.
        /// </summary>
        public static void PlayAddTreasureAnimation2D(Vector2 pos, int id, int count, int offset = 0)
        {
            if (_instance == null)
            {
                return;
            }
            var UI = Instantiate(_instance.UIPrefab);
            UI.transform.SetParent(_instance.transform, false);
            UI.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + id, "Icons/GoodsIcon/goods_" + id);
            UI.transform.GetChild(0).GetComponent<Text>().text = "+" + count;
            UI.transform.rectTransform().anchoredPosition = pos;
            UI.transform.localPosition = UI.transform.localPosition + new Vector3(offset, 0, 0);
            ShowOtherStorageUi(count);
            var seq = DOTween.Sequence();
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y + 40), 0.4f));
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y - 40), 0.4f));
            if (id < 21)
            {
                seq.Append(UI.transform.DOLocalMove(_instance._cropStorageLocalPosition, 1));
            }
            else
            {
                seq.Append(UI.transform.DOLocalMove(_instance._otherStorageLocalPosition, 1));
            }
            seq.Insert(0.8f, UI.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1f));
            seq.AppendCallback(() =>
            {
                _instance._currentOtherStorage += count;
                _instance.OtherStorageTransform.GetChild(0).GetComponent<Text>().text = _instance._currentOtherStorage + "/" + ValuesManager.GetCapacity(false);
                Destroy(UI);
            });
        }

        /// <summary>
        /// Gain popup inside a caller-supplied `root`, such as a popup page. It uses `root`'s local
        /// coordinates, so no world conversion happens. It needs no storage panel and returns the
        /// 1.2 s duration so callers can wait for it.
        /// </summary>
        public static float PlayAddGoodsAnimationOnPopPage(Transform root, Vector3 startPosition, Vector3 endPosition, int goodsId, int goodsAmount)
        {
            if (_instance == null)
            {
                return 0f;
            }
            var addTarget = Instantiate(_instance.UIPrefab);
            addTarget.transform.SetParent(root, false);
            Sprite icon;
            // Negative ids are reserved here, with -1 for coins and -2 for diamonds; any other id
            // loads a goods icon.
            switch (goodsId)
            {
                case -1:
                    icon = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
                    break;
                case -2:
                    icon = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
                    break;
                default:
                    icon = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + goodsId, "Icons/GoodsIcon/goods_" + goodsId);
                    break;
            }
            addTarget.GetComponent<Image>().sprite = icon;
            addTarget.transform.GetChild(0).GetComponent<Text>().text = "+" + goodsAmount;
            addTarget.transform.rectTransform().localPosition = startPosition;
            // Move and grow run together for 1.2 s. The fade is delayed 0.6 s and lasts 0.6 s, so
            // it also ends at 1.2 s, and its completion destroys the popup.
            addTarget.transform.DOLocalMove(endPosition, 1.2f);
            addTarget.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 1.2f);
            addTarget.GetComponent<Image>().DOFade(0.2f, 0.6f).SetDelay(0.6f).OnComplete(() => Destroy(addTarget));
            return 1.2f;
        }

        /// <summary>
        /// Coin and diamond shortcuts that pass the reserved ids -1 and -2.
        /// </summary>
        public static float PlayAddCoinsAnimationOnPopPage(Transform root, Vector3 startPosition, Vector3 endPosition, int amount)
        {
            return PlayAddGoodsAnimationOnPopPage(root, startPosition, endPosition, -1, amount);
        }

        public static float PlayAddDiamondAnimationOnPopPage(Transform root, Vector3 startPosition, Vector3 endPosition, int amount)
        {
            return PlayAddGoodsAnimationOnPopPage(root, startPosition, endPosition, -2, amount);
        }

        /// <summary>
        /// Exp gain popup from a 3D world point that flies to the experience bar. `offset` true
        /// starts it 20 units to the right. The returned 1.8 s is the sequence length: 0.4 s up,
        /// 0.4 s down and 1 s flight.
        /// </summary>
        public static float PlayAddExpAnimation(Vector3 pos, int amount, bool offset = false)
        {
            if (_instance == null)
            {
                return 0f;
            }
            var ui = Instantiate(_instance.UIPrefab);
            ui.transform.SetParent(_instance.transform, false);
            ui.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Exp", "Icons/GeneralIcon/Exp");
            ui.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            var localPosition = (RectTransformUtility.WorldToScreenPoint(Camera.main, pos) + new Vector2(Screen.width, Screen.height) * -0.5f) / MainCanvas.Scale;
            if (offset)
            {
                ui.transform.rectTransform().anchoredPosition = localPosition + new Vector2(20, 0);
            }
            else
            {
                ui.transform.rectTransform().anchoredPosition = localPosition;
            }


            var seq = DOTween.Sequence();
            // The rise also drifts 20 units right, but the dip targets the original x, so the icon
            // swings back before flying to the bar.
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x + 20, ui.transform.localPosition.y + 40), 0.4f));
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x, ui.transform.localPosition.y - 40), 0.4f));
            seq.Append(ui.transform.DOLocalMove(_instance._expBarLocalPosition, 1));
            seq.Insert(0.8f, ui.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1f));
            seq.AppendCallback(() =>
            {
                Destroy(ui);
            });
            return 1.8f;
        }

        /// <summary>
        /// Exp popup placed by world position, for callers that already have a UI-space world
        /// point. The `offset` flag is not read here.
        /// </summary>
        public static float PlayAddExpAnimation2D(Vector2 pos, int amount, bool offset = false)
        {
            if (_instance == null)
            {
                return 0f;
            }
            var UI = Instantiate(_instance.UIPrefab);
            UI.transform.SetParent(_instance.transform, false);
            UI.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Exp", "Icons/GeneralIcon/Exp");
            UI.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            UI.transform.position = pos;

            var seq = DOTween.Sequence();
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x + 20, UI.transform.localPosition.y + 40), 0.4f));
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y - 40), 0.4f));
            seq.Append(UI.transform.DOLocalMove(_instance._expBarLocalPosition, 1));
            seq.Insert(0.8f, UI.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1f));
            seq.AppendCallback(() =>
            {
                Destroy(UI);
            });
            return 1.8f;
        }

        /// <summary>
        /// Exp popup placed by anchored canvas coordinates instead of a world position; otherwise
        /// it animates like the other exp popups.
        /// </summary>
        public static float PlayAddExpAnimationMiddle(Vector2 pos, int amount, bool offset = false)
        {
            if (_instance == null)
            {
                return 0f;
            }
            var UI = Instantiate(_instance.UIPrefab);
            UI.transform.SetParent(_instance.transform, false);
            UI.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Exp", "Icons/GeneralIcon/Exp");
            UI.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            UI.transform.rectTransform().anchoredPosition = pos;

            var seq = DOTween.Sequence();
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x + 20, UI.transform.localPosition.y + 40), 0.4f));
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y - 40), 0.4f));
            seq.Append(UI.transform.DOLocalMove(_instance._expBarLocalPosition, 1));
            seq.Insert(0.8f, UI.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1f));
            seq.AppendCallback(() =>
            {
                Destroy(UI);
            });
            return 1.8f;
        }

        /// <summary>
        /// Coin gain popup built from separate delayed tweens instead of a sequence. It rises for
        /// 0.6 s, dips from 0.6 to 1.2 s, then shrinks and flies to the coin counter from 1.2 to
        /// 2.7 s, which matches the returned 2.7.
        /// </summary>
        public static float PlayAddCoinsAnimation(Vector3 pos, int amount, bool offset)
        {
            if (_instance == null)
            {
                return 0f;
            }
            var UI = Instantiate(_instance.UIPrefab);
            UI.transform.SetParent(_instance.transform, false);
            UI.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
            UI.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            var localPosition = (RectTransformUtility.WorldToScreenPoint(Camera.main, pos) + new Vector2(Screen.width, Screen.height) * -0.5f) / MainCanvas.Scale;
            if (offset)
            {
                UI.transform.rectTransform().anchoredPosition = localPosition + new Vector2(20, 0);
            }
            else
            {
                UI.transform.rectTransform().anchoredPosition = localPosition;
            }

            UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x + 20, UI.transform.localPosition.y + 40), 0.6f);
            // The dip target is taken from the start position when this runs, not from where the
            // rise ends, so the icon finishes the dip 40 units below its start.
            UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y - 40), 0.6f).SetDelay(0.6f);
            UI.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1.5f).SetDelay(1.2f);
            // Only the last tween's completion destroys the popup; it is the one that ends last,
            // at 2.7 s.
            UI.transform.DOLocalMove(_instance._coinLocalPosition, 1.5f).SetDelay(1.2f).OnComplete(() =>
            {
                Destroy(UI);
            });
            return 2.7f;
        }

        /// <summary>
        /// Coin popup placed by anchored canvas coordinates. Only a positive `offset` shifts it
        /// right; zero or negative values leave it at `pos`.
        /// </summary>
        public static float PlayAddCoinsAnimation(Vector2 pos, int amount, int offset = 0)
        {
            if (_instance == null)
            {
                return 0f;
            }
            var UI = Instantiate(_instance.UIPrefab);
            UI.transform.SetParent(_instance.transform, false);
            UI.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
            UI.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            if (offset > 0)
            {
                UI.transform.rectTransform().anchoredPosition = pos + new Vector2(offset, 0);
            }
            else
            {
                UI.transform.rectTransform().anchoredPosition = pos;
            }

            UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x + 20, UI.transform.localPosition.y + 40), 0.6f);
            UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y - 40), 0.6f).SetDelay(0.6f);
            UI.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1.5f).SetDelay(1.2f);
            UI.transform.DOLocalMove(_instance._coinLocalPosition, 1.5f).SetDelay(1.2f).OnComplete(() =>
            {
                Destroy(UI);
            });
            return 2.7f;
        }

        /// <summary>
        /// Diamond gain popup from a 3D world point, using the same 1.8 s rise, dip, shrink and
        /// flight sequence as the exp popup, but ending at the diamond counter.
        /// </summary>
        public static float PlayAddDiamondAnimation(Vector3 pos, int amount, bool offset = false)
        {
            if (_instance == null)
            {
                return 0f;
            }
            var ui = Instantiate(_instance.UIPrefab);
            ui.transform.SetParent(_instance.transform, false);
            ui.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
            ui.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            var localPosition = (RectTransformUtility.WorldToScreenPoint(Camera.main, pos) + new Vector2(Screen.width, Screen.height) * -0.5f) / MainCanvas.Scale;
            if (offset)
            {
                ui.transform.rectTransform().anchoredPosition = localPosition + new Vector2(20, 0);
            }
            else
            {
                ui.transform.rectTransform().anchoredPosition = localPosition;
            }

            var seq = DOTween.Sequence();
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x + 20, ui.transform.localPosition.y + 40), 0.4f));
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x, ui.transform.localPosition.y - 40), 0.4f));
            seq.Append(ui.transform.DOLocalMove(_instance._diamondLocalPosition, 1));
            seq.Insert(0.8f, ui.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1f));
            seq.AppendCallback(() =>
            {
                Destroy(ui);
            });
            return 1.8f;
        }

        /// <summary>
        /// Diamond popup placed by world position. A positive `offset` is added to the world x, so
        /// its size depends on world units rather than canvas units.
        /// </summary>
        public static float PlayAddDiamondAnimation2D(Vector2 pos, int amount, int offset = 0)
        {
            if (_instance == null)
            {
                return 0f;
            }
            var UI = Instantiate(_instance.UIPrefab);
            UI.transform.SetParent(_instance.transform, false);
            UI.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
            UI.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            if (offset > 0)
            {
                UI.transform.position = pos + new Vector2(offset, 0);
            }
            else
            {
                UI.transform.position = pos;
            }
            var seq = DOTween.Sequence();
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x + 20, UI.transform.localPosition.y + 40), 0.4f));
            seq.Append(UI.transform.DOLocalMove(new Vector3(UI.transform.localPosition.x, UI.transform.localPosition.y - 40), 0.4f));
            seq.Append(UI.transform.DOLocalMove(_instance._diamondLocalPosition, 1));
            seq.Insert(0.8f, UI.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1f));
            seq.AppendCallback(() =>
            {
                Destroy(UI);
            });
            return 1.8f;
        }

        /// <summary>
        /// Each consume overload ends up in the six-argument version. Omitted offsets become zero,
        /// and omitted roots become null, which selects the world-point path.
        /// </summary>
        public static void PlayConsumeGoodsAnimation(Vector3 endPosition, int goodsId, int goodsAmount)
        {
            PlayConsumeGoodsAnimation(endPosition, goodsId, goodsAmount, Vector2.zero);
        }

        public static void PlayConsumeGoodsAnimation(Vector3 endPosition, int goodsId, int goodsAmount, Vector2 offset)
        {
            PlayConsumeGoodsAnimation(null, Vector3.zero, endPosition, goodsId, goodsAmount, offset);
        }

        public static void PlayConsumeGoodsAnimation(Transform root, Vector3 startPosition, Vector3 endPosition, int goodsId, int goodsAmount)
        {
            PlayConsumeGoodsAnimation(root, startPosition, endPosition, goodsId, goodsAmount, Vector2.zero);
        }

        /// <summary>
        /// Spending popup that shows "-N" and shrinks from 1 to 0.5 while fading to 0.2 over 1.2 s.
        /// The popup is destroyed when the fade completes.
        /// </summary>
        public static void PlayConsumeGoodsAnimation(Transform root, Vector3 startPosition, Vector3 endPosition, int goodsId, int goodsAmount, Vector2 offset)
        {
            if (_instance == null)
            {
                return;
            }
            var reduceTarget = Instantiate(_instance.UIPrefab);
            // With no root, the popup goes under this controller. `endPosition` is treated as a 3D
            // world point, and the caller's `startPosition` is replaced.
            if (root == null)
            {
                reduceTarget.transform.SetParent(_instance.transform, false);
                // `offset` is added in screen pixels before dividing by the canvas scale. For
                // example, on a 1920x1080 screen at scale 1, a world point mapping to (960, 540)
                // with offset (0, 50) gives an end of (0, 50).
                endPosition = (RectTransformUtility.WorldToScreenPoint(Camera.main, endPosition) + new Vector2(Screen.width, Screen.height) * -0.5f + offset) / MainCanvas.Scale;
                // The icon starts 150 canvas units above the target and drops onto it, suggesting
                // the item leaves toward that spot. With a root, the caller's positions are used
                // as given and `offset` is not applied.
                startPosition = endPosition + new Vector3(0, 150, 0);
            }
            else
            {
                reduceTarget.transform.SetParent(root, false);
            }
            Sprite icon;
            // Uses the same reserved ids as the gain popup: -1 for coins, -2 for diamonds,
            // otherwise goods.
            switch (goodsId)
            {
                case -1:
                    icon = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
                    break;
                case -2:
                    icon = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
                    break;
                default:
                    icon = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + goodsId, "Icons/GoodsIcon/goods_" + goodsId);
                    break;
            }
            reduceTarget.GetComponent<Image>().sprite = icon;
            reduceTarget.transform.GetChild(0).GetComponent<Text>().text = "-" + goodsAmount;
            reduceTarget.transform.rectTransform().localPosition = startPosition;
            reduceTarget.transform.DOLocalMove(endPosition, 1.2f);
            reduceTarget.transform.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 1.2f);
            reduceTarget.GetComponent<Image>().DOFade(0.2f, 1.2f).OnComplete(() => Destroy(reduceTarget));
        }

        /// <summary>
        /// Coin spending shortcuts that pass -1 as the goods id.
        /// </summary>
        public static void PlayConsumeCoinsAnimation(Vector3 endPosition, int coinsAmount)
        {
            PlayConsumeGoodsAnimation(null, Vector3.zero, endPosition, -1, coinsAmount);
        }

        public static void PlayConsumeCoinsAnimation(Vector3 endPosition, int coinsAmount, Vector2 offset)
        {
            PlayConsumeGoodsAnimation(null, Vector3.zero, endPosition, -1, coinsAmount, offset);
        }

        public static void PlayConsumeCoinsAnimation(Transform root, Vector3 startPosition, Vector3 endPosition, int coinsAmount)
        {
            PlayConsumeGoodsAnimation(root, startPosition, endPosition, -1, coinsAmount);
        }

        public static void PlayConsumeCoinsAnimation(Transform root, Vector3 startPosition, Vector3 endPosition, int coinsAmount, Vector2 offset)
        {
            PlayConsumeGoodsAnimation(root, startPosition, endPosition, -1, coinsAmount, offset);
        }

        /// <summary>
        /// Diamond spending shortcuts that pass -2 as the goods id.
        /// </summary>
        public static void PlayConsumeDiamondsAnimation(Vector3 endPosition, int diamondsAmount)
        {
            PlayConsumeGoodsAnimation(null, Vector3.zero, endPosition, -2, diamondsAmount);
        }

        public static void PlayConsumeDiamondsAnimation(Vector3 endPosition, int diamondsAmount, Vector2 offset)
        {
            PlayConsumeGoodsAnimation(null, Vector3.zero, endPosition, -2, diamondsAmount, offset);
        }

        public static void PlayConsumeDiamondsAnimation(Transform root, Vector3 startPosition, Vector3 endPosition, int diamondsAmount)
        {
            PlayConsumeGoodsAnimation(root, startPosition, endPosition, -2, diamondsAmount);
        }

        public static void PlayConsumeDiamondsAnimation(Transform root, Vector3 startPosition, Vector3 endPosition, int diamondsAmount, Vector2 offset)
        {
            PlayConsumeGoodsAnimation(root, startPosition, endPosition, -2, diamondsAmount, offset);
        }

        /// <summary>
        /// Popup shown when a decoration is put back into inventory. It shows the building icon
        /// with "+1" and flies to the edit button while in edit mode, otherwise to the store
        /// button. It does not shrink, and the sequence lasts 1.8 s.
        /// </summary>
        public static void PlayDecorationRecoverAnimation(Vector3 pos, int id)
        {
            if (_instance == null)
            {
                return;
            }
            var ui = Instantiate(_instance.UIPrefab);
            ui.transform.SetParent(_instance.transform, false);
            ui.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("BuildingIcon", "buildingIcon_" + id, "Icons/BuildingIcon/buildingIcon_" + id);
            ui.transform.GetChild(0).GetComponent<Text>().text = "+" + 1;
            var localPosition = (RectTransformUtility.WorldToScreenPoint(Camera.main, pos) + new Vector2(Screen.width, Screen.height) * -0.5f) / MainCanvas.Scale;
            ui.transform.rectTransform().anchoredPosition = localPosition;
            var seq = DOTween.Sequence();
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x, ui.transform.localPosition.y + 40), 0.4f));
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x, ui.transform.localPosition.y - 40), 0.4f));
            if (GameDataManager.GameMode == GameMode.Edit)
            {
                seq.Append(ui.transform.DOLocalMove(_instance._editLocalPosition, 1));
            }
            else
            {
                seq.Append(ui.transform.DOLocalMove(_instance._storeLocalPosition, 1));
            }
            seq.AppendCallback(() =>
            {
                Destroy(ui);
            });
        }

        /// <summary>
        /// Gift pickup popup used while visiting. It raises the "SignPoints" data change only when
        /// the icon reaches the gift target, so listeners update as it lands.
        /// </summary>
        public static void PlayGiftCollectionAnimation(Vector3 pos, int amount)
        {
            if (_instance == null)
            {
                return;
            }
            var ui = Instantiate(_instance.UIPrefab);
            // The parent is found by path from this object's grandparent, so the popup depends on
            // that hierarchy layout and not on this controller's own transform.
            ui.transform.SetParent(_instance.transform.parent.parent.FindChild("VisitUi/CollectionUIAnimationParent"), false);
            ui.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Gift", "Icons/GeneralIcon/Gift");
            ui.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            var localPosition = (RectTransformUtility.WorldToScreenPoint(Camera.main, pos) + new Vector2(Screen.width, Screen.height) * -0.5f) / MainCanvas.Scale;
            ui.transform.rectTransform().anchoredPosition = localPosition;

            var seq = DOTween.Sequence();
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x + 20, ui.transform.localPosition.y + 40), 0.4f));
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x, ui.transform.localPosition.y - 40), 0.4f));
            seq.Append(ui.transform.DOLocalMove(_instance._giftLocalPosition, 1));
            seq.Insert(0.8f, ui.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1f));
            seq.AppendCallback(() =>
            {
                GameDataManager.DataChanged("SignPoints");
                Destroy(ui);
            });
        }

        /// <summary>
        /// Exp popup shown next to a gift pickup. It starts 30 units left of the point so it does
        /// not cover the gift icon, and it does not fly to the exp bar. Instead it rises, dips and
        /// then jumps up to end 100 above its start.
        /// </summary>
        public static void PlayGiftCollectionExpAnimation(Vector3 pos, int amount)
        {
            if (_instance == null)
            {
                return;
            }
            var ui = Instantiate(_instance.UIPrefab);
            ui.transform.SetParent(_instance.transform.parent.parent.FindChild("VisitUi/CollectionUIAnimationParent"), false);
            ui.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Exp", "Icons/GeneralIcon/Exp");
            ui.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            var localPosition = (RectTransformUtility.WorldToScreenPoint(Camera.main, pos) + new Vector2(Screen.width, Screen.height) * -0.5f) / MainCanvas.Scale;
            ui.transform.rectTransform().anchoredPosition = localPosition + new Vector2(-30, 0);

            var seq = DOTween.Sequence();
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x + 20, ui.transform.localPosition.y + 40), 0.4f));
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x, ui.transform.localPosition.y - 40), 0.4f));
            // Like the earlier steps, this target is taken from the starting position. The 1.5
            // scale inserted at 0.8 s lasts 0.3 s, so the growth matches this final 0.3 s jump,
            // and the sequence ends at 1.1 s.
            seq.Append(ui.transform.DOLocalMove(new Vector3(ui.transform.localPosition.x, ui.transform.localPosition.y + 100), 0.3f));
            seq.Insert(0.8f, ui.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.3f));
            seq.AppendCallback(() =>
            {
                Destroy(ui);
            });
        }

        /// <summary>
        /// Bonus popup showing an up arrow and "+N%". Over 1.8 s it floats 100 units up, grows to
        /// 1.5 and fades to half opacity, and finishing the fade destroys it. Only a positive
        /// `offset` shifts it right.
        /// </summary>
        public static void PlayExtraRewardAnimation(Vector2 pos, int amount, int offset = 0)
        {
            if (_instance == null)
            {
                return;
            }
            var ui = Instantiate(_instance.UIPrefab);
            ui.transform.SetParent(_instance.transform, false);
            ui.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "UpArrow", "Icons/GeneralIcon/UpArrow");
            ui.transform.GetChild(0).GetComponent<Text>().text = "+" + amount + "%";
            if (offset > 0)
            {
                ui.transform.rectTransform().anchoredPosition = pos + new Vector2(offset, 0);
            }
            else
            {
                ui.transform.rectTransform().anchoredPosition = pos;
            }
            ui.transform.DOLocalMoveY(ui.transform.localPosition.y + 100, 1.8f);
            ui.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 1.8f);
            ui.GetComponent<Image>().DOFade(0.5f, 1.8f).OnComplete(() => Destroy(ui));
        }

        /// <summary>
        /// Shipping score popup that animates the same way as the bonus popup, but with the
        /// shipping icon and a plain "+N" label.
        /// </summary>
        public static void PlayAddShippingScoreAnimation(Vector2 pos, int amount, int offset = 0)
        {
            if (_instance == null)
            {
                return;
            }
            var ui = Instantiate(_instance.UIPrefab);
            ui.transform.SetParent(_instance.transform, false);
            ui.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Shipping", "Icons/GeneralIcon/Shipping");
            ui.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            if (offset > 0)
            {
                ui.transform.rectTransform().anchoredPosition = pos + new Vector2(offset, 0);
            }
            else
            {
                ui.transform.rectTransform().anchoredPosition = pos;
            }
            ui.transform.DOLocalMoveY(ui.transform.localPosition.y + 100, 1.8f);
            ui.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 1.8f);
            ui.GetComponent<Image>().DOFade(0.5f, 1.8f).OnComplete(() => Destroy(ui));
        }

    }
}
