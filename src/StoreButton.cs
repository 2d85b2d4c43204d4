/*
 * Drives one store entry for the building set in ID. Start points the icon at the parent content
 * and at the ScrollRect three levels up, and sets localized name and description keys from ID. It
 * shows charm for decoration IDs, then runs ReCalculate. While the button is enabled, each "Exp"
 * data change reruns ReCalculate. ReCalculate reads the count limit and unlock level for the
 * player's level, then shows price, stock, built count or unlock level by config group: 3, 4
 * (decorations with storage), or any other group capped by a count limit.
 */
using UnityEngine;
using UnityEngine.UI;
using JallaRio.Framework.Manager;

public class StoreButton : MonoBehaviour
{
	public Assets.Farm.Scripts.BuildingIconController icon;
	public Text Name;
	public Text Amount;
	public Text Price;
	public Image Currency;
	public Image Arrow;
	public Image NewTag;
	public Text Unlock;
	public Text Note;
	public Text CharmText;

	/// <summary>
	/// Must be set before Start, because Start builds localization keys and config lookups from it.
	/// </summary>
	public int ID;
	bool _isNew;

	// Use this for initialization
	void Start ()
	{
		// This relies on the prefab hierarchy: the parent is the scroll content and the
		// great-grandparent holds the ScrollRect, so reparenting breaks these lookups.
		icon.content = transform.parent.GetComponent<RectTransform> ();
		icon.sr = transform.parent.parent.parent.GetComponent<ScrollRect> ();

		Name.GetComponent<Language.LanguageText> ().SetText ("Name", "building_" + ID);
		Note.GetComponent<Language.LanguageText> ().SetText ("Description", "desc_building_" + ID);
		icon.ID = ID;

		// Only decoration IDs carry charm, and CharmText may be left unassigned.
		if (Assets.Farm.Scripts.Config.ConfigModel.DecorationsConfigs.ContainsKey (ID) && CharmText != null) {
			CharmText.text = Assets.Farm.Scripts.ValuesManager.GetDesCharm (ID).ToString ();
		}
		ReCalculate ();
	}

	void OnEnable ()
	{
		// Events only arrive while the button is enabled, and re-enabling does not recalculate by
		// itself.
		Assets.Farm.Scripts.Data.GameDataManager.OnDataChanged += OnLevelChanged;
	}

	void OnDisable ()
	{
		Assets.Farm.Scripts.Data.GameDataManager.OnDataChanged -= OnLevelChanged;
	}

	void OnLevelChanged (string propertyName)
	{
		if (propertyName == "Exp") {
			ReCalculate ();
		}
	}

