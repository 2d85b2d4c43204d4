// Stand-in for Unity's RaycastHit (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public struct RaycastHit
    {
        private Vector3 _point;
        private Vector3 _normal;
        private float _distance;
        private Collider _collider;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            _point = point;
            _normal = normal;
            _distance = distance;
            _collider = collider;
        }

        public Vector3 point { get { return _point; } set { _point = value; } }
        public Vector3 normal { get { return _normal; } set { _normal = value; } }
        public float distance { get { return _distance; } set { _distance = value; } }
        public Collider collider { get { return _collider; } }
        /// <summary>
        /// This always gives the collider's own transform, while Unity gives the attached
        /// Rigidbody's transform when there is one.
        /// </summary>
        public Transform transform { get { return _collider != null ? _collider.transform : null; } }
    }
}
