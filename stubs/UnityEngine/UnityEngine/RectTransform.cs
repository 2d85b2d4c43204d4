// Stand-in for Unity's RectTransform (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        private Vector2 _anchoredPosition;
        private float _z;
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        internal override void CopyValues(Transform source)
        {
            RectTransform rect = source as RectTransform;
            if (rect != null)
            {
                _sizeDelta = rect._sizeDelta;
                _anchorMin = rect._anchorMin;
                _anchorMax = rect._anchorMax;
                _pivot = rect._pivot;
                _anchoredPosition = rect._anchoredPosition;
                _z = rect._z;
            }
            base.CopyValues(source);
        }

        // The point in the parent's space that anchoredPosition is measured from.
        private Vector2 AnchorReference()
        {
            RectTransform parentRect = parent as RectTransform;
            if (parentRect == null)
            {
                return Vector2.zero;
            }
            Rect r = parentRect.rect;
            Vector2 anchor = new Vector2(
                _anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x,
                _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y);
            return new Vector2(r.xMin + r.width * anchor.x, r.yMin + r.height * anchor.y);
        }

        private Vector2 ParentSize()
        {
            RectTransform parentRect = parent as RectTransform;
            return parentRect == null ? Vector2.zero : parentRect.rect.size;
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 reference = AnchorReference();
            return new Vector3(reference.x + _anchoredPosition.x, reference.y + _anchoredPosition.y, _z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 reference = AnchorReference();
            _anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
            _z = value.z;
        }

        public Vector2 anchoredPosition
        {
            get { return _anchoredPosition; }
            set { _anchoredPosition = value; }
        }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(_anchoredPosition.x, _anchoredPosition.y, _z); }
            set
            {
                _anchoredPosition = new Vector2(value.x, value.y);
                _z = value.z;
            }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { Reshape(ref _sizeDelta, value); }
        }

        public Vector2 anchorMin
        {
            get { return _anchorMin; }
            set { Reshape(ref _anchorMin, value); }
        }

        public Vector2 anchorMax
        {
            get { return _anchorMax; }
            set { Reshape(ref _anchorMax, value); }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set { _pivot = value; }
        }

        /// <summary>
        /// Sets one of the values the rect's size follows; as in Unity, the components of an active
        /// object hear OnRectTransformDimensionsChange when the size changes.
        /// </summary>
        private void Reshape(ref Vector2 field, Vector2 value)
        {
            Vector2 before = rect.size;
            field = value;
            if (rect.size != before && gameObject != null && gameObject.activeInHierarchy)
            {
                foreach (Component component in gameObject.GetComponents<Component>())
                {
                    Messages.Send(component, "OnRectTransformDimensionsChange");
                }
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentSize();
                float width = _sizeDelta.x + parentSize.x * (_anchorMax.x - _anchorMin.x);
                float height = _sizeDelta.y + parentSize.y * (_anchorMax.y - _anchorMin.y);
                return new Rect(-_pivot.x * width, -_pivot.y * height, width, height);
            }
        }

        public Vector2 offsetMin
        {
            get { return _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                _sizeDelta -= offset;
                _anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                _sizeDelta += offset;
                _anchoredPosition += Vector2.Scale(offset, _pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize();
            Vector2 sized = _sizeDelta;
            if (axis == Axis.Horizontal)
            {
                sized.x = size - parentSize.x * (_anchorMax.x - _anchorMin.x);
            }
            else
            {
                sized.y = size - parentSize.y * (_anchorMax.y - _anchorMin.y);
            }
            Reshape(ref _sizeDelta, sized);
        }

        /// <summary>
        /// This is private here, while Unity offers GetLocalCorners as a public method.
        /// </summary>
        private void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }
    }
}
