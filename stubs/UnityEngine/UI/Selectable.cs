// Stand-in for Unity's UI Selectable (engine replaced by a plain .NET stand-in; no transitions are shown).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The base of the controls the player works: whether it takes input, and the graphic it tints.
    /// </summary>
    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        private bool _interactable = true;
        private Graphic _targetGraphic;
        private Transition _transition = Transition.ColorTint;

        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }

        /// <summary>
        /// The graphic the control tints; when none was set, the Graphic on the same object, as Unity's
        /// Awake picks it.
        /// </summary>
        public Graphic targetGraphic
        {
            get
            {
                if (_targetGraphic == null && gameObject != null)
                {
                    _targetGraphic = GetComponent<Graphic>();
                }
                return _targetGraphic;
            }
            set { _targetGraphic = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        public Transition transition
        {
            get { return _transition; }
            set { _transition = value; }
        }

        public virtual bool IsInteractable()
        {
            return _interactable;
        }
    }
}
