// Stand-in for Unity's UI VertexHelper (engine replaced by a plain .NET stand-in).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI mesh under construction: a plain list of vertices and a list of triangle indices.
    /// </summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> _vertices = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount
        {
            get { return _vertices.Count; }
        }

        public int currentIndexCount
        {
            get { return _indices.Count; }
        }

        public void Clear()
        {
            _vertices.Clear();
            _indices.Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = _vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            _vertices[i] = vertex;
        }

        public void AddVert(UIVertex v)
        {
            _vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }

        /// <summary>
        /// Writes the mesh as separate triangles: one vertex per index, three per triangle.
        /// </summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int index in _indices)
            {
                stream.Add(_vertices[index]);
            }
        }

        /// <summary>
        /// Appends a stream of separate triangles (three vertices each) to the mesh.
        /// </summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null)
            {
                return;
            }
            int start = _vertices.Count;
            for (int i = 0; i < verts.Count; i++)
            {
                _vertices.Add(verts[i]);
                _indices.Add(start + i);
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
