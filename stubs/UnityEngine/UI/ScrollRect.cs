// Stand-in for Unity's UI ScrollRect (engine replaced by a plain .NET stand-in; no inertia, nothing is drawn).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Scrolls a content RectTransform inside a view rect (the viewport, else its own RectTransform).
    /// The normalized positions are measured with the content's world corners in the view's space, as
    /// Unity does; dragging moves the content along the enabled axes, Clamped keeps it inside the view,
    /// Elastic lets it stretch and eases it back after the drag. onValueChanged is raised in LateUpdate
    /// when the content or the view moved.
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        /// <summary>
        /// This is a fixed constant in this stub; Unity exposes it as the public elasticity
        /// property, which defaults to 0.1.
        /// </summary>
        private const float Elasticity = 0.1f;

        private RectTransform _content;
        private RectTransform _viewport;
        private bool _horizontal = true;
        private bool _vertical = true;
        private MovementType _movementType = MovementType.Elastic;
        private ScrollRectEvent _onValueChanged = new ScrollRectEvent();

        private Vector2 _viewMin;
        private Vector2 _viewMax;
        private Vector2 _contentMin;
        private Vector2 _contentMax;
        private Vector2 _velocity;
        private bool _dragging;
        private Vector2 _pointerStartLocalCursor;
        private Vector2 _contentStartPosition;

        private bool _hasPrevData;
        private Vector2 _prevPosition;
        private Vector2 _prevViewMin;
        private Vector2 _prevViewMax;
        private Vector2 _prevContentMin;
        private Vector2 _prevContentMax;

        public virtual RectTransform content
        {
            get { return _content; }
            set { _content = value; }
        }

        public virtual RectTransform viewport
        {
            get { return _viewport; }
            set { _viewport = value; }
        }

        public bool horizontal
        {
            get { return _horizontal; }
            set { _horizontal = value; }
        }

        public bool vertical
        {
            get { return _vertical; }
            set { _vertical = value; }
        }

        public MovementType movementType
        {
            get { return _movementType; }
            set { _movementType = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return _onValueChanged; }
            set { _onValueChanged = value; }
        }

        protected RectTransform viewRect
        {
            get { return _viewport != null ? _viewport : transform as RectTransform; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        /// <summary>
        /// 0 with the content's left edge at the view's left, 1 with its right edge at the view's right.
        /// </summary>
        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        /// <summary>
        /// 0 with the content's bottom at the view's bottom, 1 with its top at the view's top.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float contentSize = _contentMax[axis] - _contentMin[axis];
            float viewSize = _viewMax[axis] - _viewMin[axis];
            if (contentSize <= viewSize)
            {
                return _viewMin[axis] > _contentMin[axis] ? 1f : 0f;
            }
            return (_viewMin[axis] - _contentMin[axis]) / (contentSize - viewSize);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (_content == null)
            {
                return;
            }
            UpdateBounds();
            float hiddenLength = (_contentMax[axis] - _contentMin[axis]) - (_viewMax[axis] - _viewMin[axis]);
            float contentBoundsMinPosition = _viewMin[axis] - value * hiddenLength;
            Vector3 localPosition = _content.localPosition;
            float newLocalPosition = localPosition[axis] + contentBoundsMinPosition - _contentMin[axis];
            if (Mathf.Abs(localPosition[axis] - newLocalPosition) > 0.01f)
            {
                localPosition[axis] = newLocalPosition;
                _content.localPosition = localPosition;
                _velocity[axis] = 0f;
                UpdateBounds();
            }
        }

        /// <summary>
        /// Measures the view and the content (at least as large as the view) in the view's local space.
        /// </summary>
        protected void UpdateBounds()
        {
            RectTransform view = viewRect;
            if (view == null)
            {
                _viewMin = _viewMax = _contentMin = _contentMax = Vector2.zero;
                return;
            }
            Rect viewRectValue = view.rect;
            _viewMin = viewRectValue.min;
            _viewMax = viewRectValue.max;
            if (_content == null)
            {
                _contentMin = _contentMax = Vector2.zero;
                return;
            }
            var corners = new Vector3[4];
            _content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in corners)
            {
                Vector3 p = view.InverseTransformPoint(corner);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            // A content smaller than the view is padded to the view's size around its pivot.
            for (int axis = 0; axis < 2; axis++)
            {
                float viewSize = _viewMax[axis] - _viewMin[axis];
                float size = max[axis] - min[axis];
                float excess = viewSize - size;
                if (excess > 0f)
                {
                    float center = (min[axis] + max[axis]) * 0.5f - excess * (_content.pivot[axis] - 0.5f);
                    min[axis] = center - viewSize * 0.5f;
                    max[axis] = center + viewSize * 0.5f;
                }
            }
            _contentMin = min;
            _contentMax = max;
        }

        /// <summary>
        /// How far the content, moved by delta, must move back to stay inside the view (zero when Unrestricted).
        /// </summary>
        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (_movementType == MovementType.Unrestricted)
            {
                return offset;
            }
            Vector2 min = _contentMin + delta;
            Vector2 max = _contentMax + delta;
            if (_horizontal)
            {
                if (min.x > _viewMin.x)
                {
                    offset.x = _viewMin.x - min.x;
                }
                else if (max.x < _viewMax.x)
                {
                    offset.x = _viewMax.x - max.x;
                }
            }
            if (_vertical)
            {
                if (max.y < _viewMax.y)
                {
                    offset.y = _viewMax.y - max.y;
                }
                else if (min.y > _viewMin.y)
                {
                    offset.y = _viewMin.y - min.y;
                }
            }
            return offset;
        }

        private static float RubberDelta(float overStretching, float viewSize)
        {
            return (1f - (1f / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1f))) * viewSize * Mathf.Sign(overStretching);
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!_horizontal)
            {
                position.x = _content.anchoredPosition.x;
            }
            if (!_vertical)
            {
                position.y = _content.anchoredPosition.y;
            }
            if (position != _content.anchoredPosition)
            {
                _content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Unity's ScrollRect returns at once from OnBeginDrag, OnDrag and OnEndDrag unless the
            // event's button is the left mouse button. This stub has no button check, so a drag
            // with any button starts, moves and ends the scroll.
            if (!IsActive() || _content == null)
            {
                return;
            }
            UpdateBounds();
            _pointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position,
                eventData.pressEventCamera, out _pointerStartLocalCursor);
            _contentStartPosition = _content.anchoredPosition;
            _dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || !IsActive() || _content == null)
            {
                return;
            }
            Vector2 localCursor;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position,
                eventData.pressEventCamera, out localCursor))
            {
                return;
            }
            UpdateBounds();
            Vector2 position = _contentStartPosition + (localCursor - _pointerStartLocalCursor);
            Vector2 offset = CalculateOffset(position - _content.anchoredPosition);
            position += offset;
            if (_movementType == MovementType.Elastic)
            {
                // Past the edge the content follows the pointer less and less.
                if (offset.x != 0f)
                {
                    position.x -= RubberDelta(offset.x, _viewMax.x - _viewMin.x);
                }
                if (offset.y != 0f)
                {
                    position.y -= RubberDelta(offset.y, _viewMax.y - _viewMin.y);
                }
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            // Unlike Unity, this clears dragging for an end-drag event from any button.
            _dragging = false;
        }

        protected virtual void LateUpdate()
        {
            if (_content == null)
            {
                return;
            }
            // Before measuring, Unity's LateUpdate forces any pending layout rebuild so that the
            // bounds are current. It also updates the attached scrollbars and their visibility.
            // This stub does none of that, and it has no scrollbar fields.
            UpdateBounds();
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!_dragging && (offset != Vector2.zero || _velocity != Vector2.zero))
            {
                Vector2 position = _content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (_movementType == MovementType.Elastic && offset[axis] != 0f)
                    {
                        float speed = _velocity[axis];
                        position[axis] = Mathf.SmoothDamp(_content.anchoredPosition[axis],
                            _content.anchoredPosition[axis] + offset[axis], ref speed, Elasticity,
                            Mathf.Infinity, Time.unscaledDeltaTime);
                        if (Mathf.Abs(speed) < 1f)
                        {
                            speed = 0f;
                        }
                        _velocity[axis] = speed;
                    }
                    else
                    {
                        _velocity[axis] = 0f;
                    }
                }
                if (_movementType == MovementType.Clamped)
                {
                    position += CalculateOffset(position - _content.anchoredPosition);
                }
                SetContentAnchoredPosition(position);
            }

            bool changed = _content.anchoredPosition != _prevPosition || _viewMin != _prevViewMin ||
                _viewMax != _prevViewMax || _contentMin != _prevContentMin || _contentMax != _prevContentMax;
            if (changed && _hasPrevData)
            {
                _onValueChanged.Invoke(normalizedPosition);
            }
            if (changed || !_hasPrevData)
            {
                _prevPosition = _content.anchoredPosition;
                _prevViewMin = _viewMin;
                _prevViewMax = _viewMax;
                _prevContentMin = _contentMin;
                _prevContentMax = _contentMax;
                _hasPrevData = true;
            }
        }
    }
}
