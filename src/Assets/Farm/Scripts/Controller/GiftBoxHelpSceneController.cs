/*
 * Help popup for the sign event: on activation it plays the bubble animation and fills its two
 * texts from the SignEventData parameter's description and how-to-play.
 */
using JallaRio.Framework.Controller;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Controller
{
    public class GiftBoxHelpSceneController : BaseSceneController
    {
        public Text ContentText1;
        public Text ContentText2;

        protected override void OnActivated()
        {
            var sign = GetParam<SignEventData>("SignEventData");
            var anim = transform.FindChild("Mask/Bubble").GetComponent<Animator>();
            if (anim != null)
            {
                anim.Play("shengdanshuoming");
            }

            // The parameter arrives from GiftBoxSceneController.OnHelpClick under the same key.
            ContentText1.text = sign.Description;
            ContentText2.text = sign.HowToPlay;

            base.OnActivated();
        }

        public void OnCloseClick()
        {
            Close(false);
        }
    }
}
