using Assets.Farm.Scripts.Helper;
using JallaRio.Controllers;
using JallaRio.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.PrivateChat
{
    /// <summary>
    /// One speech bubble of the open conversation: the player's own ("Me") or the other player's
    /// ("You"), with the speaker's avatar, or their Facebook picture once it is loaded.
    /// </summary>
    public class PrivateChatOwnAndYourItemController : MonoBehaviour
    {
        /// <summary>
        /// Set while the player's own Facebook picture is being fetched, so that it is asked for
        /// once; FacebookController clears it when the fetch fails.
        /// </summary>
        public static bool MyFacebookAvatarIsGet;

        public Text Content;
        public Image Avatar;
        public Image FacebookAvatar;

        [HideInInspector]
        public ChatSender Sender;

        public void SetContent(ChatContentData chat, ContactData contact)
        {
            Sender = chat.Sender;
            Content.text = chat.ChatContent;

            FacebookAvatar.gameObject.SetActive(false);
            Avatar.gameObject.SetActive(true);
            Avatar.sprite = Global.GetAvatar(contact.Avatar);
            if (contact.IsOnLine)
            {
                Avatar.UnGreyOut();
            }
            else
            {
                Avatar.GreyOut();
            }

            if (string.IsNullOrEmpty(contact.SocialId))
            {
                return;
            }
            if (ContactController.GetInstance().FacebookAvatarBuffer.getValue(contact.Guid) != null)
            {
                SetFacebookAvatar(contact.Guid);
            }
            else if (Sender == ChatSender.Me && !MyFacebookAvatarIsGet && FacebookController.Instance != null)
            {
                // The picture arrives with the GetFacebookAvatarSuccess event, whose handler calls
                // SetFacebookAvatar on the own bubbles. Another player's picture is fetched by
                // their contact list item.
                MyFacebookAvatarIsGet = true;
                FacebookController.Instance.GetFacebookAvatar(contact.Guid);
            }
        }

        /// <summary>
        /// Shows the Facebook picture held for this guid instead of the avatar; nothing changes
        /// while no picture is held.
        /// </summary>
        public void SetFacebookAvatar(string guid)
        {
            Sprite sprite = ContactController.GetInstance().FacebookAvatarBuffer.getValue(guid);
            if (sprite == null)
            {
                return;
            }
            FacebookAvatar.sprite = sprite;
            FacebookAvatar.gameObject.SetActive(true);
            Avatar.gameObject.SetActive(false);
        }
    }
}
