// Stand-in for Unity's AnimatorStateInfo (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private string _name;
        private float _normalizedTime;
        private float _length;
        private float _speed;

        internal AnimatorStateInfo(string name, float normalizedTime, float length, float speed)
        {
            _name = name;
            _normalizedTime = normalizedTime;
            _length = length;
            _speed = speed;
        }

        /// <summary>Time in the state, in loops of its clip (grows past 1 once the clip has played through).</summary>
        public float normalizedTime { get { return _normalizedTime; } }
        public float length { get { return _length; } }
        public float speed { get { return _speed; } }

        public bool IsName(string name)
        {
            return _name != null && (name == _name || name == "Base Layer." + _name);
        }
    }
}
