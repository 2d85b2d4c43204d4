// Stand-in for Unity's Behaviour (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (ReferenceEquals(gameObject, null) || !gameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    Player.ActivateComponent(this);
                }
                else
                {
                    Player.DisableComponent(this, false);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && !ReferenceEquals(gameObject, null) && gameObject.activeInHierarchy; }
        }
    }
}
