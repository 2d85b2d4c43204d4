/*
 * Drives one row of the achievements list. Start looks up the row's child widgets by fixed path
 * and then calls Refresh. Refresh copies the achievement's progress, trophy levels and reward
 * amounts from AchievementManager into fields. It then shows a progress bar, a claim button or an
 * all-reached note. OnClick asks AchievementManager for the reward; on success it plays two
 * flying-icon animations and credits diamonds and experience using the amounts the last Refresh
 * stored, then refreshes again. Start must run before Refresh or WaitToGetReword, because both use
 * the widget references it sets.
 */
using DG.Tweening;
using JallaRio.Framework.Manager;
using Language;
using Assets.Farm.Scripts.Data;
using JallaRio.Manager;

using UnityEngine;
using UnityEngine.UI;

public class AchievementItemController : MonoBehaviour
{
    /// <summary>
    /// Local positions inside Panel where the diamond icon (TopRight) and the experience icon
    /// (TopMiddle) end their flight; z is 0 for both.
    /// </summary>
    public static readonly Vector3 TopRight = new Vector3(549f,261f);
    public static readonly Vector3 TopMiddle = new Vector3(-172f,319f);

    private Image _imageBar;
    private Image[] _imageTrophy;
    private GameObject _goExp;
    private GameObject _goDiamond;
    private Text _textExp;
    private Text _textDiamond;
    private Text _textTitle;
    private Text _textNote;
    private Text _textBar;
    private GameObject _goBtnReward;
    private GameObject _goBar;
    private GameObject _Icon;

    /// <summary>
    /// 成就ID
    /// </summary>
    public int AchievementId;

    public GameObject RewardPrefab;
    [HideInInspector]
    public Transform Panel;

    private int num;                //玩家数组中的最新达成值
    private int reachedLevel;       //奖杯等级
    private int rewardLevel;        //奖杯领取等级
    private int totalNum;           //达成值
    private int time;               //小目标 成交数
    private int reachedDiamond;     //升级获得钻石
    private int reachedExp;         //升级获得经验
    private int rewardDiamond;      //领取奖励 钻石
    private int rewardExp;          //领取奖励 经验

    /// <summary>
    /// 是否需要领取奖励
    /// </summary>
    public bool WaitToGetReword
    {
        // Pending state is read off the claim button, which Refresh activates only when
        // rewardLevel is below reachedLevel, so it is stale until Refresh has run; it also reads
        // false while this row or any parent is inactive.
        get { return _goBtnReward.activeInHierarchy; }
    }

    private void Start()
    {
        // Every path must exist in the row prefab; transform.Find returns null for a missing child
        // and the member access that follows then throws.
        _goBar = transform.Find("BarBtn").gameObject;
        _imageBar = transform.Find("BarBtn/BarImage").GetComponent<Image>();
        _imageTrophy = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            // Children are named Trophy1 to Trophy3, so index i holds Trophy(i+1); the trophy
            // loops in Refresh index this array up to reachedLevel, so reachedLevel must stay
            // within 0 to 3.
            _imageTrophy[i] = transform.Find("Trophy" + (i + 1)).GetComponent<Image>();
        }
        _goExp = transform.Find("Exp").gameObject;
        _goDiamond = transform.Find("Diamond").gameObject;
        _textExp = _goExp.transform.Find("Amount").GetComponent<Text>();
        _textDiamond = _goDiamond.transform.Find("Amount").GetComponent<Text>();
        _textTitle = transform.Find("Title").GetComponent<Text>();
        _textNote = transform.Find("Note").GetComponent<Text>();
        _textBar = _goBar.transform.Find("Text").GetComponent<Text>();
        _goBtnReward = transform.Find("btn_Reward").gameObject;
        _goBar = transform.Find("BarBtn").gameObject;