	void SetCurrencyIcon ()
	{
		// This reads DecorationsConfigs, so it suits decoration IDs only. Currencies other than
		// Diamond and Money leave the current sprite unchanged.
		switch (Assets.Farm.Scripts.Config.ConfigModel.DecorationsConfigs [ID].Currency) {
		case CurrencyType.Diamond:
			Currency.sprite = PrefabManager.AbInstantiate<Sprite> ("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
			break;
		case CurrencyType.Money:
			Currency.sprite = PrefabManager.AbInstantiate<Sprite> ("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
			break;
		}
	}

	//获得解锁并且刷新
	void ReCalculate ()
	{
		int amount;
		int unlockLevel;
		// amount is the build limit at this level; the code treats an unlockLevel of 0 as
		// unlocked.
		Assets.Farm.Scripts.ValuesManager.GetBuildingLimit (ID, Assets.Farm.Scripts.Data.GameDataManager.GameData.Level, out amount, out unlockLevel);

		if (Assets.Farm.Scripts.Config.ConfigModel.BuildingConfigs [ID].Group == 3) {
			Amount.gameObject.SetActive (false);
			if (unlockLevel == 0) {
				// Group 3 is always priced at count 0, so its price does not grow with purchases.
				Price.text = Assets.Farm.Scripts.ValuesManager.GetBuildingPrice (ID, 0).ToString ();
				Price.gameObject.SetActive (true);
				Currency.gameObject.SetActive (true);
				Unlock.gameObject.SetActive (false);
				Note.gameObject.SetActive (true);
				Arrow.gameObject.SetActive (true);
				// Clearing IsNew on the shared config means later recalculations do not relight
				// the tag; it stays visible until HideNewTag.
				if (Assets.Farm.Scripts.Config.ConfigModel.BuildingConfigs [ID].IsNew) {
					NewTag.gameObject.SetActive (true);
					Assets.Farm.Scripts.Config.ConfigModel.BuildingConfigs [ID].IsNew = false;
				}
				icon.UnLock ();
			} else {
				icon.Lock ();
				icon.SetGrey (true);
				icon.Initialize ();
				Price.gameObject.SetActive (false);
				Currency.gameObject.SetActive (false);
				Arrow.gameObject.SetActive (false);
				Unlock.gameObject.SetActive (false);
				Note.gameObject.SetActive (false);
				Unlock.gameObject.SetActive (true);
				// The message shows the first level in the config's Unlock list with an empty
				// prefix.
				Unlock.GetComponent<Language.LanguageText> ().SetText ("UI", "UnlockTemplate", "{0}Unlock on level {1}", string.Empty, Assets.Farm.Scripts.Config.ConfigModel.BuildingConfigs [ID].Unlock [0]);
			}
		} else if (Assets.Farm.Scripts.Config.ConfigModel.BuildingConfigs [ID].Group == 4) {
			//装饰物
			if (unlockLevel == 0) {
				// No storage entry means the item is bought at a price based on how many are
				// built. A positive stock shows the stored count instead of a price, and a stock
				// of zero falls back to pricing.
				DecorationStorageData decorationBox = Assets.Farm.Scripts.Data.GameDataManager.GameData.DecorationStorage.Find ((d) => {
					return d.ID == ID;
				});
				if (decorationBox == null) {
					// cost is the number already built, or 0 when none is recorded, and is passed
					// to the price lookup.
					int cost = 0;
					if (Assets.Farm.Scripts.Data.GameDataManager.GameData.BuildingCount.ContainsKey (ID)) {
						cost = Assets.Farm.Scripts.Data.GameDataManager.GameData.BuildingCount [ID];
					}
					// The price's parent is re-enabled because the stocked branch may have hidden
					// it on an earlier pass.
					Price.transform.parent.gameObject.SetActive (true);
					Price.gameObject.SetActive (true);
					Currency.gameObject.SetActive (true);
					Price.text = Assets.Farm.Scripts.ValuesManager.GetBuildingPrice (ID, cost).ToString ();
					Amount.gameObject.SetActive (false);
					SetCurrencyIcon ();
				} else if (decorationBox.StorageCount > 0) {
					Price.transform.parent.gameObject.SetActive (false);
					Amount.gameObject.SetActive (true);
					Amount.text = decorationBox.StorageCount.ToString ();
				} else {
					int cost = 0;
					if (Assets.Farm.Scripts.Data.GameDataManager.GameData.BuildingCount.ContainsKey (ID)) {
						cost = Assets.Farm.Scripts.Data.GameDataManager.GameData.BuildingCount [ID];
					}
					Price.transform.parent.gameObject.SetActive (true);
					Price.text = Assets.Farm.Scripts.ValuesManager.GetBuildingPrice (ID, cost).ToString ();
					SetCurrencyIcon ();
					Price.gameObject.SetActive (true);
					Currency.gameObject.SetActive (true);
					Amount.gameObject.SetActive (false);
				}
				Unlock.gameObject.SetActive (false);
				Note.gameObject.SetActive (true);
				Arrow.gameObject.SetActive (true);
				if (Assets.Farm.Scripts.Config.ConfigModel.BuildingConfigs [ID].IsNew) {
					NewTag.gameObject.SetActive (true);
					Assets.Farm.Scripts.Config.ConfigModel.BuildingConfigs [ID].IsNew = false;
				}
				icon.UnLock ();
			} else {
				icon.Lock ();
				icon.SetGrey (true);
				icon.Initialize ();
				Price.gameObject.SetActive (false);
				Currency.gameObject.SetActive (false);
				Arrow.gameObject.SetActive (false);
				Note.gameObject.SetActive (false);
				Amount.gameObject.SetActive (false);
				Unlock.gameObject.SetActive (true);
				Unlock.GetComponent<Language.LanguageText> ().SetText ("UI", "UnlockTemplate", "{0}Unlock on level {1}", string.Empty, Assets.Farm.Scripts.Config.ConfigModel.BuildingConfigs [ID].Unlock [0]);

			}
		} else{
			// Other groups show built count over limit. For example, 2 built with a limit of 5
			// shows "2/5", priced at count 2.
			int cost = 0;
			if (Assets.Farm.Scripts.Data.GameDataManager.GameData.BuildingCount.ContainsKey (ID)) {
				cost = Assets.Farm.Scripts.Data.GameDataManager.GameData.BuildingCount [ID];
			}
			Amount.text = cost + "/" + amount;
			if (cost < amount) {
				Price.text = Assets.Farm.Scripts.ValuesManager.GetBuildingPrice (ID, cost).ToString ();
				Price.gameObject.SetActive (true);
				Currency.gameObject.SetActive (true);
				Unlock.gameObject.SetActive (false);
				Note.gameObject.SetActive (true);
				Amount.gameObject.SetActive (true);
				Amount.color = Color.white;
				Arrow.gameObject.SetActive (true);
				if (Assets.Farm.Scripts.Config.ConfigModel.BuildingConfigs [ID].IsNew) {
					NewTag.gameObject.SetActive (true);
					Assets.Farm.Scripts.Config.ConfigModel.BuildingConfigs [ID].IsNew = false;
				}
				icon.UnLock ();
			} else {
				Price.gameObject.SetActive (false);
				Currency.gameObject.SetActive (false);
				Arrow.gameObject.SetActive (false);
				// At the limit and still locked, the level shown comes from GetBuildingLimit
				// rather than from the config's Unlock list.
				if (unlockLevel != 0) {

					icon.Lock ();
					icon.SetGrey (true);
					icon.Initialize ();
					Unlock.gameObject.SetActive (true);
					Note.gameObject.SetActive (false);
					Amount.gameObject.SetActive (false);
					Unlock.GetComponent<Language.LanguageText> ().SetText ("UI", "UnlockTemplate", "{0}Unlock on level {1}", string.Empty, unlockLevel);

				} else {
					// Unlocked but capped: a nonzero limit locks the icon without greying it,
					// while a limit of 0 (shown as "0/0") greys it.
					if (amount != 0) {
						icon.Lock ();
						icon.SetGrey (false);
					} else {
						icon.Lock ();
						icon.SetGrey (true);
					}
					Unlock.gameObject.SetActive (false);
					Note.gameObject.SetActive (true);
					Amount.gameObject.SetActive (true);
					Amount.color = Color.gray;
				}

			
			}
		}
	}

	public void OnClick ()
	{
		
	}


	/// <summary>
	/// The tag is also shown by ReCalculate for new items; these let other code set it directly.
	/// </summary>
	public void ShowNewTag ()
	{
		NewTag.gameObject.SetActive (true);
	}

	public void HideNewTag ()
	{
		NewTag.gameObject.SetActive (false);
	}




}
