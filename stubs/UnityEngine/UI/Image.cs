// Stand-in for Unity's UI Image (engine replaced by a plain .NET stand-in; nothing is drawn).
namespace UnityEngine.UI
{
    /// <summary>
    /// Shows a sprite; the fill settings are kept as values.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        public enum OriginHorizontal
        {
            Left,
            Right
        }

        public enum OriginVertical
        {
            Bottom,
            Top
        }

        public enum Origin360
        {
            Bottom,
            Right,
            Top,
            Left
        }

        private Sprite _sprite;
        private Type _type = Type.Simple;
        private FillMethod _fillMethod = FillMethod.Radial360;
        private int _fillOrigin;
        private bool _fillClockwise = true;
        private float _fillAmount = 1f;

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        public Type type
        {
            get { return _type; }
            set { _type = value; }
        }

        public FillMethod fillMethod
        {
            get { return _fillMethod; }
            set { _fillMethod = value; }
        }

        /// <summary>
        /// The fill start, as the int value of the Origin enum that matches the fill method.
        /// </summary>
        public int fillOrigin
        {
            get { return _fillOrigin; }
            set { _fillOrigin = value; }
        }

        public bool fillClockwise
        {
            get { return _fillClockwise; }
            set { _fillClockwise = value; }
        }

        /// <summary>
        /// How much of a Filled image shows, kept within 0..1.
        /// </summary>
        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }

        /// <summary>
        /// Sizes the RectTransform to the sprite's pixel size (one pixel a unit, as with Unity's defaults).
        /// </summary>
        public void SetNativeSize()
        {
            RectTransform rt = rectTransform;
            if (_sprite == null || rt == null)
            {
                return;
            }
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(_sprite.rect.width, _sprite.rect.height);
        }
    }
}
