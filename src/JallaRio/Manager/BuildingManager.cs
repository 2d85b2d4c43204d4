/*
 * Rebuilds a saved farm as Unity scene objects and keeps a static registry of placed buildings
 * keyed by their guid. Initialize runs a fixed sequence. It first updates the block flags for the
 * new map layout and then creates the buildings, which fills the registry. Crops, fruit trees,
 * animals, factory queues, fences and wharfs come next; most of these find their building through
 * the registry, so they must run after AddBuildings. Buildings that do not fit their tiles on the
 * player's own farm go into a separate list, which TollBreakdown and CutTollBreakdownBuilding
 * later act on. A charm total is cached and kept current through the ValuesManager refresh event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Framework;
using JallaRio.Framework.Manager;
using Language;
using UnityEngine;
using Debug = UUNI.Utilities.Debugger;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
namespace JallaRio.Manager
{
	/// <summary>
	/// All state is static, so a single registry, breakdown list and charm cache exist per process
	/// and are shared by every caller.
	/// </summary>
	public class BuildingManager
	{
		/// <summary>
		/// Created lazily by AddToTollBreakdownList and reset to null by ClearTollBreakdownList; it
		/// holds own-farm buildings that failed AddBuildingToTiles, excluding fruit trees.
		/// </summary>
		private static List<BuildingProperty> TollBreakdownList;

		/// <summary>
		/// Filled by AddBuildings and AddBuilding and emptied by Unload and at the start of
		/// AddBuildings; the key is the building's BGid.
		/// </summary>
		private static Dictionary<string, BuildingProperty> _buildingDict = new Dictionary<string, BuildingProperty>();

		/// <summary>
		/// Negative means not yet computed; GetCharm fills it on first use and OnCharmRefreshed
		/// overwrites it.
		/// </summary>
		private static int _charm = -1;

		public static Dictionary<string, BuildingProperty> BuildingDict
		{
			get
			{
				// The fallback is a new detached dictionary, so anything added to it would not
				// reach the registry.
				return _buildingDict ?? new Dictionary<string, BuildingProperty>();
			}
		}

		/// <summary>
		/// Each call adds another CharmRefreshed subscription, and AddBuildings clears the registry
		/// before refilling it.
		/// </summary>
		public static void Initialize()
		{
			// Must come before AddBlock, because it sets the NewBlockList flags that AddBlock
			// reads.
			PlanningNewMap();
			// Crops, trees, animals, products and fences are only attached when their guid is
			// found in the registry, so this must run before them.
			AddBuildings();
			AddCrop();
			AddTreeProperty();
			AddAnimals();
			AddProducts();
			AddBarrier();
			AddBlock();
			AddFenceProperty();
			InitializeWharfData();
			ValuesManager.CharmRefreshed += OnCharmRefreshed;
		}

		/// <summary>
		/// Runs once per save, guarded by the PlanningNewMap flag. A current static block is
		/// flagged in NewBlockList when its rectangle overlaps any previous-layout block whose
		/// BlockList flag is set.
		/// </summary>
		private static void PlanningNewMap()
		{
			if (!GameDataManager.GameData.PlanningNewMap)
			{
				// When BlockList is null or shorter than the previous layout, the overlap pass is
				// skipped, but the flag below is still set.
				if (GameDataManager.GameData.BlockList != null && GameDataManager.GameData.BlockList.Count >= ConfigModel.PreviousBlockDatas.Count)
				{
					List<Rect> old_rects = new List<Rect>();
					for (int o = 0; o < ConfigModel.PreviousBlockDatas.Count; o++)
					{
						if (GameDataManager.GameData.BlockList[o])
						{
							BlockData previousBlockData = ConfigModel.PreviousBlockDatas[o];
							// A Y angle whose remainder mod 180 exceeds 5 selects ToVector2Anti
							// for the size: 90 gives 90 (Anti), 180 gives 0 (plain), 270 gives 90
							// (Anti).
							Rect previousBlockRect = new Rect(previousBlockData.TilePosition, (previousBlockData.Angle.y % 180f > 5f) ? ConfigModel.BlockConfigs[previousBlockData.PrefabName].Size.ToVector2Anti() : ConfigModel.BlockConfigs[previousBlockData.PrefabName].Size.ToVector2());
							old_rects.Add(previousBlockRect);
						}
					}
					for (int i = 0; i < ConfigModel.StaticBlockDatas.Count; i++)
					{
						BlockData staticBlockData = ConfigModel.StaticBlockDatas[i];
						Rect blockrect = new Rect(staticBlockData.TilePosition, (staticBlockData.Angle.y % 180f > 5f) ? ConfigModel.BlockConfigs[staticBlockData.PrefabName].Size.ToVector2Anti() : ConfigModel.BlockConfigs[staticBlockData.PrefabName].Size.ToVector2());
						// Unity's Rect.Overlaps needs a strictly positive shared area, so
						// rectangles that only touch along an edge do not flag the block.
						if (old_rects.Any((Rect p) => p.Overlaps(blockrect)))
						{
							// NewBlockList is indexed by static block index and must have at least
							// as many entries as StaticBlockDatas.
							GameDataManager.GameData.NewBlockList[i] = true;
						}
					}
				}
				// Set even when the overlap pass was skipped, so the migration never runs again
				// for this save.
				GameDataManager.GameData.PlanningNewMap = true;
			}
		}

		public static int GetCharm()
		{
			// Computes the total only on the first call; later calls return the cache until the
			// refresh event replaces it.
			if (_charm < 0)
			{
				_charm = ValuesManager.AccumAllCharm(true);
				return _charm;
			}
			return _charm;
		}

		/// <summary>
		/// Only the new value is kept; the delay argument is ignored here.
		/// </summary>
		private static void OnCharmRefreshed(int value, float delay)
		{
			_charm = value;
		}

		/// <summary>
		/// Only empties the registry; scene objects are destroyed separately by ClearUp.
		/// </summary>
		public static void Unload()
		{
			if (_buildingDict != null)
			{
				_buildingDict.Clear();
			}
		}

		public static void AddBuilding(string guid, BuildingProperty building)
		{
			// Dictionary.Add throws on a duplicate guid, whereas AddBuildings uses the indexer and
			// overwrites.
			_buildingDict.Add(guid, building);
		}

		public static void RemoveBuilding(string guid)
		{
			_buildingDict.Remove(guid);
		}

		public static BuildingProperty GetBuilding(string guid)
		{
			// Returns null for an unknown guid instead of throwing.
			return _buildingDict.ContainsKey(guid) ? _buildingDict[guid] : null;
		}

		public static BuildingProperty[] GetBuildings(int id)
		{
			// Only buildings with this config Id whose GameObject exists and is active are
			// returned.
			return _buildingDict.Values.Where((BuildingProperty b) => b.Id == id && b.gameObject != null && b.gameObject.activeSelf).ToArray();
		}

		public static BuildingProperty[] GetBuildingsByGroup(int group)
		{
			// Each building's Id must be present in BuildingConfigs, or the lookup throws
			// KeyNotFoundException.
			return (from b in _buildingDict.Values
			where b.gameObject.activeSelf && ConfigModel.BuildingConfigs[b.Id].Group == @group
			select b).ToArray();
		}

		public static int GetBuildingsCountByGroup(int group)
		{
			// Same filter as GetBuildingsByGroup, counted without building an array.
			return _buildingDict.Values.Count((BuildingProperty b) => b.gameObject.activeSelf && ConfigModel.BuildingConfigs[b.Id].Group == group);
		}

		private static void AddProducts()
		{
			// For each factory building, a FactoryData entry keyed by the building guid is created
			// if missing, so saved queues survive and new factories start empty.
			foreach (KeyValuePair<string, BuildingProperty> kv in _buildingDict)
			{
				if (kv.Value.MenuStyle == MenuStyle.Factory)
				{
					if (!GameDataManager.GameData.Factories.ContainsKey(kv.Value.BGid))
					{
						GameDataManager.GameData.Factories[kv.Value.BGid] = FactoryData.New(kv.Value.BGid);
					}
					ProducingListController producingListController = kv.Value.GetComponent<ProducingListController>();
					// The building prefab must carry a ProducingListController, or this call
					// throws.
					producingListController.Initialzie(GameDataManager.GameData.Factories[kv.Value.BGid]);
				}
			}
		}

		private static void AddAnimals()
		{
			for (int i = 0; i < GameDataManager.GameData.Animals.Count; i++)
			{
				AnimalData data = GameDataManager.GameData.Animals[i];
				LivestockConfig cfg = ConfigModel.LivestockConfigs[data.Id];
				// Animals whose pen was not loaded (a visited pen that did not fit) are skipped.
				if (!_buildingDict.ContainsKey(data.BGid))
				{
					continue;
				}
				BuildingProperty bp = _buildingDict[data.BGid];
				Transform parent = bp.transform.FindChild("AnimalContent");
				// Uses the first Unlock entry of the pen's building config. A value of 20 or more
				// picks the level20 bundle and anything lower picks level1, so 20 maps to level20
				// here.
				int bLevel = ConfigModel.BuildingConfigs[ConfigModel.LivestockConfigs[data.Id].Building].Unlock[0];
				GameObject animalObject = PrefabManager.AbInstantiate<GameObject>($"level{((bLevel >= 20) ? 20 : 1)}/animalsprefabs/animal_{data.Id}", "animal_" + data.Id, "AnimalsPrefabs/animal_" + data.Id, null, false);
				AnimalController animalController = animalObject.GetComponent<AnimalController>();
				animalController.transform.SetParent(parent);
				animalController.transform.localPosition = data.WPos;
				animalController.transform.localEulerAngles = data.Angle;
				animalController.ProductID = cfg.Product;
				animalController.FodderID = cfg.Fodder;
				animalController.PenBuildingProperty = bp;
				animalController.AnimalAiManager = bp.GetComponent<AnimalAIManager>();
				// The animal is registered with the pen's AI manager before Initialize, so the
				// manager already lists it.
				animalController.AnimalAiManager.AnimalList.Add(animalController);
				animalController.Initialize(data);
			}
			// This runs as a second pass so that HandleAnimalOverlap sees every animal of every
			// pen.
			foreach (KeyValuePair<string, BuildingProperty> kv in _buildingDict)
			{
				if (ConfigModel.BuildingConfigs[kv.Value.Id].MenuStyle == MenuStyle.Animal)
				{
					AnimalAIManager animalAiManager = kv.Value.GetComponent<AnimalAIManager>();
					if (animalAiManager != null)
					{
						animalAiManager.HandleAnimalOverlap();
					}
				}
			}
		}

		private static void AddCrop()
		{
			// Crop guids with no matching building are collected and removed after the loop;
			// removing them inside the foreach would invalidate the enumerator.
			List<string> errorGids = new List<string>();
			foreach (KeyValuePair<string, CropData> crop in GameDataManager.GameData.Crops)
			{
				if (_buildingDict.ContainsKey(crop.Key))
				{
					FieldController fc = _buildingDict[crop.Key].GetComponent<FieldController>();
					fc.Sow(crop.Value, false);
				}
				else
				{
					errorGids.Add(crop.Key);
				}
			}
			for (int i = 0; i < errorGids.Count; i++)
			{
				GameDataManager.GameData.Crops.Remove(errorGids[i]);
			}
		}

		private static void AddTreeProperty()
		{
			for (int i = 0; i < GameDataManager.GameData.FruitTrees.Count; i++)
			{
				FruitData data = GameDataManager.GameData.FruitTrees[i];
				// Normalized even for trees that are skipped below, so the saved data never keeps
				// a null list.
				if (data.FruitCounts == null)
				{
					data.FruitCounts = new List<int>();
				}
				if (!_buildingDict.ContainsKey(data.BGid))
				{
					continue;
				}
				FruitTreeController fruitTreeController = _buildingDict[data.BGid].GetComponent<FruitTreeController>();
				fruitTreeController.Initialzie(data);
				// States below 4 replant with the seconds elapsed between STime and login, so an
				// STime 90 seconds before login passes 90. State 4 restores fruit and model, state
				// 5 only the model, and any other state gets nothing beyond Initialzie.
				if (data.State < 4)
				{
					fruitTreeController.Plant((float)(GameDataManager.LoginServerTime - data.STime).TotalSeconds);
				}
				else if (data.State == 4)
				{
					fruitTreeController.ShowFruits(data.HavestTimes, data.FruitCounts);
					fruitTreeController.ChangeModel(data.State);
				}
				else if (data.State == 5)
				{
					fruitTreeController.ChangeModel(data.State);
				}
			}
			// The callback runs when the server answers, after the trees above are already set up.
			Gateway.NeedHelpItemList(GameDataManager.GameData.DataId, delegate(OperationResult<NeedHelpItemsResponse> list)
			{
				// ErrorCode 1 is the branch that logs success; every other code is translated and
				// logged.
				if (list.ErrorCode == 1)
				{
					Debug.Debug("get need help Item list success !");
					Debug.Debug("list.State.Items.Count  " + list.State.Items.Count);
					if (list.State.Items.Count > 0)
					{
						// Starts with every returned guid; guids that match a saved tree are
						// removed below, and the rest are sent to DeleteHelp.
						List<string> unmatchedHelpGuids = new List<string>();
						for (int k = 0; k < list.State.Items.Count; k++)
						{
							unmatchedHelpGuids.Add(list.State.Items[k].Guid);
						}
						// The tag ends true only when an item matching a saved tree has an empty
						// GiverName, which also stops the loop. For example, items A (matched,
						// giver set) and B (unmatched) leave it false.
						for (int j = 0; j < list.State.Items.Count; j++)
						{
							if (GameDataManager.GameData.FruitTrees.Any((FruitData f) => f.BGid == list.State.Items[j].Guid))
							{
								if (string.IsNullOrEmpty(list.State.Items[j].GiverName))
								{
									AddOrRemoveFriendBtnController.NeedHelpTag = true;
									break;
								}
								AddOrRemoveFriendBtnController.NeedHelpTag = false;
							}
							else
							{
								AddOrRemoveFriendBtnController.NeedHelpTag = false;
							}
						}
						for (int i = 0; i < list.State.Items.Count; i++)
						{
							for (int j = 0; j < GameDataManager.GameData.FruitTrees.Count; j++)
							{
								FruitData fruitTreeData = GameDataManager.GameData.FruitTrees[j];
								if (fruitTreeData.BGid == list.State.Items[i].Guid)
								{
									// Removed as soon as the guid matches saved tree data, even
									// when the tree's building is missing below, so such guids are
									// never deleted on the server.
									unmatchedHelpGuids.Remove(list.State.Items[i].Guid);
									Debug.Debug("NeedHelpItemList" + list.State.Items.Count + list.State.Items[i].GiverName + list.State.Items[i].Guid);
									if (!_buildingDict.ContainsKey(fruitTreeData.BGid))
									{
										// Skips only this tree; the inner loop continues with the
										// remaining trees.
										continue;
									}
									FruitTreeController helpedTreeController = _buildingDict[fruitTreeData.BGid].GetComponent<FruitTreeController>();
									// An empty GiverName forces the tree to state 5 with
									// HavestTimes 3 in both the saved data and the controller.
									// Otherwise the helper's name is shown.
									if (string.IsNullOrEmpty(list.State.Items[i].GiverName))
									{
										fruitTreeData.State = 5;
										helpedTreeController.State = 5;
										helpedTreeController.HavestTimes = 3;
										helpedTreeController.ChangeModel(5);
										helpedTreeController.SetHelpTagProperty();
									}
									else
									{
										helpedTreeController.SetHelperUi(list.State.Items[i].GiverName);
									}
								}
							}
						}
						// Only leftover guids are deleted. The result is just logged, and failed
						// guids are listed but not retried.
						if (unmatchedHelpGuids.Count > 0)
						{
							string[] deleteguids = unmatchedHelpGuids.ToArray();
							Gateway.DeleteHelp(deleteguids, delegate(OperationResult<DeleteHelpResponse> or)
							{
								if (or.ErrorCode == 1)
								{
									if (or.State.FailedList.Count == 0)
									{
										Debug.Debug("Delete help success");
									}
									else
									{
										foreach (string failedGuid in or.State.FailedList)
										{
											Debug.Debug("failed uids" + failedGuid);
										}
									}
								}
								else
								{
									Debug.Debug("Delete help failed by " + ServerError.Translate(or.ErrorCode));
								}
							});
						}
					}
					else
					{
						// An empty server list clears the tag.
						AddOrRemoveFriendBtnController.NeedHelpTag = false;
					}
				}
				else
				{
					Debug.Debug("get need help Item list failed by " + ServerError.Translate(list.ErrorCode));
				}
			});
		}

		private static void AddFenceProperty()
		{
			// Fences without a building are skipped but stay in the saved data, unlike crops.
			foreach (FenceData fence in GameDataManager.GameData.Fences)
			{
				if (_buildingDict.ContainsKey(fence.BGid))
				{
					FenceController fenceController = _buildingDict[fence.BGid].GetComponent<FenceController>();
					fenceController.Initialize(fence);
					fenceController.ClearData();
					fenceController.SetFenceParts();
					fenceController.ShowModelParts();
				}
			}
		}

		/// <summary>
		/// Leaves the registry untouched, so it is paired with Unload.
		/// </summary>
		public static void ClearUp()
		{
			GameObject buildingParent = GameObject.Find("BuildingParent");
			if (buildingParent != null)
			{
				for (int j = 0; j < buildingParent.transform.childCount; j++)
				{
					// Object.Destroy takes effect after the current frame, so childCount stays
					// constant and the index loop visits every child.
					UnityEngine.Object.Destroy(buildingParent.transform.GetChild(j).gameObject);
				}
			}
			GameObject barrierParent = GameObject.Find("BarrierParent");
			if (barrierParent != null)
			{
				for (int i = 0; i < barrierParent.transform.childCount; i++)
				{
					GameObject barrier = barrierParent.transform.GetChild(i).gameObject;
					// Only names built by AddBarrier's dynamic branch start with this prefix, so
					// static barriers are kept.
					if (barrier.name.StartsWith("Dynamic"))
					{
						UnityEngine.Object.Destroy(barrier);
					}
				}
			}
		}

		private static void AddToTollBreakdownList(BuildingProperty bp)
		{
			if (TollBreakdownList == null)
			{
				TollBreakdownList = new List<BuildingProperty>();
			}
			TollBreakdownList.Add(bp);
		}

		public static void ClearTollBreakdownList()
		{
			TollBreakdownList = null;
		}

		/// <summary>
		/// Only shown in normal game mode and outside visitor mode. Confirming opens EditScene; the
		/// list itself is not cleared here.
		/// </summary>
		public static void TollBreakdown()
		{
			if (TollBreakdownList != null && TollBreakdownList.Count > 0 && GameDataManager.GameMode == GameMode.Normal && !GameDataManager.VisitorMode)
			{
				MessageBox.Show(LanguageService.GetFromFile("UI", "TollBreakdown", "你的房子已经被强拆了，请重新布置你的农场"), new MessageBox.MessageBoxOption
				{
					Title = LanguageService.GetFromFile("UI", "Yes", "Yes"),
					Action = delegate
					{
						Game.Current.SceneManager.Popup("EditScene", false, null);
					}
				}, null);
			}
		}

		/// <summary>
		/// Calls Cut(true) on every listed building. The result is true if any of them is not a
		/// Decoration, and the list is left in place.
		/// </summary>
		public static bool CutTollBreakdownBuilding()
		{
			bool result = false;
			if (TollBreakdownList != null && TollBreakdownList.Count > 0)
			{
				foreach (BuildingProperty tollBreakdown in TollBreakdownList)
				{
					if (tollBreakdown.MenuStyle != MenuStyle.Decoration)
					{
						result = true;
					}
					tollBreakdown.Cut(true);
				}
			}
			return result;
		}

		private static void AddBuildings()
		{
			GameObject buildingParent = GameObject.Find("BuildingParent");
			if (buildingParent == null)
			{
				// BuildingParent must exist in the scene before loading; without it the whole load
				// stops with this exception.
				throw new Exception("Need create BuildingParent in PlaySceneController first");
			}
			_buildingDict.Clear();
			for (int i = 0; i < GameDataManager.GameData.Buildings.Count; i++)
			{
				BuildingData data = GameDataManager.GameData.Buildings[i];
				BuildingConfig cfg = ConfigModel.BuildingConfigs[data.Id];
				// An Unlock value above 20 picks level20 and anything else picks level1. For
				// example, 25 gives level20/BuildingPrefabs/building_25 unless the config names
				// its own AssetBundle.
				int bundleLevel = ((ConfigModel.BuildingConfigs[cfg.Id].Unlock[0] > 20) ? 20 : 1);
				GameObject buildingObject = PrefabManager.AbInstantiate<GameObject>(string.IsNullOrEmpty(ConfigModel.BuildingConfigs[cfg.Id].AssetBundle) ? $"level{bundleLevel}/BuildingPrefabs/building_{cfg.Id}" : ConfigModel.BuildingConfigs[cfg.Id].AssetBundle, "building_" + cfg.Id, "BuildingPrefabs/building_" + cfg.Id, null, false);
				BuildingProperty buildingProperty = buildingObject.GetComponent<BuildingProperty>();
				// Only debug builds raise this message; in other builds the dictionary indexer
				// below rejects a null key itself.
				if (data.Gid == null && UnityEngine.Debug.isDebugBuild)
				{
					throw new Exception($"Building {data.Id} at {data.TPos} has null Guid");
				}
				// The building is registered before the tile check; the visitor branch removes it
				// again if it does not fit.
				_buildingDict[data.Gid] = buildingProperty;
				buildingProperty.transform.SetParent(buildingParent.transform, false);
				// Guid, id and a non-zero Tool are packed into the name, for example Gid g1, Id
				// 12, Tool 0 gives building_g1|ID_12|.
				buildingProperty.name = ((cfg.Tool != 0) ? $"building_{data.Gid}|ID_{cfg.Id}|Tool_{cfg.Tool}|" : $"building_{data.Gid}|ID_{cfg.Id}|");
				buildingProperty.RotationY = data.Ro;
				buildingProperty.TilePosition = data.TPos;
				buildingProperty.BGid = data.Gid;
				buildingProperty.Id = cfg.Id;
				buildingProperty.MovePriority = cfg.MovePriority;
				buildingProperty.MenuStyle = cfg.MenuStyle;
				buildingProperty.UserCreate = true;
				buildingProperty.Init();
				buildingProperty.SetTransform();
				// The fit result drives both branches below: visitors drop the building, while
				// owners queue it for breakdown.
				bool fits = buildingProperty.AddBuildingToTiles();
				if (!fits && GameDataManager.VisitorMode)
				{
					// The GameObject is destroyed and its dictionary entry removed.
					_buildingDict.Remove(data.Gid);
					UnityEngine.Object.Destroy(buildingProperty.gameObject);
					continue;
				}
				CreatingBuldingData creatingBuldingData = GameDataManager.GameData.CreatingBuildings.FirstOrDefault((CreatingBuldingData c) => c.BGid == data.Gid);
				if (creatingBuldingData != null)
				{
					// Saved buildings still in the construction list have their own children
					// hidden and get a ConstructionController plus a child model named
					// Construction.
					buildingProperty.transform.HideAllChildren();
					buildingProperty.gameObject.AddComponent<ConstructionController>();
					// A CTime later than the login time selects the in-progress model; otherwise
					// the finished model is used.
					if (creatingBuldingData.CTime > GameDataManager.LoginServerTime)
					{
						GameObject underConstructionModel = PrefabManager.AbInstantiate<GameObject>("level1/buildingconstruct", "jianzhao3", "BuildingConstruct/jianzhao3", null, false);
						underConstructionModel.transform.SetParent(buildingProperty.transform, false);
						underConstructionModel.transform.localPosition = Vector3.zero;
						underConstructionModel.name = "Construction";
					}
					else
					{
						GameObject finishedConstructionModel = PrefabManager.AbInstantiate<GameObject>("level1/buildingconstruct", "jianzaowancheng3", "BuildingConstruct/jianzaowancheng3", null, false);
						finishedConstructionModel.transform.SetParent(buildingProperty.transform, false);
						finishedConstructionModel.transform.localPosition = Vector3.zero;
						finishedConstructionModel.name = "Construction";
					}
				}
				// Non-fitting own-farm buildings stay registered and placed; fruit trees are never
				// queued.
				if (!fits && !GameDataManager.VisitorMode && buildingProperty.MenuStyle != MenuStyle.FruitTree)
				{
					AddToTollBreakdownList(buildingProperty);
				}
			}
		}

		/// <summary>
		/// Static barriers are matched across calls by the name PrefabName_index. A set
		/// StaticBarrierList flag removes the existing barrier from tiles and destroys it. A clear
		/// flag creates the barrier, or re-adds an existing one to tiles.
		/// </summary>
		private static void AddBarrier()
		{
			GameObject barrierParent = GameObject.Find("BarrierParent");
			if (barrierParent == null)
			{
				throw new Exception("Need create BarrierParent in PlaySceneController first");
			}
			for (int i = 0; i < ConfigModel.StaticBarrierDatas.Count; i++)
			{
				BarrierData data = ConfigModel.StaticBarrierDatas[i];
				// Failures are caught per barrier and logged, so one bad entry does not stop the
				// rest.
				try
				{
					string barrierName = $"{data.PrefabName}_{i}";
					Transform existingBarrier = barrierParent.transform.Find(barrierName);
					if (!GameDataManager.GameData.StaticBarrierList[i])
					{
						if (existingBarrier == null)
						{
							GameObject barrierObject = PrefabManager.AbInstantiate<GameObject>("Barrier", data.PrefabName, "Barrier/" + data.PrefabName, null, false);
							BarrierController barrier = barrierObject.GetComponent<BarrierController>();
							barrier.transform.SetParent(barrierParent.transform, false);
							barrier.name = barrierName;
							barrier.TileSize = ConfigModel.BarrierConfigs[data.PrefabName].Size.x;
							barrier.FellGoodsID = ConfigModel.BarrierConfigs[data.PrefabName].ToolID;
							// Static barriers sit at Y plus 6, dynamic ones at their raw Y; both
							// use a square footprint of Size.x tiles.
							barrier.transform.position = TileHelper.TileToPosition(data.TilePosition, new Point(barrier.TileSize, barrier.TileSize), false, data.Y + 6f);
							barrier.transform.localEulerAngles = data.Angle;
							barrier.transform.localScale = data.Scale;
							barrier.Index = i;
							barrier.TilePosition = data.TilePosition;
						}
						else
						{
							TouchController.Init.AddBarrierToTiles(existingBarrier.GetComponent<BarrierController>());
						}
					}
					else if (existingBarrier != null && GameDataManager.GameData.StaticBarrierList[i])
					{
						TouchController.Init.RemoveBarrierFromTiles(existingBarrier.GetComponent<BarrierController>());
						UnityEngine.Object.Destroy(existingBarrier.gameObject);
					}
				}
				catch (Exception ex)
				{
					Debug.Warn("障碍物添加失败：{0}=>{1} {2}", data.PrefabName, i, ex.Message);
				}
			}
			// Dynamic barriers already in the scene are left as they are, and none are removed
			// here; ClearUp destroys them.
			if (GameDataManager.GameData.DynamicBarrierList != null)
			{
				foreach (KeyValuePair<string, BarrierData> dynamicBarrierEntry in GameDataManager.GameData.DynamicBarrierList)
				{
					BarrierData dynamicBarrierData = dynamicBarrierEntry.Value;
					try
					{
						// The name is built from the prefab and tile, so prefab P at tile (3,7)
						// becomes DynamicP_3_7. A second entry with the same prefab and tile finds
						// the first and is skipped.
						string dynamicBarrierName = "Dynamic" + dynamicBarrierData.PrefabName + "_" + dynamicBarrierData.TilePosition.x + "_" + dynamicBarrierData.TilePosition.y;
						Transform existingDynamicBarrier = barrierParent.transform.Find(dynamicBarrierName);
						if (existingDynamicBarrier == null)
						{
							GameObject dynamicBarrierObject = PrefabManager.AbInstantiate<GameObject>("Barrier", dynamicBarrierData.PrefabName, "Barrier/" + dynamicBarrierData.PrefabName, null, false);
							BarrierController dynamicBarrier = dynamicBarrierObject.GetComponent<BarrierController>();
							dynamicBarrier.transform.SetParent(barrierParent.transform, false);
							dynamicBarrier.name = dynamicBarrierName;
							dynamicBarrier.TileSize = ConfigModel.BarrierConfigs[dynamicBarrierData.PrefabName].Size.x;
							dynamicBarrier.FellGoodsID = ConfigModel.BarrierConfigs[dynamicBarrierData.PrefabName].ToolID;
							dynamicBarrier.transform.position = TileHelper.TileToPosition(dynamicBarrierData.TilePosition, new Point(dynamicBarrier.TileSize, dynamicBarrier.TileSize), false, dynamicBarrierData.Y);
							dynamicBarrier.transform.localEulerAngles = dynamicBarrierData.Angle;
							dynamicBarrier.transform.localScale = dynamicBarrierData.Scale;
							dynamicBarrier.Gid = dynamicBarrierEntry.Key;
							dynamicBarrier.TilePosition = dynamicBarrierData.TilePosition;
						}
					}
					catch
					{
						Debug.Warn("障碍物添加失败：{0}", dynamicBarrierData.PrefabName);
					}
				}
			}
		}

		/// <summary>
		/// Mirrors the static barrier pass, driven by the NewBlockList flags that PlanningNewMap
		/// set.
		/// </summary>
		private static void AddBlock()
		{
			GameObject blockParent = GameObject.Find("BlockParent");
			if (blockParent == null)
			{
				throw new Exception("Need create BlockParent in PlaySceneController first");
			}
			for (int i = 0; i < ConfigModel.StaticBlockDatas.Count; i++)
			{
				BlockData data = ConfigModel.StaticBlockDatas[i];
				try
				{
					string blockName = $"{data.PrefabName}_{i}";
					Transform existingBlock = blockParent.transform.Find(blockName);
					if (!GameDataManager.GameData.NewBlockList[i])
					{
						try
						{
							if (existingBlock == null)
							{
								GameObject blockObject = PrefabManager.AbInstantiate<GameObject>("Barrier", data.PrefabName, "Barrier/" + data.PrefabName, null, false);
								BlockController block = blockObject.GetComponent<BlockController>();
								block.transform.SetParent(blockParent.transform, false);
								block.name = blockName;
								block.TileSize = ConfigModel.BlockConfigs[data.PrefabName].Size;
								// Uses the same rotation rule as PlanningNewMap: a Y angle
								// remainder mod 180 above 5 is passed as rotated.
								block.transform.position = TileHelper.TileToPosition(data.TilePosition, block.TileSize, data.Angle.y % 180f > 5f, data.Y);
								block.transform.localEulerAngles = data.Angle;
								block.Index = i;
								block.TilePosi = data.TilePosition;
							}
							else
							{
								TouchController.Init.AddBlockToTiles(existingBlock.GetComponent<BlockController>());
							}
						}
						catch (Exception placementException)
						{
							// The interpolated string fills in PrefabName, while the doubled
							// braces leave a literal {0} for Debug.Error to fill with the
							// exception.
							Debug.Error($"区块添加失败：{data.PrefabName} {{0}}", placementException);
						}
					}
					else if (GameDataManager.GameData.NewBlockList[i] && existingBlock != null)
					{
						TouchController.Init.RemoveBlockFromTiles(existingBlock.GetComponent<BlockController>());
						UnityEngine.Object.Destroy(existingBlock.gameObject);
					}
				}
				catch (Exception ex)
				{
					// The outer catch also covers failures outside placement, such as indexing
					// NewBlockList.
					Debug.Warn("添加区块失败：{0}=>{1} {2}", data.PrefabName, i, ex.Message);
				}
			}
		}

		private static void InitializeWharfData()
		{
			GameObject wharfParent = GameObject.Find("Wharfs");
			if (wharfParent != null)
			{
				for (int i = 0; i < wharfParent.transform.childCount; i++)
				{
					WharfController wharf = wharfParent.transform.GetChild(i).GetComponent<WharfController>();
					if (wharf != null)
					{
						if (GameDataManager.VisitorMode)
						{
							wharf.VisitModeInitialize();
						}
						else
						{
							// Indices are reversed: with three children, child 0 gets 2, child 1
							// gets 1 and child 2 gets 0.
							wharf.Initialize(wharfParent.transform.childCount - i - 1);
						}
					}
				}
			}
		}
	}
}
