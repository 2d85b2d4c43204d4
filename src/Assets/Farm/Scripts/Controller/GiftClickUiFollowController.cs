/*
 * Keeps a UI marker placed over the "ChristmasTree" object in the scene root, but only in visitor
 * mode; otherwise it disables itself when enabled. It projects the tree's world position to screen
 * space, then to canvas units. It then adds a vertical offset and a scale, both derived from
 * TouchController.Init.Distance. OnEnable does the first placement. Update recomputes offset and
 * scale only when the distance changes by more than 0.01, and it moves the marker whenever the
 * tree's projected point changes.
 */
using JallaRio.Controllers;
using UnityEngine;
using UUNI.Utilities;

namespace Assets.Farm.Scripts.Controller
{
    public class GiftClickUiFollowController : MonoBehaviour
    {
        public Transform Building;
        private float _currentDistance;
        private Vector2 _currentPos;
        /// <summary>
        /// Base vertical offset in units of a 720-pixel-tall reference screen. Visitor mode
        /// replaces it with 10 before any use.
        /// </summary>
        private float _originYOffset = 100f;
        private float _yOffset;
        private float _originalSacle;

        private void OnEnable()
        {
            if (Data.GameDataManager.VisitorMode)
            {

                Building = transform.root.FindChild("ChristmasTree");
                if (Building == null)
                {
                    enabled = false;
                    gameObject.SetActive(false);
                    return;
                }
                _originYOffset = 10f;
            }
            else
            {
                enabled = false;
                gameObject.SetActive(false);
                return;

            }

            // The offset clamps distance to 56..168. At 56 it is the full _originYOffset, at 112
            // half of it, and at 168 zero. Below 56 it grows by one reference unit per unit of
            // distance. Dividing by 720 and multiplying by Screen.height converts to this screen:
            // origin 10 at distance 112 gives 5, which is 10 on a 1440-pixel-tall screen.
            _currentDistance = TouchController.Init.Distance;
            if (_currentDistance >= 56f)
            {
                if (_currentDistance > 168f)
                {
                    _currentDistance = 168f;
                }
                _yOffset = (_originYOffset - (_currentDistance - 56f) / 112f * _originYOffset) / 720f * Screen.height;
            }
            else
            {
                _yOffset = (_originYOffset + (56f - _currentDistance)) / 720f * Screen.height;
            }

            // Adding minus half the screen size moves the origin to the screen centre. Dividing by
            // MainCanvas.Scale converts pixels to canvas units, and the result is then stretched
            // by 1.05.
            var currentPos = (RectTransformUtility.WorldToScreenPoint(Camera.main, Building.position) +
                              new Vector2(Screen.width, Screen.height) * -0.5f)/ MainCanvas.Scale * 1.05f;
            _currentPos = currentPos;
            transform.rectTransform().anchoredPosition = currentPos;
            // The offset goes onto localPosition after anchoredPosition is set, so it stacks on
            // the projected point.
            transform.localPosition += new Vector3(0, _yOffset);

            _originalSacle = MainCanvas.Scale;
            Debugger.Debug("MainCanvas.Scale"+ MainCanvas.Scale);
            // Scale uses a tighter clamp of 98 and overwrites _currentDistance with it. Distance
            // 56 gives scale 1, 98 gives 1 - 42/84 = 0.5, 28 gives 1.5 and 0 gives 2.
            if (_currentDistance >= 56f)
            {
                if (_currentDistance > 98f)
                {
                    _currentDistance = 98f;
                }
                transform.localScale = new Vector3(1 - (_currentDistance - 56f) / 84f, 1 - (_currentDistance - 56f) / 84f, 1);
            }
            else
            {
                transform.localScale = new Vector3((56f - _currentDistance) / 56f + 1, (56f - _currentDistance) / 56f + 1, 1);
            }
        }

        private void Update()
        {
            // Only reached with no tree when OnEnable never assigned one.
            if (Building == null)
            {
                return;
            }
            var currentPos = (RectTransformUtility.WorldToScreenPoint(Camera.main, Building.position) +
                              new Vector2(Screen.width, Screen.height) * -0.5f) / MainCanvas.Scale * 1.05f;
            var distance = TouchController.Init.Distance;
            // _currentDistance holds the clamped value, so a distance above 98 differs from it on
            // every frame and re-enters this branch each time.
            if (Mathf.Abs(distance - _currentDistance) > 0.01f)
            {
                _currentDistance = TouchController.Init.Distance;
                if (_currentDistance >= 56f)
                {
                    if (_currentDistance > 168f)
                    {
                        _currentDistance = 168f;
                    }

                    _yOffset = (_originYOffset - (_currentDistance-56f)/112f*_originYOffset)/720f*Screen.height;
                }
                else
                {
                    _yOffset = (_originYOffset + (56f - _currentDistance)) / 720f * Screen.height;
                }

                if (_currentDistance >= 56f)
                {
                    if (_currentDistance > 98f)
                    {
                        _currentDistance = 98f;
                    }
                    transform.localScale = new Vector3(1 - (_currentDistance - 56f) / 84f, 1 - (_currentDistance - 56f) / 84f, 1);
                }
                else
                {
                    transform.localScale= new Vector3((56f - _currentDistance) / 56f + 1, (56f - _currentDistance) / 56f + 1, 1);
                }

                _currentPos = currentPos;
                transform.rectTransform().anchoredPosition = currentPos + new Vector2(0, _yOffset);
            }
            // Covers camera or tree movement while the distance stays the same; the stored
            // _yOffset is reused.
            if (currentPos != _currentPos)
            {
                _currentPos = currentPos;
                transform.rectTransform().anchoredPosition = currentPos + new Vector2(0, _yOffset);
            }
        }
    }
}
