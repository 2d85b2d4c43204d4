// Stand-in for Unity's TextGenerator (engine replaced by a plain .NET stand-in; a plain estimate, no font is read).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Lays text out with a plain estimate: every character advances half the font size, a line is the
    /// font size high, lines wrap at spaces (or mid-word when a word alone is too long) when a wrap width
    /// is given, and rich-text tags take no room. As in Unity, the characters list holds one entry per
    /// character of the string (tags included, with zero width) plus one at the end.
    /// </summary>
    public sealed class TextGenerator
    {
        private static readonly string[] RichTags = { "b", "i", "size", "color", "material", "quad" };

        private readonly List<UICharInfo> _characters = new List<UICharInfo>();
        private readonly List<UILineInfo> _lines = new List<UILineInfo>();
        private float _width;
        private float _height;

        public IList<UICharInfo> characters
        {
            get { return _characters; }
        }

        public IList<UILineInfo> lines
        {
            get { return _lines; }
        }

        public int characterCount
        {
            get { return _characters.Count; }
        }

        /// <summary>
        /// The characters of the string itself, without the end entry.
        /// </summary>
        public int characterCountVisible
        {
            get { return _characters.Count > 0 ? _characters.Count - 1 : 0; }
        }

        public int lineCount
        {
            get { return _lines.Count; }
        }

        /// <summary>
        /// Stand-in only: the widest line of the last layout.
        /// </summary>
        internal float LayoutWidth
        {
            get { return _width; }
        }

        /// <summary>
        /// Stand-in only: the height of all lines of the last layout.
        /// </summary>
        internal float LayoutHeight
        {
            get { return _height; }
        }

        /// <summary>
        /// Stand-in only: lays the text out from topLeft (y grows upward, lines go down). A wrapWidth of 0
        /// or less means no wrapping.
        /// </summary>
        internal void Layout(string text, int fontSize, bool richText, float wrapWidth, Vector2 topLeft)
        {
            _characters.Clear();
            _lines.Clear();
            _width = 0f;
            _height = 0f;
            if (text == null)
            {
                text = string.Empty;
            }
            float advance = fontSize * 0.5f;
            int lineHeight = fontSize;

            // Advance (x from the line start) of each character and the line each belongs to.
            var xs = new float[text.Length + 1];
            var widths = new float[text.Length + 1];
            var lineOf = new int[text.Length + 1];
            var lineStarts = new List<int>();
            var lineWidths = new List<float>();
            if (text.Length > 0)
            {
                lineStarts.Add(0);
                lineWidths.Add(0f);
            }
            float x = 0f;
            int line = 0;
            int lastSpace = -1;
            int i = 0;
            while (i < text.Length)
            {
                int tagLength = richText ? TagLengthAt(text, i) : 0;
                if (tagLength > 0)
                {
                    for (int k = i; k < i + tagLength; k++)
                    {
                        xs[k] = x;
                        widths[k] = 0f;
                        lineOf[k] = line;
                    }
                    i += tagLength;
                    continue;
                }
                char c = text[i];
                if (c == '\n')
                {
                    xs[i] = x;
                    widths[i] = 0f;
                    lineOf[i] = line;
                    lineWidths[line] = x;
                    line++;
                    lineStarts.Add(i + 1);
                    lineWidths.Add(0f);
                    x = 0f;
                    lastSpace = -1;
                    i++;
                    continue;
                }
                if (wrapWidth > 0f && x + advance > wrapWidth && x > 0f && c != ' ')
                {
                    // Breaks after the last space of the line when there is one, else before this character.
                    int breakAt = lastSpace >= 0 ? lastSpace + 1 : i;
                    float shift = breakAt < i ? xs[breakAt] : x;
                    lineWidths[line] = lastSpace >= 0 ? xs[lastSpace] : x;
                    line++;
                    lineStarts.Add(breakAt);
                    lineWidths.Add(0f);
                    for (int k = breakAt; k < i; k++)
                    {
                        xs[k] -= shift;
                        lineOf[k] = line;
                    }
                    x -= shift;
                    lastSpace = -1;
                }
                xs[i] = x;
                widths[i] = advance;
                lineOf[i] = line;
                if (c == ' ')
                {
                    lastSpace = i;
                }
                x += advance;
                i++;
            }
            xs[text.Length] = x;
            widths[text.Length] = 0f;
            lineOf[text.Length] = line;
            if (text.Length > 0)
            {
                lineWidths[line] = x;
            }

            for (int k = 0; k <= text.Length; k++)
            {
                UICharInfo info = new UICharInfo();
                info.cursorPos = new Vector2(topLeft.x + xs[k], topLeft.y - lineOf[k] * lineHeight);
                info.charWidth = widths[k];
                _characters.Add(info);
            }
            for (int l = 0; l < lineStarts.Count; l++)
            {
                UILineInfo info = new UILineInfo();
                info.startCharIdx = lineStarts[l];
                info.height = lineHeight;
                info.topY = topLeft.y - l * lineHeight;
                _lines.Add(info);
                if (lineWidths[l] > _width)
                {
                    _width = lineWidths[l];
                }
            }
            _height = lineStarts.Count * lineHeight;
        }

        /// <summary>
        /// The length of a rich-text tag starting at index, or 0 when there is none.
        /// </summary>
        private static int TagLengthAt(string text, int index)
        {
            if (text[index] != '<')
            {
                return 0;
            }
            int close = text.IndexOf('>', index);
            if (close < 0)
            {
                return 0;
            }
            string inner = text.Substring(index + 1, close - index - 1);
            if (inner.StartsWith("/"))
            {
                inner = inner.Substring(1);
            }
            int eq = inner.IndexOf('=');
            string name = (eq >= 0 ? inner.Substring(0, eq) : inner).Trim();
            foreach (string tag in RichTags)
            {
                if (name == tag)
                {
                    return close - index + 1;
                }
            }
            return 0;
        }
    }
}
