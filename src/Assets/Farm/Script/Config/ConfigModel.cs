/*
 * Parses one spreadsheet workbook of game data into static lookup tables on ConfigModel, and also
 * reads three map layout files stored as JSON. LoadConfig opens the workbook, checks that the
 * required sheets are present, then fills each table section by section in a fixed order. Goods
 * and livestock rows are checked against the building table built just before them. The IsLoaded
 * flag is set only after every section has been read. After a successful load in play mode, later
 * calls return at once without reparsing. GoodsConfig, Materials and IapConfig are plain holders
 * for the parsed rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using static Assets.Farm.Scripts.Data.AchievementManager;
using Assets.Farm.Scripts.Helper;
using JallaRio.Framework.Manager;
using Newtonsoft.Json;
using UnityEngine;
using UUNI.Utilities;
using Utilities;
using Debug = System.Diagnostics.Debug;

namespace Assets.Farm.Scripts.Config
{
	/// <summary>
	/// All tables are static fields that any code can read directly. Each LoadConfig run that gets
	/// past the sheet check replaces them with new instances, section by section.
	/// </summary>
	public class ConfigModel
	{
		public const int DefaultCapacity = 50;
		public const int CapacityStep = 25;
		public const float OrderAllowanceExp = 2.0f;
		public const float OrderAllowanceMoney = 2.0f;
		/// <summary>
		/// Each of these stays null until LoadConfig reaches and builds its section.
		/// </summary>
		public static Dictionary<int, BuildingConfig> BuildingConfigs;
		public static Dictionary<int, DecorationsConfig> DecorationsConfigs;
		public static Dictionary<int, GoodsConfig> GoodsConfigs;
		public static Dictionary<int, LivestockConfig> LivestockConfigs;
		public static List<LevelConfig> LevelExp;
		public static OtherConfig OtherConfig;
		public static Dictionary<int, List<int>> StorageUpgrade;
		public static Dictionary<int, TreasureConfig> TreasureConfigs;
		public static List<TreasureAccum> TreasureAccum;
		public static Dictionary<string, BarrierConfig> BarrierConfigs;
		public static List<BarrierData> StaticBarrierDatas;
		public static Dictionary<string, BlockConfig> BlockConfigs;
		public static List<BlockData> StaticBlockDatas;
        /// <summary>
        /// Filled from a separate "blockPrevious" map file, loaded the same way as
        /// StaticBlockDatas.
        /// </summary>
        public static List<BlockData> PreviousBlockDatas;
		public static Dictionary<int, AchievementConfig> AchievementConfigs;
		public static Dictionary<string, IapConfig> IapConfigs;
		public static List<int> ReclaimConfigs;
		public static Dictionary<int, MineralConfig> MinerialsConfigs;
		public static List<MapChestConfig> MapChestConfigs;
		public static List<RouletteConfig> RouletteConfigs;
		public static List<VideoAdsConfig> VideoAdsConfigs;
        /// <summary>
        /// Set to the smallest number of probability columns found across the VideoAds rows. It
        /// keeps its previous value when the workbook has no VideoAds sheet.
        /// </summary>
        public static int VideoAdsMaxViewCount;

	    public static List<ShipDifficultyConfig> ShipDifficultyConfigs;
        public static List<ShipOrderRewardConfig> ShipOrderRewardConfigs;
        public static List<ShipDifficultyDegreeConfig> ShipDifficultyDegreeConfigs;
		#region 是不是已经load

		/// <summary>
		/// Becomes true only on the last step of a full parse. If a later section throws, this
		/// stays false, but any tables already reassigned keep their new, partly built contents.
		/// </summary>
		private static bool _isLoaded;

		public static bool IsLoaded
		{
			get { return _isLoaded; }
		}

		#endregion
		/// <summary>
		/// Returns true on success and false on empty input, a loader error or a missing required
		/// sheet. Errors thrown while parsing cells, such as Enum.Parse, int.Parse or ParseExact
		/// failures, are not caught here and reach the caller.
		/// </summary>
		public static bool LoadConfig(string config)
		{
			// Once loaded in play mode, repeat calls are no-ops. Outside play mode, every call
			// parses the workbook again.
			if (_isLoaded && Application.isPlaying)
			{
				return true;
			}
			
			// A null or empty string returns false and leaves the existing tables untouched.
			if (string.IsNullOrEmpty(config))
			{
				return false;
			}

			ExcelBook book = null;
			try
			{
				// Only exceptions from the loader itself are logged and turned into a false
				// result.
				book = ExcelManager.LoadExcel(config);
			}
			catch (Exception e)
			{
				Debugger.Error(e);
				return false;
			}

			// Any missing sheet here returns false before any table is replaced. MapChest,
			// Roulette and VideoAds are optional and are checked where they are read.
			if (!book.Sheets.ContainsKey("Building") || !book.Sheets.ContainsKey("Treasure") ||
				!book.Sheets.ContainsKey("TreasureAccum") || !book.Sheets.ContainsKey("IAP") ||
				!book.Sheets.ContainsKey("Goods") ||
				!book.Sheets.ContainsKey("Livestock") || !book.Sheets.ContainsKey("Level") ||
				!book.Sheets.ContainsKey("Trimming") || !book.Sheets.ContainsKey("StorageUpgrade") ||
				!book.Sheets.ContainsKey("Other") || !book.Sheets.ContainsKey("StallExpandDiamonds") ||
				!book.Sheets.ContainsKey("FactoryExpandDiamonds") || !book.Sheets.ContainsKey("Barrier") ||
				!book.Sheets.ContainsKey("Block") || !book.Sheets.ContainsKey("BlockTools") ||
				!book.Sheets.ContainsKey("Achievement") || !book.Sheets.ContainsKey("Decorations") || !book.Sheets.ContainsKey("Mine"))
			{
				return false;
			}

			//Building
			var buildingSheet = book.Sheets["Building"];
			// Building is parsed first because the Goods and Livestock sections look up building
			// IDs in this dictionary.
			BuildingConfigs = new Dictionary<int, BuildingConfig>();

            
			foreach (var row in buildingSheet.Rows)
			{
				int id = row.GetInt("ID");
				var t = new BuildingConfig
				{
					Id = id,
					Group = row.GetInt("Group"),
					MenuStyle = (MenuStyle) row.GetInt("MenuStyle"),
					Time = row.GetInt("Time") * 60,
					Exp = row.GetInt("Exp"),
					Name = row.GetString("Name"),
					MovePriority = row.GetInt("MovePriority"),
					AssetBundle = row.GetString("AssetBundle"),
					IconAssetBundle = row.GetString("IconAssetBundle")
				};

				// Tool, CleanTool and Capacity are optional. A blank or whitespace-only cell
				// leaves the property at its default.
				if (!string.IsNullOrEmpty(row.GetString("Tool").Trim()))
				{
					t.Tool = row.GetInt("Tool");
				}

				if (!string.IsNullOrEmpty(row.GetString("CleanTool").Trim()))
				{
					t.CleanTool = row.GetInt("CleanTool");
				}

				if (!string.IsNullOrEmpty(row.GetString("Capacity").Trim()))
				{
					t.Capacity = row.GetInt("Capacity");
				}

				// Reads up to three tiers. A fee and an unlock level are added only when Level_s
				// is non-blank, so Price[k] and Unlock[k] stay paired. Star is filled on its own,
				// so its count can differ. For example, with Level_1 and Level_2 filled and
				// Level_3 blank, Price and Unlock each get two entries.
				for (int s = 1; s <= 3; s++)
				{
					if (!string.IsNullOrEmpty(row.GetString("Level_" + s.ToString(CultureInfo.InvariantCulture)).Trim()))
					{
						t.Price.Add(row.GetInt("Fee_" + s.ToString(CultureInfo.InvariantCulture)));

						t.Unlock.Add(row.GetInt("Level_" + s.ToString(CultureInfo.InvariantCulture)));
					}

					if (!string.IsNullOrEmpty(row.GetString("Star_" + s.ToString(CultureInfo.InvariantCulture)).Trim()))
					{
						t.Star.Add(row.GetInt("Star_" + s.ToString(CultureInfo.InvariantCulture)));
					}
				}

				t.Size = new Point(row.GetInt("SizeX"), row.GetInt("SizeY"));

				// The indexer is used, so a repeated ID replaces the earlier row instead of
				// throwing.
				BuildingConfigs[t.Id] = t;
			}

			//Decorations
			var DecorationsSheet = book.Sheets["Decorations"];
			DecorationsConfigs = new Dictionary<int, DecorationsConfig>();
			foreach( var row in DecorationsSheet.Rows)
			{
				int id = row.GetInt("ID");
				var t = new DecorationsConfig
				{
					Id = id,
					Group2 = row.GetInt("Group2"),
					Currency = (CurrencyType)Enum.Parse(typeof(CurrencyType),row.GetString("Currency")),
					MaxQuantity = row.GetInt("MaxQuantity"),
					BasicPrice = row.GetInt("BasicPrice"),
					Ascending = row.GetInt("Ascending"),
					MaxPrice = row.GetInt("MaxPrice"),
					//外观加魅力  
					BasicCharm = row.Sheet.Header.Contains("BasicCharm") ? row.GetInt("BasicCharm") : 1,
					AscendingCharm =row.Sheet.Header.Contains("AscendingCharm") ? row.GetInt("AscendingCharm") : 1,
					MaxCharm =row.Sheet.Header.Contains("MaxCharm") ? row.GetInt("MaxCharm") : 10,
				};
				// A decoration counts as permanent unless it has a start or an end time. Either
				// one alone makes it time-limited. Both must match the "yyyy-MM-dd HH:mm:ss"
				// pattern, or ParseExact throws.
				t.Permanent = true;
				string temp = row.GetString("StartingTime");
				if (!string.IsNullOrEmpty(temp))
				{
					t.StartingTime = DateTime.ParseExact(temp, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					t.Permanent = false;
				}
				temp = row.GetString("EndTime");
				if (!string.IsNullOrEmpty(temp))
				{
					t.EndTime = DateTime.ParseExact(temp, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					t.Permanent = false;
				}

				DecorationsConfigs[id] = t;
			}

			var productSheet = book.Sheets["Goods"];
			GoodsConfigs = new Dictionary<int, GoodsConfig>();

			foreach (var row in productSheet.Rows)
			{
				int id = row.GetInt("ID");
				int building = row.GetInt("Building");

				// Rows are kept when Building names a parsed building or is -1. Any other building
				// ID drops the row silently.
				if ((!BuildingConfigs.ContainsKey(building)) && (building != -1))
				{
					continue;
				}

				var t = new GoodsConfig
				{
					Id = id,
					Stock = row.GetInt("Stock"),
					Price = row.GetInt("DefaultPrice"),
					Diamond = row.GetFloat("DiamondPrice"),
					ProductionBuilding = building,
					Name = row.GetString("Name"),
					Level = row.GetInt("Level"),
					Exp = row.GetInt("Exp"),
					Time = row.GetInt("Time") * 60,
					OrderLimit = row.GetInt("OrderLimit"),
					Treasure = row.GetInt("Treasure"),
					Type = (TypeId)(string.IsNullOrEmpty(row.GetString("Type")) ? 0: row.GetInt("Type")),
					IconAssetBundle = row.GetString("IconAssetBundle")
				};

				var gift = row.GetString("Gift");
				if (!string.IsNullOrEmpty((gift)))
				{
					// Gift is optional. Unlike the Harvest cells it is not trimmed before
					// int.Parse.
					t.Gift = int.Parse(gift);
				}

				// Harvest0 to Harvest3 are read in order and reading stops at the first blank.
				// With Harvest0=3, Harvest1 blank and Harvest2=5, HarvestAmount is [3].
				for (int j = 0; j < 4; j++)
				{
					string temp = row.GetString("Harvest" + j).Trim();
					if (!string.IsNullOrEmpty(temp))
					{
						t.HarvestAmount.Add(int.Parse(temp));
					}
					else
					{
						break;
					}
				}

				//材料需求
				for (int j = 0; j < 4; j++)
				{
					// Each material cell holds "id|amount", so "12|3" gives Id 12 and Amount 3. A
					// blank cell ends the list. A non-blank cell without exactly one '|' is
					// skipped, and reading continues.
					string temp = row.GetString("material" + j).Trim();
					if (!string.IsNullOrEmpty(temp))
					{
						string[] t2 = temp.Split('|');
						if (t2.Length == 2)
						{
							t.Materials.Add(new Materials
							{
								Id = int.Parse(t2[0]),
								Amount = int.Parse(t2[1])
							});
						}
					}
					else
					{
						break;
					}
				}

				GoodsConfigs[t.Id] = t;
			}

			var livestockSheet = book.Sheets["Livestock"];
			LivestockConfigs = new Dictionary<int, LivestockConfig>();
			for (int i = 0; i < livestockSheet.Rows.Count; i++)
			{
				int id = livestockSheet.Rows[i].GetInt("ID");
				int building = livestockSheet.Rows[i].GetInt("Building");
				// Unlike Goods, there is no -1 case here: every row whose Building ID is not a
				// parsed building is dropped.
				if (!BuildingConfigs.ContainsKey(building))
				{
					continue;
				}

				var t = new LivestockConfig
				{
					Id = id,
					Fee1 = livestockSheet.Rows[i].GetInt("1stFee"),
					Fee2 = livestockSheet.Rows[i].GetInt("2ndFee"),
					Fee3 = livestockSheet.Rows[i].GetInt("3rdFee"),
					Product = livestockSheet.Rows[i].GetInt("LivestockProduct"),
					Building = building,
					Fodder = livestockSheet.Rows[i].GetInt("LivestockFodder"),
					AssetBundle = livestockSheet.Rows[i].GetString("AssetBundle"),
					IconAssetBundle = livestockSheet.Rows[i].GetString("IconAssetBundle")
				};
				LivestockConfigs[t.Id] = t;
			}

			// Nothing is keyed here: a level's entry is found by its position, which follows the
			// sheet's row order.
			LevelExp = new List<LevelConfig>();
			var levelSheet = book.Sheets["Level"];
			for (int i = 0; i < levelSheet.Rows.Count; i++)
			{
				var t = new LevelConfig();
				t.Exp = levelSheet.Rows[i].GetInt("Exp");
				t.Order = levelSheet.Rows[i].GetInt("Order");
				t.Kind = levelSheet.Rows[i].GetInt("Kind");
				t.OrderCount = levelSheet.Rows[i].GetInt("OrderCount");
				t.Time = levelSheet.Rows[i].GetInt("Time");
				t.Farmland = levelSheet.Rows[i].GetInt("farmland");
                t.Percent = levelSheet.Rows[i].GetFloat("Percent");
                t.Percent1 = levelSheet.Rows[i].GetFloat("Percent1");
                t.Percent2 = levelSheet.Rows[i].GetFloat("Percent2");
                LevelExp.Add(t);
			}

			OtherConfig = new OtherConfig();
			var OtherSheet = book.Sheets["Other"];
			// Only the first row of the Other sheet is read.
			OtherConfig.OrderCompleteIntervalSecond = OtherSheet.Rows[0].GetInt("OrderCompleteIntervalSecond");
			OtherConfig.PostRefreshIntervalSecond = OtherSheet.Rows[0].GetInt("PostRefreshIntervalSecond");
			OtherConfig.PostIntervalSecond = OtherSheet.Rows[0].GetInt("PostIntervalSecond");
			OtherConfig.PostSpeedUpCost = OtherSheet.Rows[0].GetInt("PostSpeedUpCost");
			OtherConfig.DeleteStallItemCost = OtherSheet.Rows[0].GetInt("DeleteStallItemCost");
			OtherConfig.ScheduleSaveGameDataInterval = OtherSheet.Rows[0].GetInt("ScheduleSaveGameDataInterval");

			// These three lists run in parallel. Each StallExpandDiamonds row adds one entry to
			// each list at the same index.
			OtherConfig.StallExpandDiamonds = new List<int>();
			OtherConfig.StallExpandNormalFriends = new List<int>();
			OtherConfig.StallExpandFacebookFriends = new List<int>();
			var StallExpandDiamondsSheet = book.Sheets["StallExpandDiamonds"];
			foreach (var row in StallExpandDiamondsSheet.Rows)
			{
				OtherConfig.StallExpandDiamonds.Add(row.GetInt("NeedDiamond"));
				OtherConfig.StallExpandNormalFriends.Add(row.GetInt("NeedNormalFriend"));
				OtherConfig.StallExpandFacebookFriends.Add(row.GetInt("NeedFacebookFriend"));
			}

			// The cell must be pipe-separated integers, so "4|7" gives [4, 7]. An empty cell
			// splits into one empty string, and int.Parse throws on it.
			var arr = OtherSheet.Rows[0].GetString("ExpandMaterial").Split('|');
			OtherConfig.ExpandMaterial = new List<int>();
			for(int i=0; i<arr.Length; ++i)
			{
				OtherConfig.ExpandMaterial.Add(int.Parse(arr[i]));
			}
			OtherConfig.ExpandLevel = OtherSheet.Rows[0].GetInt("ExpandLevel");
			// The value comes from the "MineLevel" column.
			OtherConfig.GreenJewelUnlockLevel = OtherSheet.Rows[0].GetInt("MineLevel");
			OtherConfig.MapChestRefreshInterval = OtherSheet.Rows[0].GetInt("MapChestRefreshInterval");
			OtherConfig.MapChestMaxCount = OtherSheet.Rows[0].GetInt("MapChestMaxCount");

			OtherConfig.FactoryExpandDiamonds = new List<int>();
			var FactoryExpandDiamondsSheet = book.Sheets["FactoryExpandDiamonds"];
			foreach (var row in FactoryExpandDiamondsSheet.Rows)
			{
				OtherConfig.FactoryExpandDiamonds.Add(row.GetInt("NeedDiamond"));
			}

			// The value is never below 5: a cell of 3 gives 5, while 8 stays 8.
			OtherConfig.MinSessionLength = Math.Max(5.0f, OtherSheet.Rows[0].GetFloat("MinSessionLength"));


            // ship
		    OtherConfig.ShipRewardRatio = OtherSheet.Rows[0].GetFloat("ShipRewardRatio");
		    OtherConfig.ShipDiamondsRewards = OtherSheet.Rows[0].GetInt("ShipDiamondsRewards");
		    OtherConfig.RateReward = OtherSheet.Rows[0].GetInt("RateReward");
		    OtherConfig.DeleteShipOrderCost = OtherSheet.Rows[0].GetInt("DeleteShipOrderCost");
		    OtherConfig.ShipTimeMax = OtherSheet.Rows[0].GetInt("ShipTimeMax");
		    OtherConfig.ShipTimeMin = OtherSheet.Rows[0].GetInt("ShipTimeMin");
		    OtherConfig.TimeXRate = OtherSheet.Rows[0].GetFloat("TimeXRate");
		    OtherConfig.TimeYRate = OtherSheet.Rows[0].GetFloat("TimeYRate");


			// Maps StorageID to its pipe-separated material list. Add throws if a StorageID
			// repeats.
			StorageUpgrade = new Dictionary<int, List<int>>();
			var StorageUpgradeSheet = book.Sheets["StorageUpgrade"];
			for (int i = 0; i < StorageUpgradeSheet.Rows.Count; i++)
			{
				var t = new List<int>();
				var arr2 = StorageUpgradeSheet.Rows[i].GetString("Material").Split('|');
				for (int j = 0; j < arr2.Length; ++j)
				{
					t.Add(int.Parse(arr2[j]));
				}

				StorageUpgrade.Add(StorageUpgradeSheet.Rows[i].GetInt("StorageID"), t);
			}

			TreasureConfigs = new Dictionary<int, TreasureConfig>();
			var TreasureSheet = book.Sheets["Treasure"];
			for (int i = 0; i < TreasureSheet.Rows.Count; i++)
			{
				var t = new Treasure();
				var temp = TreasureSheet.Rows[i].GetString("Award");
				// A numeric Award cell is stored as an item ID. Any other text must name an
				// AwardType member.
				if (temp.IsNumeric())
				{
					t.AwardId = int.Parse(temp);
				}
				else
				{
					t.AwardType = (AwardType)Enum.Parse(typeof(AwardType), temp);
				}
				
				t.Prob = TreasureSheet.Rows[i].GetInt("Probability");
				t.Amount = TreasureSheet.Rows[i].GetInt("Amount");
				int id = TreasureSheet.Rows[i].GetInt("ID");
				// Rows sharing an ID are merged into one TreasureConfig, and ProbSum adds up their
				// Probability values. Two rows with ID 7 and probabilities 30 and 70 give one
				// entry with two items and ProbSum 100.
				if (TreasureConfigs.ContainsKey(id))
				{
                    TreasureConfigs[id].List.Add(t);
                    TreasureConfigs[id].ProbSum += t.Prob;
				}
				else
				{
					TreasureConfig t2 = new TreasureConfig
					{
						Id = id,
						ProbSum = 0
					};
					TreasureConfigs.Add( id, t2);
					TreasureConfigs[id].List.Add(t);
					TreasureConfigs[id].ProbSum += t.Prob;
				}
			}

			// Rows are kept in sheet order and are not grouped or keyed.
			TreasureAccum = new List<TreasureAccum>();
			var treasureAccumSheet = book.Sheets["TreasureAccum"];
			for (int i = 0; i < treasureAccumSheet.Rows.Count; i++)
			{
				var t = new TreasureAccum();
				t.TreasureId = treasureAccumSheet.Rows[i].GetInt("TreasureID");
				t.Accum = treasureAccumSheet.Rows[i].GetInt("TreasureAccum");
				t.Level = treasureAccumSheet.Rows[i].GetInt("Level");
				TreasureAccum.Add(t);
			}

			BarrierConfigs = new Dictionary<string, BarrierConfig>();
			var barrierSheet = book.Sheets["Barrier"];
			var tempToolIdList = new List<int>();
			for (int i = 0; i < barrierSheet.Rows.Count; i++)
			{
				var toolId = barrierSheet.Rows[i].GetInt("ToolID");
				// Keyed by the Prefab name. Add throws if a prefab name repeats.
				BarrierConfigs.Add(barrierSheet.Rows[i].GetString("Prefab"), new BarrierConfig
				{
					Size = new Point(barrierSheet.Rows[i].GetInt("SizeX"), barrierSheet.Rows[i].GetInt("SizeY")),
					ToolID = toolId
				});

				if (!tempToolIdList.Contains(toolId))
				{
					tempToolIdList.Add(toolId);
				}
			}

			StaticBarrierDatas = new List<BarrierData>();
			// In play mode the map file comes from the "mapfile" asset bundle through
			// PrefabManager; otherwise Resources loads it. If nothing is found, the list stays
			// empty.
			var text = Application.isPlaying
				? PrefabManager.AbInstantiate<TextAsset>("mapfile", "barrier", "mapfile/barrier")
				: Resources.Load("mapfile/barrier", typeof (TextAsset)) as TextAsset;
			if (text != null)
			{
				// The deserialized list is stored as is.
				var barrierList = JsonConvert.DeserializeObject<BarrierList>(text.text);
				StaticBarrierDatas = barrierList.List;
			}

			BlockConfigs = new Dictionary<string, BlockConfig>();
			var blockSheet = book.Sheets["Block"];
			foreach (var row in blockSheet.Rows)
			{
				var key = row.GetString("Prefab");
				var t = new BlockConfig
				{
					Prefab = key,
					Size = new Point(row.GetInt("SizeX"), row.GetInt("SizeY"))
				};
				// The indexer is used here, so a repeated Prefab replaces the earlier row, whereas
				// Barrier rows throw on a repeat.
				BlockConfigs[key] = t;
			}

			StaticBlockDatas = new List<BlockData>();
			text = Application.isPlaying
				? PrefabManager.AbInstantiate<TextAsset>("mapfile", "block", "mapfile/block")
				: Resources.Load("mapfile/block", typeof (TextAsset)) as TextAsset;
			if (text != null)
			{
                var blockList = JsonConvert.DeserializeObject<BlockList>(text.text);
				StaticBlockDatas = blockList.List;
			}

            // Loaded and handled the same way as the block file above.
            PreviousBlockDatas = new List<BlockData>();
            text = Application.isPlaying
                ? PrefabManager.AbInstantiate<TextAsset>("mapfile", "blockPrevious", "mapfile/blockPrevious")
                : Resources.Load("mapfile/blockPrevious", typeof(TextAsset)) as TextAsset;
            if (text != null)
            {
                var blockList = JsonConvert.DeserializeObject<BlockList>(text.text);
                PreviousBlockDatas = blockList.List;
            }

			AchievementConfigs = new Dictionary<int, AchievementConfig>();
			var achievementSheet = book.Sheets["Achievement"];
			for (int i = 0; i < achievementSheet.Rows.Count; i++)
			{
				var id = achievementSheet.Rows[i].GetInt("ID");
				AchievementConfig t;


				// Rows sharing an ID form one achievement. Type and Goods are taken from the first
				// row for that ID, and later rows only add levels.
				if (!AchievementConfigs.ContainsKey(id))
				{
					t = new AchievementConfig
					{
						Id = id,
						Type = (AchievementType)Enum.Parse(typeof(AchievementType), achievementSheet.Rows[i].GetString("Type")),
						AchiLevel = new Dictionary<int, Achievement>(),
						Goods = achievementSheet.Rows[i].GetInt("Goods")
					};
					AchievementConfigs[id] = t;
				}
				

				Achievement a = new Achievement
				{
					Diamond = achievementSheet.Rows[i].GetInt("Diamond"),
					Exp = achievementSheet.Rows[i].GetInt("Exp"),
					Time = achievementSheet.Rows[i].GetInt("Time"),
					Num = achievementSheet.Rows[i].GetInt("Num"),
					LevelID = achievementSheet.Rows[i].GetInt("Level")
				};
				// Levels are keyed by the Level column, so a repeated level for the same ID
				// replaces the earlier one.
				AchievementConfigs[id].AchiLevel[a.LevelID] = a;
			}

			IapConfigs = new Dictionary<string, IapConfig>();
			if (book.Sheets.ContainsKey("IAP"))
			{
				var sheet = book.Sheets["IAP"];
				for (int i = 0; i < sheet.Rows.Count; i++)
				{
					// Keyed by the Id column, and Add throws on a repeat. Price stays as text, and
					// Fb is not filled from the sheet.
					IapConfigs.Add(sheet.Rows[i].GetString("Id"), new IapConfig
					{
						GooglePlay = sheet.Rows[i].GetString("GooglePlay"),
						AppStore = sheet.Rows[i].GetString("AppleStore"),
						Wp = sheet.Rows[i].GetString("WP"),
						Recommend = sheet.Rows[i].GetInt("Recommend"),
						Amount = sheet.Rows[i].GetInt("Amount"),
						Price = sheet.Rows[i].GetString("Price"),
						Currency = (CurrencyType)Enum.Parse(typeof(CurrencyType), sheet.Rows[i].GetString("Currency"))
					});
				}
			}

		    ReclaimConfigs = new List<int>();
			if (book.Sheets.ContainsKey("BlockTools"))
			{
				var toolSheet = book.Sheets["BlockTools"];
				foreach (var row in toolSheet.Rows)
				{
					// Tool amounts are stored in row order with no key.
					ReclaimConfigs.Add(row.GetInt("ToolsAmount"));
				}
			}

			MinerialsConfigs  = new Dictionary<int, MineralConfig> ();
			if (book.Sheets.ContainsKey ("Mine")) 
			{
				var mineSheet = book.Sheets ["Mine"];
				foreach (var row in mineSheet.Rows) 
				{
					var id = row.GetInt ("ID");
					var config2 = new MineralConfig
					{
						Id = id,
                        GoodsId=row.GetInt("GoodsID")
					};
                    // The loop bound of 3 means only Pro_1 and Pro_2 are read. Blank cells are
                    // skipped.
                    for (int i = 1; i < 3; i++)
                    {
                        if (!string.IsNullOrEmpty(row.GetString("Pro_" + i.ToString(CultureInfo.InvariantCulture)).Trim()))
                        {
                            config2.Probability.Add(row.GetInt("Pro_" + i.ToString(CultureInfo.InvariantCulture)));
                        }
                    }

					MinerialsConfigs[id] = config2;
				}
			}

			MapChestConfigs = new List<MapChestConfig>();
			// Without a MapChest sheet the list stays empty. Roulette below works the same way.
			if(book.Sheets.ContainsKey("MapChest"))
			{
				var mapChestSheet = book.Sheets["MapChest"];
				for( int i = 0 ; i < mapChestSheet.Rows.Count; i++ )
				{
					var t = new MapChestConfig{
						TypeId = (TypeId)(string.IsNullOrEmpty(mapChestSheet.Rows[i].GetString("Type")) ? 0: mapChestSheet.Rows[i].GetInt("Type")),
						Probability = mapChestSheet.Rows[i].GetInt("Probability"),
						Min = mapChestSheet.Rows[i].GetInt("Min"),
						Max = mapChestSheet.Rows[i].GetInt("Max")
					};
					MapChestConfigs.Add(t);
				}
			}

			RouletteConfigs = new List<RouletteConfig>();
			if(book.Sheets.ContainsKey("Roulette"))
			{
				var rouletteSheet = book.Sheets["Roulette"];
				for( int i = 0; i < rouletteSheet.Rows.Count; i++ )
				{
					var t = new RouletteConfig
					{
						Id = rouletteSheet.Rows[i].GetInt("ID"),
						TypeId = (TypeId)(string.IsNullOrEmpty(rouletteSheet.Rows[i].GetString("Type")) ? 0: rouletteSheet.Rows[i].GetInt("Type")),
						PayTypeId = (TypeId)(string.IsNullOrEmpty(rouletteSheet.Rows[i].GetString("PayType")) ? 0: rouletteSheet.Rows[i].GetInt("PayType")),
						Amount = rouletteSheet.Rows[i].GetInt("Amount"),
						Probability = rouletteSheet.Rows[i].GetFloat("Probability")
					};
					RouletteConfigs.Add(t);
				}
			}

			//广告励
            VideoAdsConfigs = new List<VideoAdsConfig>();
            if (book.Sheets.ContainsKey("VideoAds"))
            {
                var adsSheet = book.Sheets["VideoAds"];


                // The starting value counts every header that contains "Probability". Each row
                // then lowers it to the number of columns it could read in sequence. For example,
                // headers 1Probability, 2Probability and 4Probability start it at 3, but each row
                // reads only two, so it ends at 2.
                VideoAdsMaxViewCount = adsSheet.Header.Count(k => k.Contains("Probability"));

                foreach (var row in adsSheet.Rows)
                {
                    var t = new VideoAdsConfig
                    {
                        Type = row.GetInt("Type"),
                        Amount = row.GetInt("Amount"),
                        Probabilities = new List<int>()
                    };

                    // Columns are looked up as 1Probability, 2Probability and so on, stopping at
                    // the first number with no header.
                    int index = 1;

                    while (true)
                    {
                        var key = string.Format("{0}Probability", index);
                        if (!adsSheet.Header.Contains(key))
                        {
                            break;
                        }

                        t.Probabilities.Add(row.GetInt(key));

                        ++index;
                    }

                    VideoAdsConfigs.Add(t);

                    VideoAdsMaxViewCount = Math.Min(VideoAdsMaxViewCount, t.Probabilities.Count);
                }
            }

            // 货船难度系数参数
            ShipDifficultyConfigs = new List<ShipDifficultyConfig>();
            // One ShipDifficultyConfig is added per row, with its four probability columns, in
            // sheet order.
            var shipDifficultyDegreeSheet = book.Sheets["ShipDifficulty"];
		    for (int i = 0; i < shipDifficultyDegreeSheet.Rows.Count; i++)
		    {
                var config2 = new ShipDifficultyConfig
                {
                    Probability1 = shipDifficultyDegreeSheet.Rows[i].GetInt("Probability1"),
                    Probability2 = shipDifficultyDegreeSheet.Rows[i].GetInt("Probability2"),
                    Probability3 = shipDifficultyDegreeSheet.Rows[i].GetInt("Probability3"),
                    Probability4 = shipDifficultyDegreeSheet.Rows[i].GetInt("Probability4"),
                };
                ShipDifficultyConfigs.Add(config2);
            }


            //货船 订单回报
            ShipOrderRewardConfigs = new List<ShipOrderRewardConfig>();
            // One entry is added per row, in sheet order.
            var shipOrderRewardSheet = book.Sheets["ShipOrderReward"];
            for (int i = 0; i < shipOrderRewardSheet.Rows.Count; i++)
            {
                var config2 = new ShipOrderRewardConfig()
                {
                    LowProbability = shipOrderRewardSheet.Rows[i].GetInt("LowProbability"),
                    MiddleProbability = shipOrderRewardSheet.Rows[i].GetInt("MiddleProbability"),
                    HighProbability = shipOrderRewardSheet.Rows[i].GetInt("HighProbability"),
                };
                ShipOrderRewardConfigs.Add(config2);
            }

            ShipDifficultyDegreeConfigs = new List<ShipDifficultyDegreeConfig>();
            var shipDifficultyReward = book.Sheets["DifficultyDegree"];
            for (int i = 0; i < shipDifficultyReward.Rows.Count; i++)
            {
                ShipDifficultyDegreeConfig config2 = new ShipDifficultyDegreeConfig()
                {
                    Coefficient = shipDifficultyReward.Rows[i].GetFloat("Ship"),
                };
                ShipDifficultyDegreeConfigs.Add(config2);
            }


            // Set last, so IsLoaded is true only after every section above has finished.
            _isLoaded = true;
			return true;
		}
	}

	/// <summary>
	/// The constructor creates both lists, so the loader can add to them without null checks. IsNew
	/// starts false and is not set by the loader.
	/// </summary>
	public class GoodsConfig
	{
		public GoodsConfig()
		{
			Materials = new List<Materials>();
			HarvestAmount = new List<int>();
			IsNew = false;
		}

		public int Id { get; set; }
		public int Stock { get; set; }
		public int Price { get; set; }
		public float Diamond { get; set; }
		public int Level { get; set; }
		public int ProductionBuilding { get; set; }
		public String Name { get; set; }
		public List<Materials> Materials { get; set; }
		public List<int> HarvestAmount { get; set; }
		public int Exp { get; set; }
		public int Time { get; set; }
		public int OrderLimit { get; set; }
		public int Treasure { get; set; }
		public int Gift { get; set; }
        public bool IsNew { get; set; }
        public TypeId Type { get; set; }
        public string IconAssetBundle { get; set; }
    }

	/// <summary>
	/// One material requirement, parsed from an "id|amount" cell of the Goods sheet.
	/// </summary>
	public class Materials
	{
		public Materials()
		{
			
		}

		public int Id { get; set; }
		public int Amount { get; set; }
	}

    /// <summary>
    /// Holds one purchasable item's store product IDs for each platform, along with its amount,
    /// price text and currency.
    /// </summary>
    public class IapConfig
    {
        public IapConfig()
        {
            
        }
		public string GooglePlay { get; set; }
		public string AppStore { get; set; }
		public string Wp { get; set; }
		public string Fb { get; set; }
		public int Recommend { get; set; }
		public int Amount { get; set; }
		public string Price { get; set; }
		public CurrencyType Currency { get; set; }
	}
}
