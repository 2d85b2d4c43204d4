// Stand-in for Unity's Renderer (engine replaced by a plain .NET stand-in): materials kept, nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool _enabled = true;
        private Material _sharedMaterial;
        private Material _instance;
        private int _instanceOwnerId;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return _instance ?? _sharedMaterial; }
            set
            {
                _sharedMaterial = value;
                _instance = null;
            }
        }

        /// <summary>This renderer's own copy of its shared material, made on first use as Unity does.</summary>
        public Material material
        {
            get
            {
                // A copy made by Instantiate carries the original's instance: it then makes its own from it.
                if (_instance == null || _instanceOwnerId != GetInstanceID())
                {
                    Material shared = _instance ?? _sharedMaterial;
                    _instance = new Material();
                    _instanceOwnerId = GetInstanceID();
                    _instance.name = (shared != null ? shared.name : gameObject.name) + " (Instance)";
                    _instance.mainTexture = shared != null ? shared.mainTexture : null;
                }
                return _instance;
            }
            set
            {
                _sharedMaterial = value;
                _instance = value;
                _instanceOwnerId = GetInstanceID();
            }
        }
    }
}
