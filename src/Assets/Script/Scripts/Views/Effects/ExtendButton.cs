/*
 * Passes pointer down and up events to the Pressed and Released UnityEvents, so wired-up handlers
 * can react to press and release separately. Setting Interactable to false blocks both events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Assets.Farm.Scripts
{
    public class ExtendButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public UnityEvent Pressed;
        public UnityEvent Released;
        public bool Interactable = true;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!Interactable) return;
            if (Pressed != null)
            {
                Pressed.Invoke();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Interactable is checked again on release, so turning it off between press and
            // release means Released never fires.
            if (!Interactable) return;
            if (Released != null)
            {
                Released.Invoke();
            }
        }
    }
}
