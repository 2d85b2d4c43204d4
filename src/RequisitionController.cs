/*
 * Fills one material row with its icon and the stock against the required amount, coloured red
 * with the ready mark hidden when stock falls short.
 */
using JallaRio.Framework.Manager;
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts.Data;

public class RequisitionController : MonoBehaviour
{
    private static readonly Color EnoughColor=new Color(120f/255f, 55f/255f, 40/255f);
    private static readonly Color NotEnoughColor=new Color(229/255f,0,0);
    public Image Ready;//是否齐全
    public Text AmountLeft;
    public Text AmountRight;
    public Image Icon;
    public int ID;
    public void SetID(int id,int requisition,int stock=0)
    {
        ID = id;
        Icon.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + ID, "Icons/GoodsIcon/goods_" + ID);

        // A stock of 0 is treated as not given and read again from GameData, which gives the same
        // display when the real stock is 0.
        if (stock==0)
        {
            stock = GameDataManager.GameData.GoodsStock[ID];
        }

        AmountLeft.text=stock.ToString();
        AmountRight.text="/" + requisition;
        // Example: stock 2 of 5 shows "2" in red with the ready mark hidden; stock 5 of 5 shows it
        // in the normal colour with the mark shown.
        if (stock<requisition)
        {
            AmountLeft.color = NotEnoughColor;
            Ready.gameObject.SetActive(false);
        }
        else
        {
            AmountLeft.color = EnoughColor;
            Ready.gameObject.SetActive(true);
        }
    }
}
