/*
 * Follows a building under construction by comparing its saved completion time with
 * GameDataManager.LoginServerTime. Start loads that time from the CreatingBuildings entry with
 * this object's BGid. When the time is reached, Update replaces the "Construction" child with a
 * completion marker and replays its Jump animation on a timer. A click on a finished building
 * plays Touch, and once that animation ends TouchToDestroy shows the real model and grants
 * experience. It also drops the save entry and then removes this component. A click before
 * completion opens the speed-up progress bar, and Complete moves the completion time to now so the
 * next Update finishes it.
 */
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Assets.Farm.Scripts.Data;
using UUNI.Utilities;

public class ConstructionController : MonoBehaviour
{
    private DateTime _completeTime;
    private string _bGid;
    private int _id;
    /// <summary>
    /// Starts true so Update does not swap the marker before Start has loaded _completeTime; it is
    /// set true again after the swap so the swap happens only once.
    /// </summary>
    private bool _reloading = true;
    private ConstructionState _state;
    private Animator _completedAnimator;
    private float _jumpTimeInterval;
    private CreatingBuldingData _creatingData;

    void Start()
    {
        var bp = transform.GetComponent<BuildingProperty>();
        _bGid = bp.BGid;
        _id = bp.Id;

        // First throws if no CreatingBuildings entry matches this BGid.
        _creatingData = GameDataManager.GameData.CreatingBuildings.First(c => c.BGid == _bGid);
        _completeTime = _creatingData.CTime;
        _reloading = false;
        _state = ConstructionState.Constructing;

        _jumpTimeInterval = 0.5f;
    }

    public void Click()
    {
        if (_completeTime <= GameDataManager.LoginServerTime) // click到要收取了
        {
            if (_completedAnimator != null)
            {
                _completedAnimator.Play("Touch");
            }
            _state = ConstructionState.ClickToDestroy;
        }
        else // 进入加速界面
        {
            var bc = ConfigModel.BuildingConfigs[_id];

            double diff = (_completeTime - GameDataManager.LoginServerTime).TotalSeconds;
            // Elapsed time is total build time minus remaining seconds, e.g. Time 60 with 20 s
            // left gives passedTime 40.
            float passedTime = bc.Time - float.Parse(diff.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            SectorMenuController.ShowProgressBar(bc.Time, passedTime,
                _id, 0, SpeedUpType.BuildingInShop);

            TouchController.Init.ChangeState(UIState.PopupBuildingMenu);

            Debugger.Debug(ConfigModel.BuildingConfigs[_id].Time.ToString());
            Debugger.Debug((_completeTime - GameDataManager.LoginServerTime).ToString());
        }
    }

    public void Complete()
    {
        _completeTime = GameDataManager.LoginServerTime;
        // The save entry gets the same time so the building stays complete after SaveData and
        // reload.
        _creatingData.CTime = GameDataManager.LoginServerTime;
        GameDataManager.SaveData();
    }

    private void TouchToDestroy()
    {
        Transform tr = transform.FindChild("Construction");
        Destroy(tr.gameObject);

        BuildingProperty bp = GetComponent<BuildingProperty>();
        transform.FindChild("ProducingList").gameObject.SetActive(true);
        transform.FindChild("Models").gameObject.SetActive(true);

        float _expDelay = CollectionUIAnimationController.PlayAddExpAnimation(transform.position,
                                                                              ConfigModel.BuildingConfigs[bp.Id].Exp);
        GameDataManager.AddExp(ConfigModel.BuildingConfigs[bp.Id].Exp, _expDelay);
        GameDataManager.GameData.CreatingBuildings.Remove(_creatingData);
        AnalyticsManager.CompleteBuildEvent(ConfigModel.BuildingConfigs[bp.Id].Exp);
        if (bp.Id == 16 && !GameDataManager.MyGameData.IsRateUs)
        {
            if (GameDataManager.MyGameData.PopupRateTime == DateTime.MinValue)
                JallaRio.Framework.Game.Current.SceneManager.Popup("RateUs");
        }
        // Adds up BuildingCount values whose key is a Factory-style config, e.g. counts {3: 2, 5:
        // 1} with both configs Factory give 3.
        var targetBuilds = GameDataManager.GameData.BuildingCount.Where(bc => ConfigModel.BuildingConfigs.Where(b => b.Value.MenuStyle == MenuStyle.Factory).Select(b => b.Key).Contains(bc.Key));
        int buildingCount = targetBuilds.Sum(bc => bc.Value);
        AchievementManager.Add(AchievementId.Predator, buildingCount);

        // Destroys only this component; the GameObject and its newly shown children remain.
        Destroy(this);
    }

    void Update()
    {
        // While the guide is running, any completion time still in the future is reset every frame
        // to server time plus config 14's build time.
        if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver)
        {
            if (_completeTime > GameDataManager.LoginServerTime)
            {
                _completeTime = GameDataManager.LoginServerTime.AddSeconds(
                    ConfigModel.BuildingConfigs[14].Time);
            }
        }

        if (!_reloading && _completeTime <= GameDataManager.LoginServerTime)
        {
            _reloading = true;

            Transform tr = transform.FindChild("Construction");
            if (tr != null)
            {
                Destroy(tr.gameObject);
            }

            GameObject go = PrefabManager.AbInstantiate<GameObject>("level1/buildingconstruct", "jianzaowancheng3",
                                                                    "BuildingConstruct/jianzaowancheng3");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.zero;
            go.name = "Construction";

            _completedAnimator = go.GetComponent<Animator>();

            _state = ConstructionState.Completed;
        }

        if (_state == ConstructionState.Completed)
        {
            // The first Jump plays about 0.5 s after completion and then every 10 s, using
            // unscaled time so timeScale does not affect it.
            if (_jumpTimeInterval > 0)
            {
                _jumpTimeInterval -= Time.unscaledDeltaTime;
            }
            else
            {
                _jumpTimeInterval = 10f;
                if (_completedAnimator != null)
                {
                    _completedAnimator.Play("Jump");
                }
            }
        }

        if (_state == ConstructionState.ClickToDestroy && _completedAnimator != null)
        {
            // Waits until the Touch clip on layer 0 has almost finished before finishing the
            // building; the state changes first so this branch does not run again before Destroy
            // takes effect.
            if (_completedAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.99f)
            {
                _state = ConstructionState.Completed; // 会有一个一次的闪烁 视觉上来说
                TouchToDestroy();
            }
        }
    }

    public bool IsComplete()
    {
        return _completeTime <= GameDataManager.LoginServerTime;
    }
}
