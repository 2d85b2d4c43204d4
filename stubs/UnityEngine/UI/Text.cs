// Stand-in for Unity's UI Text (engine replaced by a plain .NET stand-in; nothing is drawn, sizes are a plain estimate).
namespace UnityEngine.UI
{
    /// <summary>
    /// Shows a string. Its preferred size comes from TextGenerator's estimate: half the font size a
    /// character, the font size a line, wrapped at the RectTransform's width for the height.
    /// Rich-text tags are taken as markup, as with Unity's default.
    /// </summary>
    public class Text : MaskableGraphic
    {
        private string _text = string.Empty;
        private Font _font;
        private int _fontSize = 14;
        private TextGenerator _generatorForLayout;

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public Font font
        {
            get { return _font; }
            set { _font = value; }
        }

        public int fontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }

        /// <summary>
        /// The width of the longest line, unwrapped.
        /// </summary>
        public virtual float preferredWidth
        {
            get
            {
                TextGenerator generator = new TextGenerator();
                generator.Layout(_text, _fontSize, true, 0f, Vector2.zero);
                return generator.LayoutWidth;
            }
        }

        /// <summary>
        /// The height of all lines when wrapped at the current width.
        /// </summary>
        public virtual float preferredHeight
        {
            get { return cachedTextGeneratorForLayout.LayoutHeight; }
        }

        /// <summary>
        /// The text laid out in the current rect (from its top-left corner), wrapped at its width.
        /// </summary>
        public TextGenerator cachedTextGeneratorForLayout
        {
            get
            {
                if (_generatorForLayout == null)
                {
                    _generatorForLayout = new TextGenerator();
                }
                Rect rect = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
                _generatorForLayout.Layout(_text, _fontSize, true, rect.width, new Vector2(rect.xMin, rect.yMax));
                return _generatorForLayout;
            }
        }
    }
}
