/*
 * Shows a charm total in a UI Text and counts it toward new values. OnEnable snaps start, end and
 * num to the accumulated total; in visitor mode it recounts buildings first and passes false.
 * ValueChanged, subscribed in Start and removed in OnDestroy, moves only the target, and only
 * outside visitor mode.
 */
using UnityEngine;
using UnityEngine.UI;
using Language;
public class CharmTextController : MonoBehaviour
{
    Text text;
    int num;
    int end;
    int start;

    void Start()
    {
        if (text == null)
        {
            text = transform.GetComponent<Text>();
        }

        Assets.Farm.Scripts.ValuesManager.CharmRefreshed += ValueChanged;
    }

    void OnEnable()
    {
        if (text == null)
        {
            text = transform.GetComponent<Text>();
        }
        if (Assets.Farm.Scripts.Data.GameDataManager.VisitorMode)
        {
            Assets.Farm.Scripts.Data.GameDataManager.CountBuilding(false);
            start = end = num = Assets.Farm.Scripts.ValuesManager.AccumAllCharm(false);
            text.text = num.ToString();
        }
        else
        {
            start = end = num = Assets.Farm.Scripts.ValuesManager.AccumAllCharm(true);
            text.text = num.ToString();
        }
    }

    void OnDestroy()
    {
       Assets.Farm.Scripts.ValuesManager.CharmRefreshed -= ValueChanged;
    }

    void ValueChanged(int value, float delay)
    {
        if (!Assets.Farm.Scripts.Data.GameDataManager.VisitorMode)
        { 
          end = value;
        }
    }

    void Update()
    {

        if (end > start)
        {
            // The step is 5% of the gap from the fixed start, so it stays constant. For example,
            // start 100 and end 200 step by ceil(5) = 5 for 20 frames. Ceil upward and Floor
            // downward keep each step at least 1, so the count never stalls.
            num += Mathf.CeilToInt((end - start) * 0.05f);
            if (num >= end)
            {
                num = start = end;

            }
            text.text = num.ToString();
        }
        else if (end < start)
        {
            num += Mathf.FloorToInt((end - start) * 0.05f);
            if (num <= end)
            {
                num = start = end;

            }
            text.text = num.ToString();
        }

    }
}
