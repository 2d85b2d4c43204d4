// Stand-in for Unity's UI Shadow effect (engine replaced by a plain .NET stand-in).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Adds an offset, tinted copy of the mesh beneath it.
    /// </summary>
    public class Shadow : BaseMeshEffect
    {
        private Color _effectColor = new Color(0f, 0f, 0f, 0.5f);
        private Vector2 _effectDistance = new Vector2(1f, -1f);
        private bool _useGraphicAlpha = true;

        public Color effectColor
        {
            get { return _effectColor; }
            set { _effectColor = value; }
        }

        public Vector2 effectDistance
        {
            get { return _effectDistance; }
            set { _effectDistance = value; }
        }

        /// <summary>
        /// Whether the copy's alpha is scaled by each vertex's own alpha.
        /// </summary>
        public bool useGraphicAlpha
        {
            get { return _useGraphicAlpha; }
            set { _useGraphicAlpha = value; }
        }

        /// <summary>
        /// Copies verts[start..end) to the end of the list, then turns the originals into the shadow:
        /// moved by (x, y) and tinted, so the shadow comes first and the graphic is drawn over it.
        /// </summary>
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                UIVertex vt = verts[i];
                verts.Add(vt);

                Vector3 v = vt.position;
                v.x += x;
                v.y += y;
                vt.position = v;
                Color32 newColor = color;
                if (_useGraphicAlpha)
                {
                    newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
                }
                vt.color = newColor;
                verts[i] = vt;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }
            var output = new List<UIVertex>();
            vh.GetUIVertexStream(output);
            ApplyShadow(output, _effectColor, 0, output.Count, _effectDistance.x, _effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }
}
