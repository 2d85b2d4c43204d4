/*
 * Keeps a Text label in step with the player's Diamond or Money balance, chosen by the currency
 * field. Start subscribes to the matching GameDataManager change event and OnDestroy unsubscribes,
 * so currency must not change in between. OnEnable refreshes the label whenever the object is
 * shown again.
 */
using System;
using System.Collections;
using Assets.Farm.Scripts.Data;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;

public class MoneyDigital : MonoBehaviour
{
    public CurrencyType currency;
    private Text text;
    // Use this for initialization
    void Start()
    {
        // OnEnable runs before Start on the first activation, so both fetch the Text component if
        // it is still missing.
        if (text == null)
            text = GetComponent<Text>();
        // Any other currency value gets no subscription and leaves the text as it is.
        switch (currency)
        {
            case CurrencyType.Diamond:
                GameDataManager.DiamondChanged += ValueChanged;
                text.text = GameDataManager.MyGameData.Diamond.ToString();
                break;
            case CurrencyType.Money:
                GameDataManager.MoneyChanged += ValueChanged;
                text.text = GameDataManager.MyGameData.Money.ToString();
                break;
        }
    }

    void OnEnable()
    {
        if (text == null)
            text = GetComponent<Text>();
        switch (currency)
        {
            case CurrencyType.Diamond:
                text.text = GameDataManager.MyGameData.Diamond.ToString();
                break;
            case CurrencyType.Money:
                text.text = GameDataManager.MyGameData.Money.ToString();
                break;
        }
    }

    void OnDestroy()
    {
        switch (currency)
        {
            case CurrencyType.Diamond:
                GameDataManager.DiamondChanged -= ValueChanged;
                break;
            case CurrencyType.Money:
                GameDataManager.MoneyChanged -= ValueChanged;
                break;
        }
    }

    private void ValueChanged(int value, float delay)
    {
        // A delay within 0.1 of zero updates the label at once; otherwise the update waits in a
        // coroutine and is skipped while the object is inactive, since OnEnable reads the current
        // balance anyway.
        if (Math.Abs(delay) < 0.1f)
            text.text = value.ToString();
        else if (gameObject != null && gameObject.activeInHierarchy)
        {
            try
            {
                StartCoroutine(SetText(value, delay));
            }
            catch (Exception ex)
            {
                text.text = value.ToString();
                Debugger.Error(ex);
            }
        }
    }
    IEnumerator SetText(int value, float delay)
    {
        yield return new WaitForSeconds(delay);
        text.text = value.ToString();
    }
}
