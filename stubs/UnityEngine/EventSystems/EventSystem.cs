// Stand-in for Unity's EventSystem (engine replaced by a plain .NET stand-in; no input is read and nothing is raycast).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        private GameObject _currentSelected;

        /// <summary>
        /// The most recently enabled event system.
        /// </summary>
        public static EventSystem current
        {
            get { return _systems.Count > 0 ? _systems[_systems.Count - 1] : null; }
        }

        /// <summary>
        /// Stand-in only: what IsPointerOverGameObject answers, since nothing is raycast here. Tests set it.
        /// </summary>
        public static bool PointerOverGameObject { get; set; }

        public GameObject currentSelectedGameObject
        {
            get { return _currentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            _currentSelected = selected;
        }

        public bool IsPointerOverGameObject()
        {
            return PointerOverGameObject;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return PointerOverGameObject;
        }

        private void OnEnable()
        {
            _systems.Remove(this);
            _systems.Add(this);
        }

        private void OnDisable()
        {
            _systems.Remove(this);
        }
    }
}
