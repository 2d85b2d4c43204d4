/*
 * Drives one draggable building icon in the store list. Pressing it marks it selected and hides
 * its parent button's new-item tag. Dragging slides the icon sideways along its row until a
 * threshold is passed. At that point a building is created at the pointer, and the icon is hidden
 * and moved under the root transform. After that, further drags move the placed building through
 * TouchController instead of the icon. Releasing snaps the icon back to OPosi and, if a building
 * was spawned, puts the icon back under its saved parent and tells TouchController the move has
 * ended.
 */
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Farm.Scripts
{
    [RequireComponent(typeof (Image))]
    public class BuildingIconController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// True from pointer down until pointer up.
        /// </summary>
        public bool Selected = false;
        /// <summary>
        /// RectTransform moved by the drag and reset to OPosi on every release.
        /// </summary>
        public RectTransform rt;

        public RectTransform content;
        public ScrollRect sr;
        public int ID;
        /// <summary>
        /// While true, Update disables this component each time it runs.
        /// </summary>
        private bool _locked;
        /// <summary>
        /// True once a drag has spawned a building; later drag and release handling then goes
        /// through TouchController.
        /// </summary>
        private bool _preview;
        /// <summary>
        /// Parent saved before the icon is moved under the root, so OnPointerUp can put it back.
        /// </summary>
        private Transform _parent;
        private Image _icon;
        /// <summary>
        /// Remembered grey state, so a SetGrey call made before the Image is fetched is applied
        /// later by Initialize.
        /// </summary>
        private bool _iconGray;
        /// <summary>
        /// Anchored position the icon returns to on every release.
        /// </summary>
        private static readonly Vector2 OPosi = new Vector2(211, 7);

        // Use this for initialization
        void Start()
        {
            // Loads the icon sprite keyed by ID; Initialize repeats this when it runs before
            // Start.
            _icon = GetComponent<Image>();
            _icon.sprite = JallaRio.Framework.Manager.PrefabManager.AbInstantiate<Sprite>("BuildingIcon","buildingIcon_" + ID,"Icons/BuildingIcon/buildingIcon_" + ID);
        }

        public void Initialize()
        {
            // Start may not have run yet, so the Image and its sprite are fetched here if missing.
            if (_icon == null)
            {
                _icon = GetComponent<Image>();
                _icon.sprite = JallaRio.Framework.Manager.PrefabManager.AbInstantiate<Sprite>("BuildingIcon","buildingIcon_" + ID,"Icons/BuildingIcon/buildingIcon_" + ID);
            }
            SetGrey(_iconGray);
            // Only unlocked icons are re-enabled here.
            if (!_locked)
            {
                enabled = true;
            }
        }

        void Update()
        {
            if (_locked)
            {
                enabled = false;
            }
        }

        public void Lock()
        {
            _locked = true;
            // Enabling the component lets Update run, which then disables it again because _locked
            // is set.
            enabled = true;
        }

        public void SetGrey(bool grey)
        {
            _iconGray = grey;
            if (_icon != null)
            {
                if (grey)
                {
                    _icon.GreyOut();
                }
                else
                {
                    _icon.UnGreyOut();
                }
            }
        }

        public void UnLock()
        {
            _locked = false;
            // Unlocking clears the grey look but does not re-enable the component; Initialize does
            // that.
            SetGrey(false);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Selected = true;
            _preview = false;
            // The parent's StoreButton, if there is one, has its new-item tag hidden once the icon
            // is touched.
            var buildbution = transform.parent.GetComponent<StoreButton>();
            if (buildbution != null)
            {
                buildbution.NewTag.gameObject.SetActive(false);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            // 第一次拖拽提示关闭
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver && GuideController.CurrentStepTrans != null && GuideController.CurrentStepTrans.gameObject.activeInHierarchy)
            {
                GuideController.CurrentStepTrans.gameObject.SetActive(false);
            }

            if (_preview)
            {
                // In preview mode the drag moves the placed building, not the icon.
                TouchController.Init.MoveBuilding(eventData.position);
            }
            else
            {
                Vector3 globalMousePos;
                // Projects the screen point onto the plane of rt so the icon follows the pointer.
                RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, eventData.position, eventData.enterEventCamera, out globalMousePos);
                rt.position = globalMousePos;

                // Any vertical offset beyond 1 unit is cancelled below, so the icon only slides
                // sideways; y keeps the offset from before the reset for the guide check.
                if (Mathf.Abs(rt.anchoredPosition.y) > 1)
                {
                    var y = rt.anchoredPosition.y;
                    rt.anchoredPosition += new Vector2(0, -y);

                    // Creates the building once the icon reaches x 300 or beyond. While the guide
                    // is running, it also fires whenever the pointer leaves the window x
                    // -265..-255, y 60..70. For example, x -200 triggers, while x -260 with offset
                    // y 65 does not.
                    if (rt.anchoredPosition.x >= 300 ||
                        (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver &&
                            (rt.anchoredPosition.x > -255 || rt.anchoredPosition.x < -265 ||
                                y > 70 || y < 60)))
                    {
                        _parent = transform.parent;

                        TouchController.Init.CreateNewBuilding(ID, eventData.position);
                        TouchController.Init.CloseStore(true);
                        _preview = true;
                        // The icon leaves the store list and is hidden; later drags take the
                        // _preview branch.
                        transform.SetParent(transform.root, false);
                        GetComponent<Image>().enabled = false;
                    }
                }
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Selected = false;
            // The icon returns to OPosi on every release, whether or not a building was created.
            rt.anchoredPosition = OPosi;
            sr.movementType = ScrollRect.MovementType.Elastic;
            // Nothing more to undo when no building was spawned.
            if (!_preview)
            {
                return;
            }
            _preview = false;
            transform.SetParent(_parent, false);
            GetComponent<Image>().enabled = true;
            TouchController.Init.MoveBuildingEnd();
        }
    }
}
