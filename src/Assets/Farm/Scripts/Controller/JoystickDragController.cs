/*
 * Acts as a vertical lever for the roulette scene, and input is accepted only while
 * RouletteSceneController.Idle is true. After a press, dragging moves the handle along a fixed x
 * between y 80.5 and -155 in canvas units, and the Image fill shrinks from 1 to 0.65. Release
 * snaps the handle and fill back and passes the pulled fraction, 0 to 1, to OnDragJoystickEnd.
 */
using Assets.Farm.Scripts.Controller;
using JallaRio.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Assets.Farm.Scripts.Controller
{
    public class JoystickDragController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        private RouletteSceneController _rouletteSceneController;
        private RectTransform _rt;
        private Image _image;
        private Canvas _canvas;

        private float _localXCoordinate = 292;
        private float _originalLocalYCoordinate = 80.5f;
        private float _maxLocalYCoordinate = -155f;
        private float _totalY;

        private float _originalFillAmount = 1;
        private float _maxFillAmount = 0.65f;
        private float _totalFillAmount;

        private bool _pointerDown;

        void Start()
        {
            _canvas = transform.root.GetComponent<Canvas>();
            _rouletteSceneController = _canvas.GetComponent<RouletteSceneController>();
            _rt = GetComponent<RectTransform>();    
            _image = GetComponent<Image>();
            _pointerDown = false;
            // Travel span is 80.5 - (-155) = 235.5 units, and fill span is 1 - 0.65 = 0.35.
            _totalY = _originalLocalYCoordinate - _maxLocalYCoordinate;
            _totalFillAmount = _originalFillAmount - _maxFillAmount;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_rouletteSceneController.Idle)
            {
                return;
            }
            _pointerDown = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!_rouletteSceneController.Idle)
            {
                return;
            }
            if (_pointerDown)
            {

                // Converts the pointer from screen pixels to centre-origin canvas units, matching
                // anchoredPosition under the root canvas.
                Vector2 localPoint = (eventData.position + new Vector2(-Screen.width * 0.5f, -Screen.height * 0.5f)) / MainCanvas.Scale;

                float y = localPoint.y;
                if (y > _originalLocalYCoordinate)
                    y = _originalLocalYCoordinate;
                else if (y < _maxLocalYCoordinate)
                    y = _maxLocalYCoordinate;

                _rt.anchoredPosition = new Vector2(_localXCoordinate, y);

                // Fill drops linearly with pull. Halfway, at y = -37.25, fill is 1 - 0.35 * 0.5 =
                // 0.825.
                _image.fillAmount = _originalFillAmount - _totalFillAmount * ((_originalLocalYCoordinate - y) / _totalY);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // When the roulette is busy, a release changes nothing and the handle stays where it
            // was dragged.
            if (!_rouletteSceneController.Idle)
            {
                return;
            }
            _pointerDown = false;

            // Read before the reset below. A handle at -155 gives 1, and one still at 80.5 gives
            // 0.
            float point = (_originalLocalYCoordinate - _rt.anchoredPosition.y) / _totalY;

            _rt.anchoredPosition = new Vector2(_localXCoordinate, _originalLocalYCoordinate);
            _image.fillAmount = 1;
            _rouletteSceneController.OnDragJoystickEnd(point);

        }
    }
}
