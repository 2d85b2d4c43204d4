/*
 * Displays a system message in private chat and sizes its layout element to the text's preferred
 * height.
 */
namespace Assets.Farm.PrivateChat
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class PrivateChatSystemItemController : MonoBehaviour
    {
        private Text _textSystemMsg;
        private LayoutElement _layout;

        public void SetContent(string msg)
        {
            this.InitParam();
            this.RefreshUi(msg);
        }

        /// <summary>
        /// Looks the components up on every SetContent call and throws if the Text or LayoutElement
        /// is missing from the same GameObject.
        /// </summary>
        private void InitParam()
        {
            this._textSystemMsg = base.GetComponent<Text>();
            this._layout = base.GetComponent<LayoutElement>();
            if ((this._textSystemMsg == null) || (this._layout == null))
            {
                throw new Exception("UI Component Is Missing");
            }
        }

        private void RefreshUi(string msg)
        {
            this._textSystemMsg.text = msg;
            // Setting minHeight from preferredHeight lets a layout group give the row enough room
            // for wrapped text.
            this._layout.minHeight = this._textSystemMsg.preferredHeight;
        }
    }
}
