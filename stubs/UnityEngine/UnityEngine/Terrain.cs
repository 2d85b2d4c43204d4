// Stand-in for Unity's Terrain (engine replaced by a plain .NET stand-in): a flat ground at its transform.
namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        private TerrainData _terrainData;

        /// <summary>The first enabled terrain in the scene.</summary>
        public static Terrain activeTerrain
        {
            get
            {
                foreach (Terrain terrain in Object.FindObjectsOfType<Terrain>())
                {
                    if (terrain != null && terrain.isActiveAndEnabled)
                    {
                        return terrain;
                    }
                }
                return null;
            }
        }

        /// <summary>A blank terrain data until one is set, as if the scene had assigned one.</summary>
        public TerrainData terrainData
        {
            get
            {
                if (ReferenceEquals(_terrainData, null))
                {
                    _terrainData = new TerrainData();
                    _terrainData.name = gameObject.name;
                }
                return _terrainData;
            }
            set { _terrainData = value; }
        }

        /// <summary>Height of the ground under the world position, relative to the terrain (as in Unity: add transform.position.y for world height).</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            Vector3 origin = transform.position;
            Vector3 size = terrainData.size;
            float u = size.x != 0f ? Mathf.Clamp01((worldPosition.x - origin.x) / size.x) : 0f;
            float v = size.z != 0f ? Mathf.Clamp01((worldPosition.z - origin.z) / size.z) : 0f;
            return terrainData.GetInterpolatedHeight(u, v);
        }
    }
}
