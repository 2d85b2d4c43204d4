/*
 * Fills one clipboard entry with a building's localized name, icon and count; SetData expects a
 * ScrollRect three parents up and hands it, with its parent rect, to the icon controller.
 */
using Language;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Controller
{
    public class BuildingClipboardButton : MonoBehaviour
    {
        public Image Icon;

        public Text Amount;

        public Text Name;

        public EditBuildingIcon IconController;
        
        public void SetData(int buildingId, int amount)
        {
            Name.GetComponent<LanguageText>().SetText("Name", "building_" + buildingId, "Construction");

            IconController.SetIcon(buildingId,
                transform.parent.parent.parent.GetComponent<ScrollRect>(),
                transform.parent.rectTransform());

            Amount.text = amount.ToString();
        }
    }
}
