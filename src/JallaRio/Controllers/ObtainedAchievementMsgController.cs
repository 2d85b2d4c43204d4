/*
 * Fills in and shows an achievement popup for one achievement level: it picks one of three trophy
 * images and sets a localized title and a description formatted with the level's count and, when
 * it is non-zero, its time.
 */
using Assets.Farm.Scripts.Config;
using Language;
using UnityEngine;
using UnityEngine.UI;

namespace JallaRio.Controllers
{
    public class ObtainedAchievementMsgController : MonoBehaviour
    {
        private GameObject[] _trophy = new GameObject[3];
        private Text _title;
        private Text _note;

        /// <summary>
        /// The child lookups run whenever init is false.
        /// </summary>
        private bool init;

        public void Show(int achieveID, int level)
        {
            if (!init)
            {
                for (int i = 0; i < 3; i++)
                {
                    _trophy[i] = transform.Find("Trophy/Trophy" + (i + 1)).gameObject;
                }
                _title = transform.Find("Title").GetComponent<Text>();
                _note = transform.Find("Note").GetComponent<Text>();
            }

            for (int i = 0; i < 3; i++)
            {
                // Levels 1 to 3 pick Trophy1 to Trophy3; level 2, for example, shows only Trophy2.
                // Any other level hides all three.
                if (i == level - 1)
                {
                    _trophy[i].SetActive(true);
                }
                else
                {
                    _trophy[i].SetActive(false);
                }
            }

            gameObject.SetActive(true);
            AchievementConfig config = Assets.Farm.Scripts.Config.ConfigModel.AchievementConfigs[achieveID];
            _title.GetComponent<LanguageText>().SetText("Achieve", "Achi.Title." + achieveID, "Title");
            // AchiLevel is indexed by level directly, not level - 1. A Time of 0 formats the note
            // with Num only, otherwise with both Num and Time.
            if (config.AchiLevel[level].Time == 0)
                _note.GetComponent<LanguageText>().SetText("Achieve", "Achi.Desc."+achieveID, "Note{0}", config.AchiLevel[level].Num);
            else
                _note.GetComponent<LanguageText>().SetText("Achieve", "Achi.Desc." + achieveID, "Note{0}", config.AchiLevel[level].Num, config.AchiLevel[level].Time);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
