/*
 * Keeps a UI icon placed over a building's world position, raising and scaling it from the
 * distance read from TouchController.Init.Distance. OnEnable sets the base offset, computes offset
 * and scale, and places the icon once. Update reprojects the building every frame, and reapplies
 * offset and scale only when the distance moves by more than 0.01. SetPosition must run before
 * SetScale: both clamp _currentDistance, and SetScale's tighter clamp at 98 would otherwise cap
 * the distance SetPosition sees.
 */
using UnityEngine;

namespace Assets.Farm.Scripts.Controller
{
    /// <summary>
    /// 建筑物上方提示图标位置控制
    /// </summary>
    public class UIFollowController : MonoBehaviour
    {
        /// <summary>
        /// Target to follow; when it is null OnEnable turns the component off and Update does
        /// nothing.
        /// </summary>
        public Transform Building;
        /// <summary>
        /// Base vertical offset, scaled against a 720-high screen; buildings with a MineController
        /// use 100 instead.
        /// </summary>
        public int OffsetY;

        /// <summary>
        /// Last applied distance, possibly clamped by SetPosition or SetScale, and Update compares
        /// new distances against this clamped value.
        /// </summary>
        private float _currentDistance;
        private Vector2 _currentPos;
        private float _yOffset;
        private float _originYOffset;

        /// <summary>
        /// Setting enabled to true runs OnEnable when the component was disabled and its object is
        /// active, so the icon is placed at once.
        /// </summary>
        public void Initialize(Transform buildTransform)
        {
            Building = buildTransform;
            this.enabled = true;
        }

        void OnEnable()
        {
            if (Building == null)
            {
                this.enabled = false;
                return;
            }
            _currentDistance = TouchController.Init.Distance;
            if (Building.GetComponent<MineController>() != null)
            {
                _originYOffset = 100f;
            }
            else
            {
                _originYOffset = OffsetY;
            }
            SetPosition();
            SetScale();
            // Screen points start at the bottom-left corner; subtracting half the screen size
            // measures them from the centre instead.
            var pos = RectTransformUtility.WorldToScreenPoint(Camera.main, Building.position) + new Vector2(Screen.width, Screen.height) * -0.5f;
            // Dividing by MainCanvas.Scale turns screen pixels into canvas units.
            pos = pos / MainCanvas.Scale * 1.05f;
            _currentPos = pos;
            transform.rectTransform().anchoredPosition = pos;
            transform.localPosition += new Vector3(0, _yOffset);
        }

        private void SetPosition()
        {
            if (_currentDistance >= 56)
            {
                if (_currentDistance > 168)
                {
                    _currentDistance = 168;
                }
                // Offset shrinks linearly from full to zero between distances 56 and 168; with
                // base 100 at distance 112: (100 - 56/112*100)/720 = 50/720 of screen height, 100
                // pixels on a 1440 screen.
                _yOffset = ((_originYOffset - (_currentDistance - 56) / 112 * _originYOffset) / 720f) * Screen.height;
            }
            else
            {
                // Closer than 56, each unit nearer adds one base unit: distance 40 with base 100
                // gives 116/720 of screen height.
                _yOffset = ((_originYOffset + (56 - _currentDistance)) / 720f) * Screen.height;
            }
        }

        private void SetScale()
        {
            if (_currentDistance >= 56)
            {
                if (_currentDistance > 98)
                {
                    _currentDistance = 98;
                }
                // Scale drops from 1 at distance 56 to 0.5 at 98, where 1 - 42/84 = 0.5.
                transform.localScale = new Vector3(1 - (_currentDistance - 56) / 84, 1 - (_currentDistance - 56) / 84, 1);
            }
            else
            {
                // Closer than 56 the icon grows: distance 28 gives 1.5, distance 0 gives 2.
                transform.localScale = new Vector3((56 - _currentDistance) / 56 + 1, (56 - _currentDistance) / 56 + 1, 1);
            }
        }

        void Update()
        {
            if (Building == null)
            {
                return;
            }
            var pos = RectTransformUtility.WorldToScreenPoint(Camera.main, Building.position) + new Vector2(Screen.width, Screen.height) * -0.5f;
            pos = pos / MainCanvas.Scale * 1.05f;
            float dis = TouchController.Init.Distance;
            if (Mathf.Abs(dis - _currentDistance) > 0.01f)
            {
                _currentDistance = TouchController.Init.Distance;
                SetPosition();
                SetScale();
                _currentPos = pos;
                // After this runs, pos equals _currentPos, so the following check is skipped in
                // the same frame.
                transform.rectTransform().anchoredPosition = pos + new Vector2(0, _yOffset);
            }
            if (pos != _currentPos)
            {
                _currentPos = pos;
                transform.rectTransform().anchoredPosition = pos + new Vector2(0, _yOffset);
            }
        }
    }
}
