/*
 * Drives one fruit tree from planting to removal. Initialzie loads its FruitData and the
 * configured growth time, Plant or MatchState picks a stage from the elapsed time, and Update
 * advances that stage each frame until stage 4 shows the fruits. Havest, once every fruit is
 * picked, sends the tree back to regrowth or, after later harvests, to stage 5; there the help
 * calls request, give and confirm help through Gateway, and ConfirmHelp restarts growth. State,
 * HavestTimes and FruitCounts are written back into the shared FruitData on each change.
 * RemoveThisTreeData drops that data and the tile building, then plays a removal animation that
 * destroys the object.
 */
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using DG.Tweening;
using JallaRio;
using JallaRio.Controllers;
using JallaRio.Framework.Manager;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;

namespace Assets.Farm.Scripts.Controller
{
    public class FruitTreeController : MonoBehaviour
    {
        /// <summary>
        /// Seconds left before the next jump effect in visitor mode; the first jump comes after one
        /// second, later ones after a random 1.2 to 1.8 seconds set in Update.
        /// </summary>
        private float _jumpInterval = 1f;
        /// <summary>
        /// Total growth seconds from the goods config; every stage threshold in MatchState and
        /// Update is a fraction of it.
        /// </summary>
        [HideInInspector] public float Time;
        /// <summary>
        /// Seconds of growth so far; Update adds unscaled frame time, so changing the time scale
        /// does not slow or stop growth.
        /// </summary>
        [HideInInspector] public float ElapsedTime;

        public bool Removing { get; private set; }
        /// <summary>
        /// Stage value: 1 to 3 grow, 4 shows fruits and is the only stage Havest accepts, 5 shows
        /// the State_5 model; Update does not advance 0 or 4.
        /// </summary>
        [HideInInspector] public int State;
        [HideInInspector] public int FruitId;
        /// <summary>
        /// While true, RemoveThisTreeData first deletes the server help request, and in visitor
        /// mode Update makes the building jump.
        /// </summary>
        [HideInInspector] public bool NeedHelp;
        /// <summary>
        /// Set when help has been given or a helper is shown; ConfirmHelp clears it once the server
        /// deletes the request.
        /// </summary>
        [HideInInspector] public bool HelpConfirm;
        /// <summary>
        /// Completed harvests; it picks the fruit count from HarvestAmount, caps how many fruit
        /// objects ShowFruits may show, and decides whether stages 2 and 3 use their own model or
        /// the ripe one.
        /// </summary>
        [HideInInspector] public int HavestTimes;
        [HideInInspector] public BuildingProperty TreeBuildingProperty;

        private FruitData _data;
        private GameObject _helpTagGameObject;
        private GameObject _helperUiGameObject;
        private Transform _uiParenTransform;
        /// <summary>
        /// _lock guards SetTagState and _confirmLock guards ConfirmHelp against repeat server
        /// calls; each is cleared only when its call returns ErrorCode 1.
        /// </summary>
        private bool _lock;
        private bool _confirmLock;
        /// <summary>
        /// Fruit objects under Models/State_4/Fruits, indexed like FruitCounts, so FruitCounts may
        /// not be longer than this list when fruits are synced or shown.
        /// </summary>
        public List<GameObject> Fruits = new List<GameObject>();

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="data">果树数据</param>
        public void Initialzie(FruitData data)
        {
            // Time must be read from config before Plant or MatchState run, since every stage
            // threshold derives from it; this method itself chooses no model and shows no fruit.
            _data = data;
            FruitId = data.Id;
            State = data.State;
            HavestTimes = data.HavestTimes;
            Time = ConfigModel.GoodsConfigs[FruitId].Time;

            //水果数量为空 或者 水果数量列表长度小于1 设置水果列表
            if (_data.FruitCounts == null || _data.FruitCounts.Count < 1)
            {
                // Trees saved without fruit data get a list of ones sized for their current
                // harvest count.
                SetFruitCount();
            }
            //修正果树数据错误
            FixFruitDateError(_data);

            TreeBuildingProperty = GetComponent<BuildingProperty>();

            // Hides all fruit objects, so fruits appear only once a later call reaches stage 4.
            InitalizeFruits();

            // Parent for the helper name UI built in SetHelperUi, which therefore needs Initialzie
            // to have run.
            _uiParenTransform = transform.root.FindChild("PlaySceneUi/OwnerUi/CollectionUI");
        }

