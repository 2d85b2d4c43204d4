/*
 * Rating prompt screen: it records when it was shown and lets the player rate, close or contact
 * support, with the choices stored as flags on GameData.
 */
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using JallaRio.Framework;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;

namespace Assets.Farm.Scripts.Controller
{
    public class RateSceneController : BaseSceneController
    {

        /// <summary>
        /// The popup time is stamped before base activation runs.
        /// </summary>
        protected override void OnActivated()
        {
            GameDataManager.GameData.PopupRateTime = GameDataManager.LoginServerTime;
            base.OnActivated();
        }

        /// <summary>
        /// Marks the player as having rated before opening the store page and closing the screen.
        /// </summary>
        public void OnRateClick()
        {
            GameDataManager.GameData.IsRateUs = true;
            PackageManager.RateUs("com.melrarel.games.barnstory2");
            Close(true);
        }

        public void OnCloseClick()
        {
            Close(true);
        }

        /// <summary>
        /// Sets CancelRateUs but leaves the screen open. Placeholder {3} comes first in the
        /// subject, so it reads "[VIP]" or nothing, then the support text and
        /// shortId-platform-version.
        /// </summary>
        public void OnContactClick()
        {
            GameDataManager.GameData.CancelRateUs = true;
            PackageManager.ContactUs(GameDataManager.Email, string.Format("{3}Barn Story Support - {0}-{1}-{2}",
                                                                         GameDataManager.MyPlayerData.ShortId,
                                                                         PackageManager.GetPlatform(), Application.version,
                                                                         GameDataManager.Vip ? "[VIP]" : string.Empty), string.Empty);
        }
    }
}
