/*
 * Records gameplay analytics in two ways. Some methods send Unity Analytics custom events built
 * from the current GameDataManager state. Others post forms to a tracking server under ApiRoot,
 * using fire-and-forget coroutines. Awake keeps a single instance in Init. Scene time and visit
 * counts build up in SceneTimer and SceneCounter until Logout sends and resets them. Coin changes
 * build up per reason in CoinRecord until UploadCoinRecord posts one report per reason.
 * ConsumeItem only builds query-string URLs through TrackingParameter and stores them in a static
 * list.
 */
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UUNI.Utilities;

public class TrackingManager : MonoBehaviour {
    /// <summary>
    /// The tracking server's root; the TRACKING_SERVER_URL setting, where set, replaces it (as
    /// LOGIN_SERVER_URL does the login root).
    /// </summary>
    private static string ApiRoot {
        get {
            var url = Environment.GetEnvironmentVariable("TRACKING_SERVER_URL");
            // An empty variable counts as unset, so the built-in default is used.
            return string.IsNullOrEmpty(url) ? "https://datatracking.example/v1" : url;
        }
    }
    /// <summary>
    /// Path segment after ApiRoot, shared by the CoinItem2 posts and the URLs built by ConsumeItem.
    /// </summary>
    private const string CoinItemPath = "CoinItem";
    /// <summary>
    /// Set by the first instance to run Awake and used as the shared access point.
    /// </summary>
    public static TrackingManager Init;
    /// <summary>
    /// Net coin change per reason. Gains and losses for the same reason cancel each other until the
    /// next upload.
    /// </summary>
    private Dictionary<string, int> CoinRecord = new Dictionary<string, int>();
    public bool AutoCommit = true;

    /// <summary>
    /// Static so that the static ConsumeItem can add URLs without an instance.
    /// </summary>
    static private List<string> _trackingCmdList = new List<string>();

    /// <summary>
    /// Whole seconds accumulated per scene name. Only names seeded by InitDic are tracked.
    /// </summary>
    private Dictionary<string, int> SceneTimer = new Dictionary<string, int>();
    /// <summary>
    /// Number of SceneLostFocus calls per tracked scene.
    /// </summary>
    private Dictionary<string, int> SceneCounter = new Dictionary<string, int>();

