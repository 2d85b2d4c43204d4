/*
 * Shows the player's level, experience as current/required text, and a fill bar. Start subscribes
 * to GameDataManager's ExpChanged and LevelChanged events and OnDestroy unsubscribes. In visitor
 * mode updates apply at once. Otherwise they wait for the delay passed with the event, and
 * experience updates also pulse the star icon.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Data;
using DG.Tweening;


/// <summary>
/// player status panel
/// </summary>
public class ExpPanel : MonoBehaviour
{
    public Text text_Level;
    public Text text_Exp;
    public Image Bar;
    public Image BlueStar;

    void Start()
    {
        GameDataManager.ExpChanged += ValueChanged;
        GameDataManager.LevelChanged += LevelChanged;
        text_Level.text = GameDataManager.MyGameData.Level.ToString();
        int levelExp = ValuesManager.GetLevelExp(GameDataManager.MyGameData.Level);
        text_Exp.text = GameDataManager.MyGameData.Exp + "/" + levelExp;
        // The fill is the fraction of the level's required experience, for example 30 of 120 gives
        // 0.25.
        Bar.fillAmount = ((float)GameDataManager.MyGameData.Exp / levelExp);
    }

    void OnDestroy()
    {
        GameDataManager.ExpChanged -= ValueChanged;
        GameDataManager.LevelChanged -= LevelChanged;
    }
    private void LevelChanged(int value, float delay)
    {
        if (!GameDataManager.VisitorMode)
        {
            // After the delay the level is read again from MyGameData, not taken from the event's
            // value.
            StartCoroutine(SetLevelText(value, delay));
        }
        else
        {
            text_Level.text = GameDataManager.MyGameData.Level.ToString();
        }
    }

    IEnumerator SetLevelText(int value, float delay)
    {
        yield return new WaitForSeconds(delay);

        text_Level.text = GameDataManager.MyGameData.Level.ToString();

    }

    void ValueChanged(int value, float delay)
    {
        if (GameDataManager.VisitorMode)
        {
            int levelExp = ValuesManager.GetLevelExp(GameDataManager.MyGameData.Level);
            text_Exp.text = value + "/" + levelExp;
            Bar.fillAmount = ((float)value / levelExp);
        }
        else
        {
            StartCoroutine(SetText(value, delay));
        }
    }

    IEnumerator SetText(int value, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The required experience is looked up after the delay, so when a level change arrives at
        // the same time the bar uses the new level's requirement.
        int levelExp = ValuesManager.GetLevelExp(GameDataManager.MyGameData.Level);
        text_Exp.text = value + "/" + levelExp;
        Bar.fillAmount = ((float)value / levelExp);
        // The star grows to 1.2 over 0.1 s, and a second tween delayed by 0.1 s brings it back to
        // 1.
        BlueStar.transform.DOScale(1.2f, 0.1f);
        BlueStar.transform.DOScale(1, 0.1f).SetDelay(0.1f);
    }

    void Update()
    {
    }


}
