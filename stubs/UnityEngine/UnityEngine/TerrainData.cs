// Stand-in for Unity's TerrainData (engine replaced by a plain .NET stand-in): a flat terrain's size, texture layers and their weights.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A flat terrain: heights are always 0 and normals always up, unlike Unity, which reads both
    /// from the heightmap. Layer weights live in one [y, x, layer] array that is made on the first
    /// SetAlphamaps, and changing the resolution or the layers drops it.
    /// </summary>
    public class TerrainData : Object
    {
        private SplatPrototype[] _splatPrototypes = new SplatPrototype[0];
        private int _alphamapResolution = 512;
        private float[,,] _alphamaps;

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

        public int alphamapResolution
        {
            get { return _alphamapResolution; }
            set
            {
                _alphamapResolution = value;
                _alphamaps = null;
            }
        }

        public int alphamapWidth { get { return _alphamapResolution; } }
        public int alphamapHeight { get { return _alphamapResolution; } }
        public int alphamapLayers { get { return _splatPrototypes.Length; } }

        /// <summary>The texture layers; setting them resets the weights to all of the first layer.</summary>
        public SplatPrototype[] splatPrototypes
        {
            get { return (SplatPrototype[])_splatPrototypes.Clone(); }
            set
            {
                _splatPrototypes = value != null ? (SplatPrototype[])value.Clone() : new SplatPrototype[0];
                _alphamaps = null;
            }
        }

        /// <summary>Layer weights for the cells [y, x, layer] of the given block.</summary>
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > alphamapWidth || y + height > alphamapHeight)
            {
                throw new ArgumentException("Trying to access out-of-bounds terrain alphamap information.");
            }
            int layers = alphamapLayers;
            float[,,] result = new float[height, width, layers];
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int l = 0; l < layers; l++)
                    {
                        result[j, i, l] = _alphamaps != null ? _alphamaps[y + j, x + i, l] : (l == 0 ? 1f : 0f);
                    }
                }
            }
            return result;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int height = map.GetLength(0);
            int width = map.GetLength(1);
            int layers = alphamapLayers;
            if (map.GetLength(2) != layers)
            {
                throw new ArgumentException("Float array size wrong (layers should be " + layers + ")");
            }
            if (x < 0 || y < 0 || x + width > alphamapWidth || y + height > alphamapHeight)
            {
                throw new ArgumentException("Trying to access out-of-bounds terrain alphamap information.");
            }
            if (_alphamaps == null)
            {
                _alphamaps = GetAlphamaps(0, 0, alphamapWidth, alphamapHeight);
            }
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int l = 0; l < layers; l++)
                    {
                        _alphamaps[y + j, x + i, l] = map[j, i, l];
                    }
                }
            }
        }

        /// <summary>The surface normal at normalized coordinates; the stand-in terrain is flat.</summary>
        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            return Vector3.up;
        }

        /// <summary>The height at normalized coordinates; the stand-in terrain is flat.</summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            return 0f;
        }
    }
}
