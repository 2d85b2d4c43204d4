/*
 * Holds a reference to the ChatLine this message object belongs to.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JallaRio.Components
{
    public class ChatLineMessage : UIBehaviour
    {

        public ChatLine ChatLine;
    }

}
