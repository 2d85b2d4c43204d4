/*
 * List entry for a recommended player: SetData fills name, avatar and optional level, and a click
 * opens the visitor scene for that player.
 */
using Assets.Farm.Scripts;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.Farm.Scripts.Controller;
using JallaRio.Framework;

namespace JallaRio.Controllers
{
    public class RecommendController : MonoBehaviour
    {
        private RecommendData _recommendData;

        public Text Name;
        public Text Level;
        public Image Avatar;
        public GameObject GoLevel;

        public void SetData(RecommendData rd)
        {
            _recommendData = rd;
            Name.text = rd.Name;
            Avatar.sprite = Global.GetAvatar(rd.Avatar);

            // The level badge appears only for a positive level; zero or below hides it.
            if (_recommendData.Level > 0)
            {
                Level.text = _recommendData.Level.ToString();
                GoLevel.SetActive(true);
            }
            else GoLevel.SetActive(false);
        }

        /// <summary>
        /// Requires SetData first. It passes VisitID and VisitName to the visitor scene and does
        /// nothing when Guid is null.
        /// </summary>
        public void OnClick()
        {
            if (_recommendData.Guid != null)
                Game.Current.SceneManager.NavigateTo("VisitorScene", true, new Dictionary<string, object>
                    {
                        { "VisitID", _recommendData.Guid },
						{ "VisitName",_recommendData.Name}
                    });
        }
    }
}
