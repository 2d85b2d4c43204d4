/*
 * Drives one row of the livestock shop list for the animal set in AnimalID. Start wires the icon
 * to its scroll view, sets the localized name and description keys, and draws the row. While the
 * object is enabled, the row redraws itself whenever GameDataManager reports an "Exp" change.
 * RefreshData chooses between a buyable state, a level-locked state and a full-or-no-pen state,
 * using the owned count, pen capacity and player level.
 */
namespace Assets.Farm.Scripts
{
    using Assets.Farm.Scripts.Config;
    using Assets.Farm.Scripts.Data;
    using Language;
    using UnityEngine;
    using UnityEngine.UI;

    public class AnimalUIController : MonoBehaviour
    {
        public int AnimalID;
        public Text Name;
        public Text Amount;
        public Text Price;
        public Image Currency;
        public Image Arrow;
        public Image NewTag;
        public AnimalIconController Icon;
        public Text Unlock;
        public Text Note;

        private int _currentAmount;

        // Use this for initialization
        private void Start()
        {
            //help unlock using
            Icon.content = transform.parent.GetComponent<RectTransform>();
            // The icon expects the row's parent to be the list content and a ScrollRect three
            // levels up; any other hierarchy leaves these references null.
            Icon.sr = transform.parent.parent.parent.GetComponent<ScrollRect>();
            
            Icon.AnimalID = AnimalID;
            Name.GetComponent<LanguageText>().SetText("Name", "Livestock_" + AnimalID);
            Note.GetComponent<LanguageText>().SetText("Description", "desc_Livestock_" + AnimalID);
            RefreshData();
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps a hidden or destroyed row from
        /// receiving data-change events.
        /// </summary>
        private void OnEnable()
        {
            GameDataManager.OnDataChanged += OnLevelChanged;
        }

        private void OnDisable()
        {
            GameDataManager.OnDataChanged -= OnLevelChanged;
        }

        private void OnLevelChanged(string propertyName)
        {
            if (propertyName == "Exp")
            {
                RefreshData();
            }
        }

        public void ShowNewImage()
        {
            NewTag.gameObject.SetActive(true);
        }

        public void HideNewImage()
        {
            NewTag.gameObject.SetActive(false);
        }

        public void RefreshData()
        {
            // Capacity is the number of pens of this animal's building type times one pen's
            // capacity, and it stays 0 when no pen is built. Example: 2 pens of capacity 5 with 3
            // animals owned shows "3/10" and the buy state.
            var capacity = 0;
            var buildingType = ConfigModel.LivestockConfigs[AnimalID].Building;
            if (GameDataManager.GameData.BuildingCount.ContainsKey(buildingType))
            {
                capacity = GameDataManager.GameData.BuildingCount[buildingType]*
                           ConfigModel.BuildingConfigs[buildingType].Capacity;
            }
            var currentAmount = GameDataManager.GetAnimalAmount(AnimalID);
            Amount.text = currentAmount + "/" + capacity;
            // With capacity 0 and no animals, 0 < 0 fails, so an unbuilt pen falls into the locked
            // branch.
            if (currentAmount < capacity)
            {
                Price.text = ValuesManager.GetAnimalPrice(AnimalID, currentAmount).ToString();
                Price.gameObject.SetActive(true);
                Currency.gameObject.SetActive(true);
                Amount.gameObject.SetActive(true);
                Amount.color = Color.white;
                Arrow.gameObject.SetActive(true);
                // IsNew is cleared in the shared config after its first showing, so later
                // refreshes leave the tag as it is; only HideNewImage turns it off.
                if (ConfigModel.LivestockConfigs[AnimalID].IsNew)
                {
                    NewTag.gameObject.SetActive(true);
                    ConfigModel.LivestockConfigs[AnimalID].IsNew = false;
                }
                Icon.UnLock();
                Note.gameObject.SetActive(true);
                Unlock.gameObject.SetActive(false);
            }
            else
            {
                Price.gameObject.SetActive(false);
                Currency.gameObject.SetActive(false);
                Arrow.gameObject.SetActive(false);
                Icon.Lock();

                // Unlock[0] is compared with the player's level. While it is higher, the row hides
                // the amount and note and shows the unlock-level text instead.
                if (ConfigModel.BuildingConfigs[buildingType].Unlock[0] > GameDataManager.GameData.Level)
                {
                    Icon.SetGrey(true);
                    Icon.Initialize();
                    Unlock.gameObject.SetActive(true);
                    Unlock.GetComponent<LanguageText>().SetText("UI", "UnlockTemplate", "{0}Unlock on level {1}",
                        string.Empty, ConfigModel.BuildingConfigs[buildingType].Unlock[0]);
                    
                    Note.gameObject.SetActive(false);

                    Amount.gameObject.SetActive(false);
                }
                else
                {
                    // The player's level is high enough here, so the icon is greyed only when no
                    // pen exists; a full pen keeps a normal icon with a grey amount.
                    if (capacity != 0)
                    {
                        Icon.SetGrey(false);
                    }
                    else
                    {
                        Icon.SetGrey(true);
                    }
                    
                    Unlock.gameObject.SetActive(false);
                    Note.gameObject.SetActive(true);
                    Amount.gameObject.SetActive(true);
                    Amount.color = Color.gray;
                }
            }
        }
    }
}