        /// <summary>
        /// 修正果树成熟了但是还需要帮助的错误
        /// </summary>
        /// <param name="data"></param>
        private void FixFruitDateError(FruitData data)
        {
            // A ripe tree whose list holds no 1 would have nothing left to pick; rebuilding gives
            // the full count again, so stage 4 with [0,0] becomes all ones.
            if (data.State == 4 && _data.FruitCounts != null)
            {
                if (!_data.FruitCounts.Any(f => f.Equals(1)))
                {
                    SetFruitCount();
                }
            }
        }

        /// <summary>
        /// 种植果树
        /// </summary>
        /// <param name="elapsed">已经过的时间</param>
        public void Plant(float elapsed = 0f)
        {
            // An elapsed value above zero resumes a tree already growing and keeps its stored
            // start and completion times; zero or less starts a new cycle.
            ElapsedTime = elapsed;

            if (elapsed <= 0f)
            {
                // Start and completion are stamped from the login server time: with Time 3600,
                // CTime lands one hour after it.
                _data.STime = GameDataManager.LoginServerTime;
                _data.CTime = GameDataManager.LoginServerTime.AddSeconds(Time);
            }

            //设置模型状态
            MatchState();
        }

        /// <summary>
        /// 加速成熟
        /// </summary>
        public void SpeedUp()
        {
            // State is left as is; Update then steps one stage per frame, so a tree at stage 1
            // reaches 2, 3 and 4 on three successive frames.
            ElapsedTime = Time;
        }

        /// <summary>
        /// 设置果树模型状态
        /// </summary>
        public void MatchState()
        {
            // First cycle has four stages. With Time 100, elapsed 10 gives 1, 30 gives 2, 60 gives
            // 3, and 100 or more gives 4.
            if (HavestTimes < 1)
            {
                if (ElapsedTime < Time * 0.25f)
                {
                    State = 1;
                }
                else if (ElapsedTime < Time * 0.5f)
                {
                    State = 2;
                }
                else if (ElapsedTime < Time)
                {
                    State = 3;
                }
                else
                {
                    State = 4;
                    // Reaching ripeness rebuilds FruitCounts as all ones, dropping any earlier
                    // picked flags, before the fruits are shown.
                    SetFruitCount();
                    ShowFruits(HavestTimes, _data.FruitCounts);
                }
                _data.State = State;
                ChangeModel(State);
            }
            else
            {
                // After a harvest stage 1 is skipped: with Time 100, elapsed 0 to 49 gives 2 and
                // 50 to 99 gives 3.
                if (ElapsedTime < Time * 0.5f)
                {
                    State = 2;
                }
                else if (ElapsedTime < Time)
                {
                    State = 3;
                }
                else
                {
                    State = 4;
                    SetFruitCount();
                    ShowFruits(HavestTimes, _data.FruitCounts);
                }
                _data.State = State;
                ChangeModel(State);
            }
        }

        /// <summary>
        /// 从数据集合中於移除果树数据
        /// 会把树底的建筑数据从建筑数据集合中移除
        /// 移除特效
        /// </summary>
        public void RemoveThisTreeData()
        {
            // The help request is deleted first; only a reply with ErrorCode 1 and an empty
            // FailedList clears NeedHelp and re-enters this method to remove the tree, and any
            // other reply leaves it in place.
            if (NeedHelp)
            {
                var b = new string[] { _data.BGid };
                Gateway.DeleteHelp(b, (ret) =>
                {
                    if (ret.ErrorCode == 1 && ret.State.FailedList.Count == 0)
                    {
                        Debugger.Debug("delete help success !");
                        NeedHelp = false;
                        RemoveThisTreeData();
                    }
                });
            }
            else
            {
                // Drops the tree data and the building with the same BGid from the game data, then
                // frees the tiles that building held.
                GameDataManager.GameData.FruitTrees.Remove(_data);
                var _buildingData = GameDataManager.GameData.Buildings.Find(b => b.Gid == _data.BGid);
                if (_buildingData == null)
                {
                    Debugger.Error("don't have this tree building");
                }
                else
                {
                    GameDataManager.GameData.Buildings.Remove(_buildingData);
                }
                TreeBuildingProperty.RemoveBuildingFromTiles();

                gameObject.layer = 0;//防止重复操作
                transform.Find("Models/State_5").gameObject.layer = 0;//防止重复操作
                // The removal animation destroys this object when it ends.
                RemovePlantEffects();
            }
        }

