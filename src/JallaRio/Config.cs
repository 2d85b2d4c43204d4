/*
 * Collects static game constants: a data path and a cache path built from Application paths, the
 * language storage key, per-platform identifiers for attribution and ad services, a push project
 * number, the release channel, support addresses, and the scene names used by the game. Everything
 * is a const or a static member, so nothing needs an instance. PrimaryScene lists the scenes that
 * must load first and refers to LoadingScene.
 */
using System.IO;
using UnityEngine;

namespace JallaRio
{
	public class Config
	{
		/// <summary>
		/// Static readonly, so it is read once at type initialization, unlike CacheDirectory, which
		/// recombines its path on every access.
		/// </summary>
		public static readonly string GameDataSavePath = Application.dataPath;

		// scenes which need to be loaded before any scenes load
		public static readonly string[] PrimaryScene = { LoadingScene };

		// localStorage's key for language
		public const string LanguageKey = "__language";

		// apps flyer identification
		public const string IosAppsflyerId = "IOS_APPSFLYER_ID";
		/// <summary>
		/// One developer key serves all platforms, while each platform below has its own app id.
		/// </summary>
		public const string AppsFlyerKey = "APPSFLYER_DEV_KEY";
		public const string AndroidAppsflyerId = "ANDROID_APPSFLYER_ID";
		public const string GcmProjectNumber = "GCM_Project_Number";
		// uwp game id in appsflyer update 20181207
		public const string UwpNewAppsflyerId = "UWP_NEW_APPSFLYER_ID"; 
		//old游戏id 也保留下来 防止有用户用windows UWP旧的版本
		public const string UwpOldAppsflyerId = "UWP_OLD_APPSFLYER_ID";

		public const string Channel = "Official";

		// facebook app id
		public const string FacebookAppId = "FACEBOOK_APP_ID";

		// vungle id in appsflyer dashboard
		public const string IosVungleAppId = "IOS_VUNGLE_APP_ID"; //ios
		public const string AndroidVungleAppId = "ANDROID_VUNGLE_APP_ID"; //android
		//add uwp vungleappid 
		public const string UwpNewVungleAppId = "UWP_NEW_VUNGLE_APP_ID"; //新GameId 20181207
		public const string UwpOldVungleAppId = "UWP_OLD_VUNGLE_APP_ID"; //旧

		// contact email
		public const string SupportEmail = "support.android@support.example";
		public const string SupportVipEmail = "vip.android@support.example";

		// SCENE NAME
		public const string SceneBrowserScene = "SceneBrowser";
		public const string DebugScene = "DebugScene";
		/// <summary>
		/// Also the only entry in PrimaryScene. The value is used exactly as written, including its
		/// spelling.
		/// </summary>
		public const string LoadingScene = "LoadingSence";
		public const string PlayScene = "PlayScene";
		public const string ChatScene = "ChatScene";
		public const string StorageScene = "StorageScene";
		public const string PaperScene = "PaperScene";
		public const string StallScene = "StallScene";
		public const string ReclaimBlockScene = "ReclaimBlockScene";
		public const string BuySthScene = "BuySomethingScene";
		public const string OrderScene = "OrderScene";
		public const string SellScene = "SellScene";
		public const string StallModifyScene = "StallModifyScene";
		public const string LevelUpScene = "LevelUpScene";
		public const string SettingsScene = "SettingsScene";
		/// <summary>
		/// The value and the constant name differ in spelling. Code that uses AchimenetScene gets
		/// the value shown here.
		/// </summary>
		public const string AchimenetScene = "AchievemenetScene";
		public const string GuideScene = "GuideScene";
		public const string IAPScene = "IAPScene";
		public const string NoticeScene = "NoticeScene";
		public const string AddFriendScene = "AddFriendScene";
		public const string FriendScene = "FriendScene";
		public const string ExchangeScene = "ExchangeScene";
		public const string VisitorScene = "VisitorScene";
		public const string UnlockNewModScene = "UnlockNewModScene";
		public const string BonusScene = "BonusScene";
		public const string GiftBoxScene = "GiftBoxScene";
		public const string GiftBoxHelpScene = "GiftBoxHelpScene";
		public const string RouletteScene = "RouletteScene";
		public const string EditScene = "EditScene";
		public const string VistorPlayScene = "VisitorPlayScene";
		public const string VideoAdScene = "VideoScene";
		public const string WharfOrder = "WharfOrder";
		/// <summary>
		/// The value carries a suffix the constant name lacks, so code using LeaderBoards gets the
		/// suffixed name.
		/// </summary>
		public const string LeaderBoards = "LeaderBoards_new";
		public const string RateUs = "RateUs";
		public const string ChangeNameTipScene = "ChangeNameTipScene";
		public const string PrivateChatScene = "PrivateChat";

		// cache directory
		public static string CacheDirectory => Path.Combine(Application.persistentDataPath, "cache");
	}
}