    /// <summary>
    /// Any later instance destroys its own GameObject, so Init keeps pointing at the first.
    /// </summary>
    void Awake() {
        if (Init == null) {
            Init = this;
        } else {
            if (Init != this) {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// The keys are seeded here, so SceneLostFocus calls made before Start find no keys and are
    /// ignored.
    /// </summary>
    void Start() {
        InitDic();
    }

    /// <summary>
    /// Seeds and later resets the fixed key set. Scene names passed to SceneLostFocus must match
    /// these strings exactly, including their spelling.
    /// </summary>
    void InitDic() {
        SceneTimer["StorageScene"] = 0;
        SceneTimer["PaperScene"] = 0;
        SceneTimer["StallScene"] = 0;
        SceneTimer["ReclaimBlockScene"] = 0;
        SceneTimer["OrderScene"] = 0;
        SceneTimer["SellScene"] = 0;
        SceneTimer["StallModifyScene"] = 0;
        SceneTimer["AchievemenetScene"] = 0;
        SceneTimer["IAPScene"] = 0;

        SceneCounter["StorageScene"] = 0;
        SceneCounter["PaperScene"] = 0;
        SceneCounter["StallScene"] = 0;
        SceneCounter["ReclaimBlockScene"] = 0;
        SceneCounter["OrderScene"] = 0;
        SceneCounter["SellScene"] = 0;
        SceneCounter["StallModifyScene"] = 0;
        SceneCounter["AchievemenetScene"] = 0;
        SceneCounter["IAPScene"] = 0;
    }

    /// <summary>
    /// Uses the level passed in rather than the stored one. CurrentLevelTime is GameTime minus
    /// LastLevelUpGameTime, so 5000 and 4200 give 800.
    /// </summary>
    public void Order(int level, Order order) {
        var data = new Dictionary<string, object>();
        data.Add("Level", level);
        data.Add("GameTime", GameDataManager.MyGameData.GameTime);
        data.Add("LastLevelUpRealTime", GameDataManager.MyGameData.LastLevelUpRealTime);
        data.Add("CurrentLevelTime",
            GameDataManager.MyGameData.GameTime - GameDataManager.MyGameData.LastLevelUpGameTime);
        data.Add("Group", GameDataManager.MyPlayerData.Group);
        data.Add("OrderMoney", order.Money);
        data.Add("OrderExp", order.Exp);
        UnityEngine.Analytics.Analytics.CustomEvent("Order", data);
    }

    /// <summary>
    /// Each call rounds the time and adds it, so 2.6 seconds adds 3 and the counter rises by one.
    /// Unknown scene names change nothing.
    /// </summary>
    public void SceneLostFocus(string scene, float time, int counter) {
        if (SceneTimer.ContainsKey(scene)) {
            SceneTimer[scene] += Mathf.RoundToInt(time);
        }
        if (SceneCounter.ContainsKey(scene)) {
            SceneCounter[scene]++;
        }
    }

    /// <summary>
    /// LevelTime is derived the same way as in Order. The Total fields are the stored lifetime
    /// counters.
    /// </summary>
    public void LevelUp() {
        var data = new Dictionary<string, object>();
        data.Add("Level", GameDataManager.MyGameData.Level);
        data.Add("GameTime", GameDataManager.MyGameData.GameTime);
        data.Add("LevelTime",
            GameDataManager.MyGameData.GameTime - GameDataManager.MyGameData.LastLevelUpGameTime);
        data.Add("Group", GameDataManager.MyPlayerData.Group);
        data.Add("LaunchCount", GameDataManager.MyGameData.LaunchCount);
        data.Add("TotalAnimal", GameDataManager.MyGameData.AnimalProductsCounter);
        data.Add("TotalFruit", GameDataManager.MyGameData.FruitCounter);
        data.Add("TotalCrop", GameDataManager.MyGameData.CropCounter);
        data.Add("TotalProduce", GameDataManager.MyGameData.ProduceCounter);
        UnityEngine.Analytics.Analytics.CustomEvent("LevelUp", data);
    }


    /// <summary>
    /// The scene totals are sent and then reset, so the next session starts at zero. Then the
    /// Logout and Harvest events follow.
    /// </summary>
    public void Logout(int activeTime) {
        UnityEngine.Analytics.Analytics.CustomEvent("SceneTimer", ConvertUADic(SceneTimer));
        UnityEngine.Analytics.Analytics.CustomEvent("SceneCounter", ConvertUADic(SceneCounter));
        InitDic();

        var data = new Dictionary<string, object>();
        data.Add("Level", GameDataManager.MyGameData.Level);
        data.Add("GameTime", GameDataManager.MyGameData.GameTime);
        data.Add("ActiveTime", activeTime);
        data.Add("Group", GameDataManager.MyPlayerData.Group);
        data.Add("LaunchCount", GameDataManager.MyGameData.LaunchCount);
        data.Add("BL", GameDataManager.MyGameData.SiloLevel);
        data.Add("WL", GameDataManager.MyGameData.BarnLevel);
        data.Add("BarnUsed", GameDataManager.MyGameData.SiloUsed);
        data.Add("WarehouseUsed", GameDataManager.MyGameData.BarnUsed);

        UnityEngine.Analytics.Analytics.CustomEvent("Logout", data);

        var data_H = new Dictionary<string, object>();
        data_H.Add("Group", GameDataManager.MyPlayerData.Group);
        data_H.Add("TotalAnimal", GameDataManager.MyGameData.AnimalProductsCounter);
        data_H.Add("TotalFruit", GameDataManager.MyGameData.FruitCounter);
        data_H.Add("TotalCrop", GameDataManager.MyGameData.CropCounter);
        data_H.Add("TotalProduce", GameDataManager.MyGameData.ProduceCounter);
        // The per-session figures are each counter minus its Tmp value. For example, FruitCounter
        // 120 with FruitCounterTmp 90 reports Fruit 30.
        data_H.Add("Animal",
            GameDataManager.MyGameData.AnimalProductsCounter - GameDataManager.MyGameData.AnimalProductsCounterTmp);
        data_H.Add("Fruit", GameDataManager.MyGameData.FruitCounter - GameDataManager.MyGameData.FruitCounterTmp);
        data_H.Add("Crop", GameDataManager.MyGameData.CropCounter - GameDataManager.MyGameData.CropCounterTmp);
        data_H.Add("Produce", GameDataManager.MyGameData.ProduceCounter - GameDataManager.MyGameData.ProduceCounterTmp);

        UnityEngine.Analytics.Analytics.CustomEvent("Harvest", data_H);
    }

    /// <summary>
    /// Analytics takes object values, so the int values are copied into a new dictionary and Level
    /// is appended. A source key named Level would make Add throw.
    /// </summary>
    Dictionary<string, object> ConvertUADic(Dictionary<string, int> data) {
        var newData = new Dictionary<string, object>();
        foreach (var pair in data) {
            newData.Add(pair.Key, pair.Value);
        }
        newData.Add("Level", GameDataManager.MyGameData.Level);
        return newData;
    }

    /// <summary>
    /// The id is cast to AchievementId and sent by name. A number that is not defined in the enum
    /// is sent as its digits.
    /// </summary>
    public void Achieve(int aid, int alevel) {
        var data = new Dictionary<string, object>();
        data.Add("Level", GameDataManager.MyGameData.Level);
        data.Add("GameTime", GameDataManager.MyGameData.GameTime);
        data.Add("Time", GameDataManager.LoginServerTime);
        data.Add("Group", GameDataManager.MyPlayerData.Group);
        data.Add("Achieve", ((AchievementId)aid).ToString());
        data.Add("ALevel", alevel);
        UnityEngine.Analytics.Analytics.CustomEvent("Achieve", data);
    }

    private void AddCommonFields(ref Dictionary<string, object> data) {
    }

    /// <summary>
    /// Goods ids reported by Storage, each under the key "G_" plus the id.
    /// </summary>
    readonly int[] storageMaterial = {
        113,
        114,
        115,
        116,
        117,
        118,
    };

    /// <summary>
    /// Goods that are missing from GoodsStock are reported as 0, so every listed id always appears
    /// in the event.
    /// </summary>
    public void Storage() {
        var data = new Dictionary<string, object>();
        data.Add("Level", GameDataManager.MyGameData.Level);
        data.Add("GameTime", GameDataManager.MyGameData.GameTime);
        data.Add("BL", GameDataManager.MyGameData.SiloLevel);
        data.Add("WL", GameDataManager.MyGameData.BarnLevel);
        for (int i = 0; i < storageMaterial.Length; ++i) {
            data.Add("G_" + storageMaterial[i], 
                GameDataManager.MyGameData.GoodsStock.ContainsKey(storageMaterial[i]) ? GameDataManager.MyGameData.GoodsStock[storageMaterial[i]] : 0);
        }
        UnityEngine.Analytics.Analytics.CustomEvent("Storage", data);
    }

    public void Block() {
        var data = new Dictionary<string, object>();
        data.Add("Level", GameDataManager.MyGameData.Level);
        data.Add("GameTime", GameDataManager.MyGameData.GameTime);
        // Counts the entries in NewBlockList that are true.
        data.Add("BlockCount", GameDataManager.MyGameData.NewBlockList.Count(b => b == true));
        UnityEngine.Analytics.Analytics.CustomEvent("Block", data);
    }

    public void Login() {
        var data = new Dictionary<string, object>();
        data.Add("Level", GameDataManager.MyGameData.Level);
        // Time is the hour of LoginServerTime as stored. LTime is the hour after ToLocalTime,
        // which treats an Unspecified kind as UTC.
        data.Add("Time", GameDataManager.LoginServerTime.TimeOfDay.Hours);
        data.Add("Group", GameDataManager.MyPlayerData.Group);
        data.Add("LTime", GameDataManager.LoginServerTime.ToLocalTime().TimeOfDay.Hours);
        data.Add("Pay", GameDataManager.MyGameData.Pay);
        UnityEngine.Analytics.Analytics.CustomEvent("Login_2", data);
    }

    public void DailySignIn() {
        var data = new Dictionary<string, object>();
        data.Add("Level", GameDataManager.MyGameData.Level);
        data.Add("Pay", GameDataManager.MyGameData.PayOrderId.Count);
        data.Add("Group", GameDataManager.MyPlayerData.Group);

        // Packs a date as year*1000 + day of year, so day 40 of year Y becomes Y*1000 + 40, and
        // codes within one year differ by their day gap.
        var loginDayCode = GameDataManager.LoginServerTime.Year * 1000 + GameDataManager.LoginServerTime.DayOfYear;
        var counter = 0;
        foreach (var pair in GameDataManager.MyGameData.DailyGameTime) {
            counter++;
            // Only the first seven entries, in the dictionary's enumeration order, become Day
            // fields.
            if (counter > 7) break;
            var dayCode = loginDayCode - pair.Key;
            // Across a year boundary the raw difference includes 1000 for the year. Login on day 3
            // of year Y with a key from day 360 of Y-1 gives 643, and subtracting 634 when Y-1 is
            // divisible by 4 (366 days) gives 9, or 635 otherwise gives 8.
            if (dayCode > 365) {
                dayCode -= pair.Key / 1000 % 4 == 0 ? 634 : 635;    // leap year cycle
            }
            // Uses the indexer, so two entries that map to the same day overwrite each other
            // instead of throwing.
            data["Day" + dayCode] = pair.Value;
        }

        UnityEngine.Analytics.Analytics.CustomEvent("DailySignIn", data);
        // A daily sign-in also sends the login and user-info posts and the Storage and Block
        // events.
        Login2();
        UserInfo2();
        Storage();
        Block();
    }

    public void RouletteTrack(int times, int goodsId, int refreshTimes) {
        var data = new Dictionary<string, object>();
        data.Add("PlayTimes", times);
        data.Add("GoodsID", goodsId);
        data.Add("GodRefreshTimes", refreshTimes);
        UnityEngine.Analytics.Analytics.CustomEvent("RouletteTrack", data);
    }

    /// <summary>
    /// Removes every character except letters, digits and _ : ( ) . -, so "Abc OS 1.2 / x_y"
    /// becomes "AbcOS1.2x_y".
    /// </summary>
    string Filter(string str) {
        return Regex.Replace(str, @"[^a-zA-Z0-9_:().-]", string.Empty);
    }

    /// <summary>
    /// Posts to ApiRoot/Login through Report2WWWUpload. Only the operating system string is
    /// filtered.
    /// </summary>
    public void Login2() {
        WWWForm form = new WWWForm();
        form.AddFieldWithCheckNull("PackageId", getPackageName());
        form.AddFieldWithCheckNull("ServerId", GameDataManager.MyPlayerData.Group);
        form.AddFieldWithCheckNull("UserId", GameDataManager.MyPlayerData.ShortId);
        form.AddFieldWithCheckNull("Country", GameDataManager.MyGameData.Country);
        form.AddFieldWithCheckNull("Lang", Application.systemLanguage.ToString());
        form.AddFieldWithCheckNull("Brand", SystemInfo.deviceName);
        form.AddFieldWithCheckNull("OsVersion", Filter(SystemInfo.operatingSystem));
        form.AddFieldWithCheckNull("Resolution", Screen.width + "x" + Screen.height);
        form.AddFieldWithCheckNull("Version", Application.version);
        form.AddFieldWithCheckNull("Level", GameDataManager.MyGameData.Level);
        StartCoroutine(Report2WWWUpload("Login", form));
    }

    /// <summary>
    /// Posts only the identity fields and level, to ApiRoot/UserInfo.
    /// </summary>
    public void UserInfo2() {
        WWWForm form = new WWWForm();
        form.AddFieldWithCheckNull("PackageId", getPackageName());
        form.AddFieldWithCheckNull("ServerId", GameDataManager.MyPlayerData.Group);
        form.AddFieldWithCheckNull("UserId", GameDataManager.MyPlayerData.ShortId);
        form.AddFieldWithCheckNull("Level", GameDataManager.MyGameData.Level);
        StartCoroutine(Report2WWWUpload("UserInfo", form));
    }


    /// <summary>
    /// Sends an IAP analytics event and also posts to ApiRoot/Pay. Country is added only when it is
    /// non-empty.
    /// </summary>
    public void Pay2(string OrderId, string PayType, string goodsID, int goodsAmount, string currency, int buyAmount, int balance) {
        var data = new Dictionary<string, object>();
        data.Add("Level", GameDataManager.MyGameData.Level);
        data.Add("Time", GameDataManager.LoginServerTime);
        data.Add("Group", GameDataManager.MyPlayerData.Group);
        data.Add("GameTime", GameDataManager.MyGameData.GameTime);
        data.Add("OrderID", goodsID);
        data.Add("LCount", GameDataManager.MyGameData.LaunchCount);
        data.Add("PayCount", GameDataManager.MyGameData.PayOrderId.Count);
        UnityEngine.Analytics.Analytics.CustomEvent("IAP", data);

        WWWForm form = new WWWForm();
        form.AddFieldWithCheckNull("PackageId", getPackageName());
        form.AddFieldWithCheckNull("ServerId", GameDataManager.MyPlayerData.Group);
        form.AddFieldWithCheckNull("UserId", GameDataManager.MyPlayerData.ShortId);
        form.AddFieldWithCheckNull("OrderId", OrderId);
        form.AddFieldWithCheckNull("Version", Application.version);
        if (!string.IsNullOrEmpty(GameDataManager.MyGameData.Country)) {
            form.AddFieldWithCheckNull("Country", GameDataManager.MyGameData.Country);
        }
        form.AddFieldWithCheckNull("PayType", Filter(PayType));
        form.AddFieldWithCheckNull("Lang", Application.systemLanguage.ToString());
        form.AddFieldWithCheckNull("Level", GameDataManager.MyGameData.Level);
        form.AddFieldWithCheckNull("GoodsId", goodsID);
        form.AddFieldWithCheckNull("Num", goodsAmount);
        // Packs currency, amount and balance with colons, so "Gem", 100 and 350 give
        // "Gem:100:350".
        form.AddFieldWithCheckNull("Coin", currency + ":" + buyAmount.ToString() + ":" + balance.ToString());
        StartCoroutine(Report2WWWUpload("Pay", form));
    }

    public void Diamond(bool Income, int amount, string Reason) {
        var data = new Dictionary<string, object>();
        data.Add("Level", GameDataManager.MyGameData.Level);
        data.Add("GameTime", GameDataManager.MyGameData.GameTime);
        data.Add("Time", GameDataManager.LoginServerTime.TimeOfDay.Hours);
        data.Add("LTime", GameDataManager.LoginServerTime.ToLocalTime().TimeOfDay.Hours);
        data.Add("Group", GameDataManager.MyPlayerData.Group);

        data.Add("Income", Income);
        data.Add("Amount", amount);
        data.Add("Reason", Reason);
        // The Diamond value as stored at the moment of the call.
        data.Add("Remaining", GameDataManager.MyGameData.Diamond);
        UnityEngine.Analytics.Analytics.CustomEvent("DiamondChange", data);
    }

    /// <summary>
    /// The PackageId sent with every server report, including the URLs from
    /// TrackingParameter.Build.
    /// </summary>
    public static string getPackageName()
    {
        return "com.renviza.farmday.android";
    }

    /// <summary>
    /// A positive net value is posted as a gain with GainCoin and GainReason. A negative value is
    /// posted as a loss with its absolute amount. Zero sends nothing. For example, Sell +50 and -20
    /// nets 30 and gives "Coin:30:" followed by the current Money.
    /// </summary>
    public void UploadCoinRecord() {
        if (CoinRecord != null && CoinRecord.Count > 0) {
            foreach (var pair in CoinRecord) {
                if (pair.Value > 0) {
                    var GainCoin = "Coin" + ":" + pair.Value.ToString() + ":" + GameDataManager.MyGameData.Money;
                    CoinItem2(null, null, null, null, GainCoin, pair.Key);
                } else if (pair.Value < 0) {
                    var LostCoin = "Coin" + ":" + Mathf.Abs(pair.Value).ToString() + ":" + GameDataManager.MyGameData.Money;
                    CoinItem2(null, LostCoin, pair.Key, null, null, null);
                }
            }
            // Cleared after the loop, because changing the dictionary during the foreach would
            // throw.
            CoinRecord.Clear();
        }
    }

    /// <summary>
    /// Adds to any amount already stored for the reason. A null reason throws from the dictionary
    /// lookup.
    /// </summary>
    public void CoinDelayReport(int amount, string reason) {
        if (CoinRecord == null) {
            CoinRecord = new Dictionary<string, int>();
        }
        if (CoinRecord.ContainsKey(reason)) {
            CoinRecord[reason] += amount;
        } else {
            CoinRecord.Add(reason, amount);
        }
    }

    /// <summary>
    /// Adds the identity fields, then each optional field only when it is non-empty. Any exception
    /// while building the form or starting the post is caught and the report is dropped.
    /// </summary>
    public void CoinItem2(string LostItem, string LostCoin, string LostReason, string GainItem, string GainCoin, string GainReason) {  //失去道具, 失去幣別, 失去原因, 獲得道具, 獲得幣別, 獲得原因
        try {
            WWWForm form = new WWWForm();
            form.AddFieldWithCheckNull("PackageId", getPackageName());
            form.AddFieldWithCheckNull("ServerId", GameDataManager.MyPlayerData.Group);
            form.AddFieldWithCheckNull("UserId", GameDataManager.MyPlayerData.ShortId);
            form.AddFieldWithCheckNull("Version", Application.version);
            form.AddFieldWithCheckNull("Lang", Filter(Application.systemLanguage.ToString()));
            form.AddFieldWithCheckNull("Level", GameDataManager.MyGameData.Level);

            if (!string.IsNullOrEmpty(LostItem)) {
                form.AddFieldWithCheckNull("LostItem", LostItem);
            }

            if (!string.IsNullOrEmpty(LostCoin)) {
                form.AddFieldWithCheckNull("LostCoin", LostCoin);
            }

            if (!string.IsNullOrEmpty(LostReason)) {
                form.AddFieldWithCheckNull("LostReason", LostReason);
            }

            if (!string.IsNullOrEmpty(GainItem)) {
                form.AddFieldWithCheckNull("GainItem", GainItem);
            }

            if (!string.IsNullOrEmpty(GainCoin)) {
                form.AddFieldWithCheckNull("GainCoin", GainCoin);
            }

            if (!string.IsNullOrEmpty(GainReason)) {
                form.AddFieldWithCheckNull("GainReason", GainReason);
            }

            StartCoroutine(Report2WWWUpload(CoinItemPath, form));
        } catch {

        }
    }

    /// <summary>
    /// Posts to ApiRoot followed by "/" and the table name, waits for completion and disposes. The
    /// response and any error are never read. The coroutine runs on this component, so it stops if
    /// the GameObject is destroyed or deactivated.
    /// </summary>
    IEnumerator Report2WWWUpload(string table, WWWForm form) {
        var w = new WWW(string.Format("{0}/{1}", ApiRoot, table), form);
        yield return w;
        w.Dispose();
    }

    /// <summary>
    /// Builds a GET URL such as
    /// ApiRoot/CoinItem?PackageId=..&amp;ServerId=..&amp;UserId=..&amp;LostItem=Seed:2:8&amp;...
    /// and only adds it to _trackingCmdList.
    /// </summary>
    static public void ConsumeItem(string itemName, int amount, int balance, string reason) {
        var param = TrackingParameter.Build(new List<TrackingParameter>() {
            new TrackingParameter("LostItem", string.Format("{0}:{1}:{2}", itemName, amount, balance)),
            new TrackingParameter("LostReason", reason),
            new TrackingParameter("Country", GameDataManager.MyGameData.Country),
            new TrackingParameter("Lang", Application.systemLanguage.ToString()),
            new TrackingParameter("Version", Application.version),
        });

        var cmd = string.Format("{0}/{1}?{2}", ApiRoot, CoinItemPath, param);
        _trackingCmdList.Add(cmd);
    }
}

/// <summary>
/// A name/value pair that renders as "name=value" for a query string.
/// </summary>
public class TrackingParameter {
    public TrackingParameter(string name, string value) {
        this.Name = name;
        this.Value = value;
    }
    public string Name { get; set; }
    public string Value { get; set; }

    /// <summary>
    /// Null parts render as empty. EscapeUriString turns "a b" into "a%20b" but leaves &amp; and =
    /// as they are.
    /// </summary>
    public override string ToString() {
        return string.Format("{0}={1}", 
            (Name == null) ? string.Empty : Uri.EscapeUriString(Name),
            (Value == null) ? string.Empty : Uri.EscapeUriString(Value));
    }

    /// <summary>
    /// The three identity pairs always come first, followed by the caller's pairs in order.
    /// </summary>
    static public string Build(List<TrackingParameter> parameters = null) {
        var strList = new string[(parameters == null) ? 3 : parameters.Count + 3];
        strList[0] = new TrackingParameter("PackageId", TrackingManager.getPackageName()).ToString();
        strList[1] = new TrackingParameter("ServerId", GameDataManager.MyPlayerData.Group).ToString();
        strList[2] = new TrackingParameter("UserId", GameDataManager.MyPlayerData.ShortId).ToString();
        if (parameters != null) {
            for (int i = 0; i < parameters.Count; ++i) {
                // A null entry or a null Value leaves its slot null. string.Join writes that slot
                // as empty, so two ampersands end up side by side.
                if (parameters[i] != null && parameters[i].Value != null) {
                    strList[i + 3] = parameters[i].ToString();
                }
            }
        }
        return string.Join("&", strList);
    }

}