        Refresh();
    }

    public void Refresh()
    {
        AchievementManager.AchievementType type;
        // Every out field is overwritten on each call; OnClick relies on rewardExp, rewardDiamond
        // and rewardLevel still holding the values from the previous call.
        AchievementManager.GetAchievement(AchievementId,
            out type,
            out num,
            out reachedLevel,
            out rewardLevel,
            out totalNum,
            out time,
            out reachedDiamond,
            out reachedExp,
            out rewardDiamond,
            out rewardExp);

        // The icon is created once per row and reused by later refreshes; passing false to
        // SetParent keeps the prefab's local values before the y offset of -19 is applied.
        if (_Icon == null)
        {
            _Icon = PrefabManager.AbInstantiate<GameObject>("achievement", "Icon_" + AchievementId, "UI/achievement/Icon_" + AchievementId);
            _Icon.transform.SetParent(transform.Find("Icon"), false);
            _Icon.transform.localPosition = new Vector3(0, -19, 0);
        }

        _textTitle.GetComponent<LanguageText>().SetText("Achieve", "Achi.Title." + AchievementId, "Title");
        // When totalNum equals int.MaxValue this description is skipped, though the branches below
        // may still write the note.
        if (totalNum != int.MaxValue)
        {
            // A zero time picks the one-argument description; otherwise both totalNum and time are
            // formatted into it.
            if (time == 0)
            {
                _textNote.GetComponent<LanguageText>().SetText("Achieve", "Achi.Desc." + AchievementId, "Note{0}", totalNum);
            }
            else
            {
                _textNote.GetComponent<LanguageText>().SetText("Achieve", "Achi.Desc." + AchievementId, "Note{0}{1}", totalNum, time);
            }
        }

        // Three states: equal levels mean nothing to claim (either all three trophies are done, or
        // progress toward the next one is shown); rewardLevel below reachedLevel means a claim is
        // waiting; rewardLevel above reachedLevel matches neither branch and leaves the row as it
        // was.
        if (rewardLevel == reachedLevel)
        {
            if (reachedLevel == 3)
            {
                _textNote.GetComponent<LanguageText>().SetText("Achieve", "Achi.UI.ReachedAll", "Reached all achievements");
                _goBar.SetActive(false);
                _goDiamond.SetActive(false);
                _goExp.SetActive(false);
                _goBtnReward.SetActive(false);
            }
            else
            {
                if (time == 0)
                {
                    _textNote.GetComponent<LanguageText>().SetText("Achieve",
                        "Achi.Desc." + AchievementId, "Note{0}", totalNum);
                }
                else
                {
                    _textNote.GetComponent<LanguageText>().SetText("Achieve",
                        "Achi.Desc." + AchievementId, "Note{0}{1}", totalNum, time);
                }
                _goBtnReward.SetActive(false);
                _goBar.SetActive(true);
                _goDiamond.SetActive(true);
                _goExp.SetActive(true);
                // Example: num 40 and totalNum 100 show "40/100" with the bar 0.4 full; the float
                // cast keeps the division from truncating to 0.
                _textBar.text = num + "/" + totalNum;
                _imageBar.fillAmount = (float)num / totalNum;
                _textDiamond.text = reachedDiamond.ToString();
                _textExp.text = reachedExp.ToString();
                // Trophies below reachedLevel are fully opaque and the rest are faded to 0.3
                // alpha, so reachedLevel 1 lights only Trophy1.
                for (int i = reachedLevel; i < 3; i++)
                {
                    _imageTrophy[i].color = new Color(1, 1, 1, 0.3f);
                }
                for (int i = 0; i < reachedLevel; i++)
                {
                    _imageTrophy[i].color = new Color(1, 1, 1, 1);
                }
            }

        }
        else if (rewardLevel < reachedLevel)
        {
            // A claim is waiting: the bar is hidden in favour of the claim button, and the amounts
            // switch from the next-level values to rewardDiamond and rewardExp.
            _textNote.GetComponent<LanguageText>().SetText("Achieve", "Achi.UI.GetReward", "Congratulation");
            _textBar.GetComponent<LanguageText>().SetText("Achieve", "Achi.UI.BtnGet", "Reward");
            _goBar.SetActive(false);
            _goBtnReward.SetActive(true);

            _textDiamond.text = rewardDiamond.ToString();
            _textExp.text = rewardExp.ToString();
            for (int i = reachedLevel; i < 3; i++)
            {
                _imageTrophy[i].color = new Color(1, 1, 1, 0.3f);
            }
            for (int i = 0; i < reachedLevel; i++)
            {
                _imageTrophy[i].color = new Color(1, 1, 1, 1);
            }
        }
    }

    public void OnClick()
    {
        // Refresh runs whether or not the claim succeeds. The amounts and rewardLevel used here
        // still hold the values from before the claim, because the closing Refresh is what
        // replaces them.
        if (AchievementManager.Reward(AchievementId))
        {
            PlayGetRewardAnimation(transform, rewardExp, rewardDiamond);
            float delay = 1.8f;
            // The income tag is the AchievementId enum name joined to the pre-claim rewardLevel
            // with an underscore; an id with no enum member prints as its number. Diamonds and
            // experience both receive the same 1.8 second delay.
            GameDataManager.Income(
                CurrencyType.Diamond,
                rewardDiamond,
                IncomeReason.Achievement,
                ((AchievementId)AchievementId).ToString() + "_" + rewardLevel,
                delay);
            GameDataManager.AddExp(rewardExp, delay);
            AnalyticsManager.AchievementRewardEvent(rewardExp, rewardDiamond);
        }
        Refresh();
    }

    void PlayGetRewardAnimation(Transform parent, int expAmount, int diamondAmount)
    {
        // Builds a prefab instance showing the experience amount and flies it from the Exp widget
        // to TopMiddle, then does the same for diamonds, ending at TopRight.
        var flyExp = Instantiate(RewardPrefab);

        flyExp.transform.SetParent(parent, false);
        flyExp.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Exp", "Icons/GeneralIcon/Exp");
        flyExp.transform.GetChild(0).GetComponent<Text>().text = "+" + expAmount;
        // The instance is first parented under the row with worldPositionStays false and placed on
        // the Exp widget's anchored position. It is then reparented to Panel with its world
        // position kept, so it can travel outside the row.
        flyExp.transform.rectTransform().anchoredPosition = _goExp.transform.rectTransform().anchoredPosition;
        flyExp.transform.SetParent(Panel);
        // These tweens overlap through their delays, and each target is computed now from the
        // starting point. From a start of (100, 0) the icon reaches (80, 40) at 0.6 s and (100,
        // -40) at 1.2 s. It then shrinks to 0.6 while moving to TopMiddle, arriving at 2.7 s, when
        // it is destroyed.
        flyExp.transform.DOLocalMove(new Vector3(flyExp.transform.localPosition.x - 20, flyExp.transform.localPosition.y + 40), 0.6f);
        flyExp.transform.DOLocalMove(new Vector3(flyExp.transform.localPosition.x, flyExp.transform.localPosition.y - 40), 0.6f).SetDelay(0.6f);
        flyExp.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1.5f).SetDelay(1.2f);
        flyExp.transform.DOLocalMove(TopMiddle, 1.5f)
          .SetDelay(1.2f)
          .OnComplete(() =>
          {
              Destroy(flyExp);
          });


        // The diamond icon runs the same 2.7 second timeline, starting from the Diamond widget and
        // ending at TopRight, where it is destroyed.
        var flyDiamond = Instantiate(RewardPrefab);

        flyDiamond.transform.SetParent(parent, false);
        flyDiamond.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
        flyDiamond.transform.GetChild(0).GetComponent<Text>().text = "+" + diamondAmount;
        flyDiamond.transform.rectTransform().anchoredPosition = _goDiamond.transform.rectTransform().anchoredPosition;
        flyDiamond.transform.SetParent(Panel);
        flyDiamond.transform.DOLocalMove(
            new Vector3(flyExp.transform.localPosition.x + 20, flyExp.transform.localPosition.y + 40), 0.6f);
        flyDiamond.transform.DOLocalMove(new Vector3(flyExp.transform.localPosition.x, flyExp.transform.localPosition.y - 40), 0.6f).SetDelay(0.6f);
        flyDiamond.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1.5f).SetDelay(1.2f);
        flyDiamond.transform.DOLocalMove(TopRight, 1.5f)
            .SetDelay(1.2f).OnComplete(() =>
            {
                Destroy(flyDiamond);
            });
    }
}
