// Stand-in for Unity's UI Outline effect (engine replaced by a plain .NET stand-in).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// A shadow in the four diagonal directions, which reads as an outline.
    /// </summary>
    public class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            float x = effectDistance.x;
            float y = effectDistance.y;

            // Each pass shadows the vertices of the original mesh, which the previous pass moved to the end.
            int start = 0;
            int end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, x, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, x, -y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, -x, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, -x, -y);

            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
