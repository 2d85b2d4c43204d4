/*
 * Displays one goods icon with a count: either the stock alone, or stock against a demanded amount
 * with a red outline when stock falls short.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts.Data;
using JallaRio.Framework.Manager;

public class GoodsIcon : MonoBehaviour {

	public int ID;
	public Image icon;
	public Text amount;
	public Text amount2;

	public void SetID(int id,int stock = 0){
		ID = id;
		icon.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon","goods_" + ID,"Icons/GoodsIcon/goods_" + ID);
        // A stock of zero means no value was passed, so the stored stock for ID is shown instead.
        if (stock != 0) {
            amount.text = stock + "";

        } else {
            amount.text = GameDataManager.GameData.GoodsStock[ID] + "";
        }
	}

	public void SetID(int id,int stock, int demanded){
		ID = id;
		icon.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon","goods_" + ID,"Icons/GoodsIcon/goods_" + ID);
		amount.text = stock + "";
		amount2.text = "/" + demanded;
		if (stock < demanded) {
			amount.GetComponent<Outline> ().effectColor = Color.red;
		} else {
			amount.GetComponent<Outline> ().effectColor = amount2.GetComponent<Outline> ().effectColor;
		}
	}
}