        /// <summary>
        /// Used by ChangeModel to show fruits at stage 4 and by SetFlowerVisable to hide them; a
        /// missing Fruits child is only logged with the fruit id.
        /// </summary>
        private void SetFruitsVisable(bool visable)
        {
            var models = transform.Find("Models");
            var lastModel = models.Find("State_4");
            var fruits = lastModel.FindChild("Fruits");
            if (fruits != null)
            {
                if (fruits.gameObject.activeInHierarchy != visable)
                {
                    fruits.gameObject.SetActive(visable);
                }
            }
            else
            {
                Debugger.Error("果树{0}缺少组件 Models/State_4/Fruits", FruitId);
            }
        }

        /// <summary>
        /// Showing the hua object also hides the fruits, so the ripe model reused during regrowth
        /// never shows both.
        /// </summary>
        private void SetFlowerVisable(bool visable)
        {
            var models = transform.Find("Models");
            var lastModel = models.Find("State_4");
            var go = lastModel.FindChild("hua");
            if (go != null)
            {
                go.gameObject.SetActive(visable);
            }
            else
            {
                Debugger.Error("果树{0}缺少组件 Models/State_4/hua", FruitId);
            }

            if (visable)
            {
                SetFruitsVisable(false);
            }
        }

        /// <summary>
        /// Leaves only State_&lt;state&gt; active among State_1 to State_5; a value outside 1 to 5,
        /// such as 0, hides all five. All five children must exist.
        /// </summary>
        private void SetState(int state)
        {
            var models = transform.Find("Models");
            for (int i = 1; i <= 5; i++)
            {
                if (state == i && !models.Find("State_" + i).gameObject.activeInHierarchy)
                {
                    models.Find("State_" + i).gameObject.SetActive(true);
                }
                else if (state != i && models.Find("State_" + i).gameObject.activeInHierarchy)
                {
                    models.Find("State_" + i).gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 改变果树模型
        /// </summary>
        public void ChangeModel(int state)
        {
            // In the first cycle each stage has its own model; after a harvest, stages 2 and 3
            // reuse State_4, bare for 2 and with hua for 3, while other stages use their own.
            if (HavestTimes == 0)
            {
                SetState(state);
            }
            else if (state == 2 || state == 3)
            {
                SetState(4);
                SetFlowerVisable(state == 3);
            }
            else
            {
                SetState(state);
            }

            // At stage 4 the Fruits group shows and hua hides; which single fruits appear is set
            // by ShowFruits.
            if (state == 4)
            {
                SetFruitsVisable(true);
                SetFlowerVisable(false);
            }
        }

        /// <summary>
        /// 收获果树
        /// </summary>
        public int Havest()
        {
            // Returns -1 if not ripe, -2 if HavestTimes is above 3, and FruitId otherwise, even
            // when fruits remain and _havest changes nothing.
            if (State == 4)
            {
                if (HavestTimes > 3)
                {
                    return -2;
                }

                // HavestTimes before the call picks the next stage: 0 or 1 regrow from stage 2, 2
                // goes to stage 5 where HelpPlantTree can act, and 3 goes to stage 5 and saves.
                // Example: HavestTimes 1 with every fruit picked ends as HavestTimes 2 at stage 2.
                switch (HavestTimes)
                {
                    case 0:
                    case 1:
                        _havest(2);
                        break;

                    case 2:
                        _havest(5);
                        break;

                    case 3:
                        _havest(5, true);
                        break;
                }
            }
            else
            {
                return -1;
            }

            return FruitId;
        }

        /// <summary>
        /// 实际收获的方法
        /// </summary>
        /// <param name="state"></param>
        /// <param name="upload"></param>
        private void _havest(int state, bool upload = false)
        {
            //同步水果状态
            MatchFruitIsActive();

            // MatchFruitIsActive has just copied which fruit objects are still visible into
            // FruitCounts; the stage changes only when that sum is 0, otherwise this call does
            // nothing.
            if (SumFruitsCount(HavestTimes) < 1)
            {
                State = state;
                HavestTimes++;
                // For stage 2, Plant restarts the timers with zero elapsed, and MatchState lands
                // on 2 because HavestTimes is now at least 1; stage 5 only switches the model.
                if (state < 5)
                {
                    Plant();
                }
                else
                {
                    ChangeModel(State);
                }
                _data.State = State;
                _data.HavestTimes = HavestTimes;

                if (upload)
                {
                    // Only the HavestTimes 3 harvest passes upload, so it alone saves here.
                    GameDataManager.SaveData(false, null, true, true);
                }
            }
        }

        /// <summary>
        /// 添加需要帮助的特效
        /// </summary>
        public void SetHelpTagProperty()
        {
            // Restores the help marker without a server call; the tag object is created once and
            // reused.
            NeedHelp = true;
            if (_helpTagGameObject == null)
            {
                _helpTagGameObject = PrefabManager.AbInstantiate<GameObject>("Prefabs/HelpTag", "HelpTag", "Prefabs/HelpTag");
                _helpTagGameObject.transform.SetParent(transform, false);
                _helpTagGameObject.transform.localPosition = new Vector3(1f, 0f, 1f);
            }
        }

        /// <summary>
        /// 设置帮助人Ui
        /// </summary>
        /// <param name="helperName"></param>
        public void SetHelperUi(string helperName)
        {
            // HelpConfirm is set in every mode, but the name UI is built only outside visitor
            // mode, once, under the collection UI and following this tree.
            HelpConfirm = true;
            if (!GameDataManager.VisitorMode)
            {
                if (_helperUiGameObject == null)
                {
                    _helperUiGameObject = PrefabManager.AbInstantiate<GameObject>("Prefabs/HelperInfo", "HelperInfo", "Prefabs/HelperInfo");
                    _helperUiGameObject.transform.SetParent(_uiParenTransform, false);
                    _helperUiGameObject.transform.localPosition = Vector3.zero;
                    _helperUiGameObject.GetComponent<UIFollowController>().Initialize(transform);
                    _helperUiGameObject.GetComponentInChildren<Text>().text = helperName;
                }
            }
        }

        /// <summary>
        /// 设置需要帮助状态
        /// </summary>
        public void SetTagState()
        {
            // Asks the server to post a help request for this tree's building; on ErrorCode 1 it
            // sets NeedHelp and creates the tag once, while other replies are only logged.
            if (!_lock)
            {
                _lock = true;
                Debugger.Debug("Set Tag");
                var b = new String[] { _data.BGid };
                Gateway.NeedHelp(b, (ret) =>
                {
                    if (ret.ErrorCode == 1)
                    {
                        Debugger.Debug("Set need help tag success!");
                        _lock = false;
                        NeedHelp = true;
                        if (_helpTagGameObject == null)
                        {
                            _helpTagGameObject = PrefabManager.AbInstantiate<GameObject>("Prefabs/HelpTag", "HelpTag", "Prefabs/HelpTag");
                            _helpTagGameObject.transform.SetParent(transform, false);
                            _helpTagGameObject.transform.localPosition = new Vector3(1f, 0f, 1f);
                        }
                    }
                    else
                    {
                        Debugger.Debug("Set need help tag failed by " + ret.ErrorCode.Translate());
                    }
                });
            }
        }

        /// <summary>
        ///帮助种树
        /// </summary>
        public void HelpPlantTree()
        {
            // Nothing happens without a help tag.
            if (_helpTagGameObject == null)
            {
                return;
            }
            //果树已经成熟可以再种一次
            //产品要求先帮忙种 才能加经验
            if (State == 5 && HavestTimes == 3 && _helpTagGameObject.activeInHierarchy)
            {
                // Help counts only at stage 5 with HavestTimes 3 and the tag showing; NeedHelp is
                // cleared before the reply, so the visitor jump effect stops at once.
                NeedHelp = false;

                var b = new string[] { _data.BGid };

                Gateway.GiveHelp(GameDataManager.GameData.DataId, b, (ret) =>
                {
                    if (ret.ErrorCode == 1)
                    {
                        Debugger.Debug("Give help success");
                        HelpConfirm = true;
                        if (_helpTagGameObject != null)
                        {
                            _helpTagGameObject.SetActive(false);
                        }

                        // The exp reward is the Exp of the goods entry named by this building's
                        // CleanTool, looked up through the building config.
                        var exp = ConfigModel.GoodsConfigs[ConfigModel.BuildingConfigs[TreeBuildingProperty.Id].CleanTool].Exp;
                        GameDataManager.AddExp(exp);
                        CollectionUIAnimationController.PlayGiftCollectionExpAnimation(transform.position, exp);
                        FriendsUiController.FriendsDataChanged = true;
                    }
                    else
                    {
                        Debugger.Debug("Give help  failed by " + ret.ErrorCode.Translate());
                    }
                });
            }
        }

        /// <summary>
        /// 确认帮忙
        /// </summary>
        public void ConfirmHelp()
        {
            if (!_confirmLock)
            {
                _confirmLock = true;
                string[] b = { _data.BGid };
                Gateway.DeleteHelp(b, (o) =>
                {
                    if (o.ErrorCode == 1)
                    {
                        _confirmLock = false;
                        if (o.State.FailedList.Count == 0)
                        {
                            Debugger.Debug("Delete help success");
                            HelpConfirm = false;
                            Destroy(_helperUiGameObject);
                            // Stage 2 plus Plant with zero elapsed restarts growth from the login
                            // time; HavestTimes stays 3, so the next ripe harvest takes the
                            // HavestTimes 3 path.
                            State = 2;
                            Plant();
                            GameDataManager.SaveData(false, null, true, true);
                        }
                        else
                        {
                            // With some entries failed, HelpConfirm and the helper UI stay and the
                            // failures are only logged.
                            foreach (var bgid in o.State.FailedList)
                            {
                                Debugger.Debug("failed uids" + bgid);
                            }
                        }
                    }
                    else
                    {
                        Debugger.Debug("Delete help failed by " + o.ErrorCode.Translate());
                    }
                });
            }
        }

        /// <summary>
        /// 设置果实列表
        /// </summary>
        private void SetFruitCount()
        {
            // Ends with one 1 per fruit from HarvestAmount at the current harvest count:
            // HarvestAmount [2,3,4,4] with HavestTimes 1 gives [1,1,1]. An empty HarvestAmount
            // leaves FruitCounts unchanged.
            for (int i = 0; i < ConfigModel.GoodsConfigs[FruitId].HarvestAmount.Count; i++)
            {
                _data.FruitCounts = new List<int>();
                for (int j = 0; j < ConfigModel.GoodsConfigs[FruitId].HarvestAmount[_data.HavestTimes]; j++)
                {
                    _data.FruitCounts.Add(1);
                }
            }
        }

        /// <summary>
        /// 同步激活状态(水果)
        /// </summary>
        private void MatchFruitIsActive()
        {
            // Visible fruit objects become 1 and hidden ones 0, so picks made on the objects reach
            // the data before SumFruitsCount reads it.
            for (int i = 0; i < _data.FruitCounts.Count; i++)
            {
                if (Fruits[i].activeInHierarchy)
                {
                    _data.FruitCounts[i] = 1;
                }
                else
                {
                    _data.FruitCounts[i] = 0;
                }
            }
        }

        /// <summary>
        /// 获取果实列表中数值1的计数
        /// </summary>
        /// <param name="havestTimes">收获次数</param>
        /// <returns></returns>
        private int SumFruitsCount(int havestTimes)
        {
            // Entries are 0 or 1, so the sum is the number of fruits left.
            var count = 0;
            for (int i = 0; i < _data.FruitCounts.Count; i++)
            {
                count += _data.FruitCounts[i];
            }
            return count;
        }

        /// <summary>
        /// 初始化水果物体对象
        /// </summary>
        private void InitalizeFruits()
        {
            // The list is appended to, not cleared, and needs at least four children under
            // Models/State_4/Fruits.
            if (Fruits == null)
            {
                Fruits = new List<GameObject>();
            }

            //水果物体对象
            for (int i = 0; i < 4; i++)
            {
                var go = transform.FindChild("Models/State_4/Fruits").GetChild(i).gameObject;
                Fruits.Add(go);
            }
            //默认没有水果显示
            for (int i = 0; i < Fruits.Count; i++)
            {
                Fruits[i].SetActive(false);
            }
        }

        private bool IsState(Animator animator, string stateName)
        {
            return animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
        }

        /// <summary>
        /// 根据状态显示水果
        /// 果树成熟后调用
        /// </summary>
        /// <param name="havestTimes"></param>
        /// <param name="fruitCountlist"></param>
        public void ShowFruits(int havestTimes, List<int> fruitCountlist)
        {
            // Entries of 1 show their fruit and 0 hide it, capped by the HavestTimes field: in the
            // first cycle only indexes 0 and 1 can show, after one harvest 0 to 2, after two or
            // three any. Example: HavestTimes 0 with [1,1,1] shows fruits 0 and 1 and hides 2;
            // other HavestTimes values change nothing.
            switch (HavestTimes)
            {
                case 0:
                    for (int i = 0; i < fruitCountlist.Count; i++)
                    {
                        if (i < 2)
                        {
                            if (fruitCountlist[i] == 1)
                            {
                                if (!Fruits[i].activeInHierarchy)
                                {
                                    Fruits[i].SetActive(true);
                                }
                            }
                            else
                            {
                                if (Fruits[i].activeInHierarchy)
                                {
                                    Fruits[i].SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            if (Fruits[i].activeInHierarchy)
                            {
                                Fruits[i].SetActive(false);
                            }
                        }
                    }
                    break;

                case 1:
                    for (int i = 0; i < fruitCountlist.Count; i++)
                    {
                        if (i < 3)
                        {
                            if (fruitCountlist[i] == 1)
                            {
                                if (!Fruits[i].activeInHierarchy)
                                {
                                    Fruits[i].SetActive(true);
                                }
                            }
                            else
                            {
                                if (Fruits[i].activeInHierarchy)
                                {
                                    Fruits[i].SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            if (Fruits[i].activeInHierarchy)
                            {
                                Fruits[i].SetActive(false);
                            }
                        }
                    }

                    break;

                case 2:
                    for (int i = 0; i < fruitCountlist.Count; i++)
                    {
                        if (fruitCountlist[i] == 1)
                        {
                            if (!Fruits[i].activeInHierarchy)
                            {
                                Fruits[i].SetActive(true);
                            }
                        }
                        else
                        {
                            if (Fruits[i].activeInHierarchy)
                            {
                                Fruits[i].SetActive(false);
                            }
                        }
                    }
                    break;

                case 3:
                    for (int i = 0; i < fruitCountlist.Count; i++)
                    {
                        if (fruitCountlist[i] == 1)
                        {
                            if (!Fruits[i].activeInHierarchy)
                            {
                                Fruits[i].SetActive(true);
                            }
                        }
                        else
                        {
                            if (Fruits[i].activeInHierarchy)
                            {
                                Fruits[i].SetActive(false);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 果树被移除的特效
        /// </summary>
        private void RemovePlantEffects()
        {
            GameObject particle;
            // Without the State_5 shu model the object is destroyed with no animation.
            var lastStateTree = transform.FindChild("Models/State_5/shu");

            if (lastStateTree == null)
            {
                Destroy(gameObject);
                return;
            }

            // Removing is set before any animation starts; from here only the two CleanTool ids
            // handled below lead to destruction.
            Removing = true;
            //是铲子
            if (ConfigModel.BuildingConfigs[TreeBuildingProperty.Id].CleanTool == 110)
            {
                particle = transform.FindChild("Models/State_5/Smoke").gameObject;
                if (particle == null)
                {
                    Destroy(gameObject);
                    return;
                }
                // Rocks the shu model back and forth and tips it to 89 degrees over 1.5 seconds,
                // then shows Smoke and destroys the object when a one second scale tween on shu
                // completes.
                var seq = DOTween.Sequence();
                seq.Append(lastStateTree.DOLocalRotate(new Vector3(6.5f, 0f, 0f), .4f));
                seq.Append(lastStateTree.DOLocalRotate(new Vector3(0, 0, 0), .2f));
                seq.Append(lastStateTree.DOLocalRotate(new Vector3(-5.5f, 0f, 0f), .4f));
                seq.Append(lastStateTree.DOLocalRotate(new Vector3(1f, 0, 0), .2f));
                seq.Append(lastStateTree.DOLocalRotate(new Vector3(89f, 0, 0), .3f));
                seq.AppendCallback(() =>
                {
                    if (particle != null)
                    {
                        particle.SetActive(true);
                    }
                    lastStateTree.DOScale(Vector3.one, 1).OnComplete(() =>
                    {
                        Destroy(gameObject);
                    });
                });
            }
            else if (ConfigModel.BuildingConfigs[TreeBuildingProperty.Id].CleanTool == 109)//斧头
            {
                particle = transform.FindChild("Models/State_5/shuye").gameObject;
                if (particle == null)
                {
                    Destroy(gameObject);
                    return;
                }
                // Squashes the shu model in four 0.2 second steps, then hides it, shows the shuye
                // object and destroys the object when a one second scale tween on the whole tree
                // completes.
                var seq = DOTween.Sequence();
                seq.Append(lastStateTree.DOScale(new Vector3(.9f, .8f, .9f), .2f));
                seq.Append(lastStateTree.DOScale(new Vector3(1f, .9f, 1f), .2f));
                seq.Append(lastStateTree.DOScale(new Vector3(.9f, .8f, .9f), .2f));
                seq.Append(lastStateTree.DOScale(new Vector3(.86f, .86f, .86f), .2f));
                seq.AppendCallback(() =>
                {
                    lastStateTree.gameObject.SetActive(false);
                    if (particle != null)
                    {
                        particle.SetActive(true);
                    }
                    transform.DOScale(Vector3.one, 1).OnComplete(() =>
                    {
                        Destroy(gameObject);
                    });
                });
            }
        }

        private void Update()
        {
            // In visitor mode, while help is needed, the building jumps first after one second and
            // then at random 1.2 to 1.8 second intervals.
            if (NeedHelp)
            {
                if (GameDataManager.VisitorMode)
                {
                    if (_jumpInterval > 0)
                    {
                        _jumpInterval -= UnityEngine.Time.unscaledDeltaTime;
                    }
                    else
                    {
                        if (TreeBuildingProperty != null)
                        {
                            TreeBuildingProperty.PlayBuildingJumpEffects();
                        }
                        _jumpInterval = UnityEngine.Random.Range(1.2f, 1.8f);   //跳跃时间间隔
                    }
                }
            }

            // Stages 0 and 4 do not grow; stage 5 still adds time but matches no branch below.
            if (State == 0 || State == 4)
            {
                return;
            }
            ElapsedTime += UnityEngine.Time.unscaledDeltaTime;

            // At most one stage change per frame. With Time 100 the tree passes 1 to 2 after 25
            // seconds, 2 to 3 after 50 and 3 to 4 after 100, where fruit counts are rebuilt as all
            // ones and shown.
            if (State == 1 && ElapsedTime > Time * 0.25)
            {
                State = 2;
                ChangeModel(State);
                _data.State = State;
            }
            else if (State == 2 && ElapsedTime > Time * 0.5)
            {
                State = 3;
                ChangeModel(State);
                _data.State = State;
            }
            else if (State == 3 && ElapsedTime > Time)
            {
                State = 4;
                ChangeModel(State);
                SetFruitCount();
                ShowFruits(HavestTimes, _data.FruitCounts);
                _data.State = State;
            }
        }
    }
}
