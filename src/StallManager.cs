/*
 * Keeps a local view of a market stall in step with a stall server reached through Gateway, for
 * the player's own stall and for other players' stalls. Static calls send requests and handle the
 * replies in callbacks, while the component instance only subscribes to the gateway's pushed item
 * changes and connection events. Shared static flags record which stall is open and whether an
 * enter or a reset is waiting for a connection: when the server is offline, the call sets the flag
 * and connects, and StallConnected resumes the work. The player's own items live in
 * MyGameData.MyStallItemList, keyed by cell position, and each item's Sync status marks local
 * edits the server has not yet confirmed.
 */
using JallaRio.ServiceClient.Models;
using UnityEngine;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Config;
using System;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.StallService;
using UUNI.Utilities;
using JallaRio.ServiceClient.StallService.Responses;
using JallaRio.Components;
using Language;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using JallaRio.Framework;
using Assets.Farm.Scripts;
using JallaRio.Manager;
using DG.Tweening;

public class StallManager : MonoBehaviour
{   
    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check;
    /// OnStallEntered passes true only when the server answered the enter request with success.
    /// </summary>
    public static event Action<bool, Stall> OnStallEntered = (a, b) => { };
    public static event Action<StallItem> OnStallItemChanged = a => { };

    /// <summary>
    /// StallId is the last stall requested; EnteredStall stays null from the start of EnterStall
    /// until a reply or a fallback stall arrives.
    /// </summary>
    public static string StallId;
    public static Stall EnteredStall;

    /// <summary>
    /// _stallShown is true from EnterStall until LeaveStall; _willEnterStall and _doingReset mark
    /// an enter or a reset that is waiting for the stall connection.
    /// </summary>
    static bool _stallShown = false;
    /// <summary>
    /// Positions with a buy request in flight; the list is only created when another player's stall
    /// is entered successfully.
    /// </summary>
    static List<ushort> _buyingPositions;
    static bool _willEnterStall = false;
    static bool _doingReset = false;
    
    private void Start()
    {
        // The handlers are static state but are bound per instance, so they stay subscribed only
        // while this component exists.
        Gateway.StallItemChanged += StallItemChanged;
        Gateway.StallConnected += StallConnected;
        Gateway.StallDisconnected += StallDisconnected;
    }
    
    private void OnDestroy()
    {
        Gateway.StallItemChanged -= StallItemChanged;
        Gateway.StallConnected -= StallConnected;
        Gateway.StallDisconnected -= StallDisconnected;
    }

    #region Gateway callback
    
    /// <summary>
    /// Pushed item updates are ignored when no stall is open or when the item fails Verify against
    /// the open stall's cell count. In the player's own stall the pushed item replaces the local
    /// entry at its position and counts as synced. In another stall, Deleted removes the entry with
    /// that position, and New, PriceChanged or Sold replace it. Other statuses leave the list
    /// unchanged, but listeners are still notified.
    /// </summary>
    static void StallItemChanged(StallItem item)
    {
        if (EnteredStall == null || !item.Verify(EnteredStall.CellCount)) return;

        if (EnteredStall.Guid == GameDataManager.MyPlayerData.Guid)
        {
            item.Sync = StallItem.SyncStatus.Sync;
            GameDataManager.MyGameData.MyStallItemList[item.Position] = item;
        }
        else
        {
            switch (item.Status)
            {
                case StallItem.StallItemStatus.Deleted:
                    var findItem = EnteredStall.Items.FirstOrDefault(i => i.Position == item.Position);
                    if (findItem != null) EnteredStall.Items.Remove(findItem);
                    break;
                case StallItem.StallItemStatus.New:
                case StallItem.StallItemStatus.PriceChanged:
                case StallItem.StallItemStatus.Sold:
                    var findItem2 = EnteredStall.Items.FirstOrDefault(i => i.Position == item.Position);
                    if (findItem2 != null) EnteredStall.Items.Remove(findItem2);
                    EnteredStall.Items.Add(item);
                    break;
            }
        }

        if (OnStallItemChanged != null) OnStallItemChanged(item);
    }

    void StallConnected(bool isReconnect)
    {
        // A pending reset wins over a pending enter when both flags are set.
        if (_doingReset)
        {
            DoReset();
        }
        else if (_stallShown && _willEnterStall)
        {
            EnterStall(StallId);
        }
    }

    void StallDisconnected()
    {
        // _willEnterStall is cleared once an enter request is sent, so this fallback only runs
        // while an enter is still waiting for the connection. The player's own stall is rebuilt
        // from local data; any other stall gets an empty placeholder with six cells and null
        // Items.
        if (_stallShown && _willEnterStall)
        {
            if (StallId == GameDataManager.MyPlayerData.Guid)
            {
                EnteredStall = new Stall()
                {
                    CellCount = (ushort)GameDataManager.MyGameData.StallBasketCount,
                    Guid = StallId,
                    Owner = GameDataManager.MyPlayerData.Name,
                    Items = GameDataManager.MyGameData.MyStallItemList.Count > 0 ? new List<StallItem>(GameDataManager.MyGameData.MyStallItemList.Values.ToList()) : new List<StallItem>()
                };
            }
            else
            {
                EnteredStall = new Stall()
                {
                    Owner = string.Empty,
                    CellCount = 6,
                    Items = null
                };
            }

            OnStallEntered(false, EnteredStall);
        }
    }

    #endregion

    #region Api

    /// <summary>
    /// Opens a stall. For the player's own stall, a successful reply is reconciled with the local
    /// list and the view is built from local data; for another stall, the server's stall is shown
    /// as is. A failed reply gets the same fallback as a disconnect.
    /// </summary>
    public static void EnterStall(string stallId)
    {
        StallId = stallId;
        EnteredStall = null;
        _stallShown = true;

        if (Gateway.StallServerIsConnected)
        {
            _willEnterStall = false;
            Gateway.EnterStall(stallId, res =>
            {
                // An ErrorCode of 1 is treated as success in every reply handled here.
                if (res.ErrorCode == 1)
                {
                    if (res.Stall.Guid == GameDataManager.MyPlayerData.Guid)
                    {
                        //item的同步
                        List<int> myStallListKeys = GameDataManager.MyGameData.MyStallItemList.Keys.ToList();
                        for (int i = 0; i < res.Stall.Items.Count; i++)
                        {
                            StallItem item = res.Stall.Items[i];
                            if (myStallListKeys.Contains(item.Position))
                            {
                                StallItem myItem = GameDataManager.MyGameData.MyStallItemList[(int)item.Position];
                                // Positions matched here are removed from the key list, so after
                                // the loop it holds only items that exist locally but not on the
                                // server.
                                myStallListKeys.Remove(item.Position);

                                switch (myItem.Sync)
                                {
                                    // A synced local item is replaced by the server copy, and its
                                    // pending edits are not resent.
                                    case StallItem.SyncStatus.Sync:
                                        item.Sync = StallItem.SyncStatus.Sync;
                                        GameDataManager.MyGameData.MyStallItemList[item.Position] = item;
                                        continue;
                                    case StallItem.SyncStatus.OutSync_Modify:
                                        // A pending local modify is dropped when the server shows
                                        // the same item and quantity as sold. For example, if the
                                        // local cell holds item 5 with quantity 10 and a price
                                        // change, and the server reports item 5 with quantity 10
                                        // as Sold, the sold record is kept. Any other mismatch
                                        // falls through and is resent.
                                        if (myItem.ItemId == item.ItemId && myItem.Quantity == item.Quantity && item.Status == StallItem.StallItemStatus.Sold)
                                        {
                                            item.Sync = StallItem.SyncStatus.Sync;
                                            GameDataManager.MyGameData.MyStallItemList[item.Position] = item;
                                            continue;
                                        }
                                        break;
                                }

                                //update am time
                                if (myItem.IsPost) myItem.IsPost = myItem.PostTime > GameDataManager.LoginServerTime.AddMinutes(-res.Stall.PostExpiredAfterMinutes);
 
                                // The post flag was cleared above when PostTime is more than
                                // PostExpiredAfterMinutes before login; an item posted 90 minutes
                                // earlier with a 60-minute limit is no longer posted. Pending new
                                // items are then re-added and pending modifies are resent.
                                switch (myItem.Sync)
                                {
                                    case StallItem.SyncStatus.OutSync_New:
                                        AddItemToStall(myItem);
                                        break;
                                    case StallItem.SyncStatus.OutSync_Modify:
                                        ModifyItemFromStall(myItem);
                                        break;
                                }
                            }
                            else
                            {
                                // A server item with no local counterpart at that position is
                                // deleted from the server.
                                DeleteItemFromStall(item.Position);
                            }
                        }

                        //add new item
                        foreach (int key in myStallListKeys)
                        {
                            var item = GameDataManager.MyGameData.MyStallItemList[key];
                            if(item.IsPost) item.IsPost = item.PostTime > GameDataManager.LoginServerTime.AddMinutes(-res.Stall.PostExpiredAfterMinutes);
                            AddItemToStall(item);
                        }

                        // The view lists a new copy of the local values rather than the server's
                        // items, so it reflects the local data after reconciliation.
                        EnteredStall = new Stall()
                        {
                            CellCount = (ushort)GameDataManager.MyGameData.StallBasketCount,
                            Guid = stallId,
                            Owner = GameDataManager.MyPlayerData.Name,
                            Items = GameDataManager.MyGameData.MyStallItemList.Count > 0 ? new List<StallItem>(GameDataManager.MyGameData.MyStallItemList.Values.ToList()) : new List<StallItem>()
                        };
                    }
                    else
                    {
                        EnteredStall = res.Stall;
                        _buyingPositions = new List<ushort>();
                    }

                    OnStallEntered(true, EnteredStall);
                }
                else
                {
                    // On a failed reply the player's own stall still opens from local data, so it
                    // can be viewed without the server.
                    if (stallId == GameDataManager.MyPlayerData.Guid)
                    {
                        EnteredStall = new Stall()
                        {
                            CellCount = (ushort)GameDataManager.MyGameData.StallBasketCount,
                            Guid = stallId,
                            Owner = GameDataManager.MyPlayerData.Name,
                            Items = GameDataManager.MyGameData.MyStallItemList.Count > 0 ? new List<StallItem>(GameDataManager.MyGameData.MyStallItemList.Values.ToList()) : new List<StallItem>()
                        };
                    }
                    else
                    {
                        EnteredStall = new Stall()
                        {
                            Owner = string.Empty,
                            CellCount = 6,
                            Items = null
                        };
                    }

                    Debugger.Warn("EnterStall failed by {0}", ServerError.Translate(res.ErrorCode));
                    OnStallEntered(false, EnteredStall);
                }
            });
        }
        else
        {
            // StallConnected calls EnterStall again with the stored StallId, but only if
            // LeaveStall has not run in between.
            _willEnterStall = true;
            Gateway.StallClientConnect();
        }
    }

    /// <summary>
    /// Resets the player's farm data on the stall server, connecting first if needed; DoReset does
    /// nothing while the server is disconnected.
    /// </summary>
    public static void ResetStall()
    {
        if (Gateway.StallServerIsConnected)
        {
            DoReset();
        }
        else
        {
            _doingReset = true;
            Gateway.StallClientConnect();
        }
    }

    public static void DoReset()
    {
        if (Gateway.StallServerIsConnected)
        {
            // IsChanged is cleared during the request; on failure it is set again if it was set
            // before or became set since.
            bool isChanged = GameDataManager.MyGameData.IsChanged;
            GameDataManager.MyGameData.IsChanged = false;

            // The new data keeps only the data id, nickname and last-read message time from the
            // current data, and bumps the version by one; everything else comes from Initialize.
            GameData resetData = new GameData();
            resetData.Initialize();
            resetData.Version = GameDataManager.MyGameData.Version + 1;
            resetData.DataId = GameDataManager.MyGameData.DataId;
            resetData.NickName = GameDataManager.MyGameData.NickName;
            resetData.LastReadMessageTimeStamp = GameDataManager.MyGameData.LastReadMessageTimeStamp;
            
            Debugger.Debug("Start ResetStall");
            Gateway.ResetStall(res =>
            {
                if (res.ErrorCode == 1)
                {
                    _doingReset = false;

                    GameDataManager.SetGameData(resetData);
                    GameDataManager.SaveData(false, null, true, true);

                    // The resetData preference is only written when a non-empty socialId
                    // preference exists.
                    if (!string.IsNullOrEmpty(PlayerPrefs.GetString("socialId"))) {
                        PlayerPrefs.SetInt("resetData", 1);
                        PlayerPrefs.Save();
                    }

                    Game.Current.Restart();
                }
                else
                {
                    _doingReset = false;
                    Debugger.Warn("Reset failed by ResetStall, error is {0}", res.ErrorCode.ToString());
                    MessageBox.Show(LanguageService.GetFromFile("UI", "ResetDataFailed", "Reset your farm data failed, please try again later."));
                    GameDataManager.MyGameData.IsChanged = GameDataManager.MyGameData.IsChanged || isChanged;
                }
            });
        }
    }

    public static void LeaveStall()
    {
        // The flags are cleared before any request, so a later connect or disconnect event will
        // not reopen or replace the stall.
        _stallShown = false;
        _willEnterStall = false;

        if (Gateway.StallServerIsConnected)
        {
            Debugger.Debug("Start Leave stall");
            Gateway.LeaveStall(res =>
            {
                if (res.ErrorCode == 1)
                    Debugger.Debug("Leave stall success");
                else
                    Debugger.Warn("Leave stall failed by {0}", ServerError.Translate(res.ErrorCode));
            });
        }
    }

    /// <summary>
    /// The local list, inventory, listeners and achievements are all updated before the server
    /// call. The item stays OutSync_New until the server confirms it, so a failed request is
    /// retried the next time the player's own stall is entered.
    /// </summary>
    public static void AddItemToStall(ushort position, ushort itemId, byte quantity, ushort price, byte minLevel, bool isPost = true)
    {
        var item = new StallItem()
        {
            Position = position,
            ItemId = itemId,
            Quantity = quantity,
            Price = price,
            IsPost = isPost,
            PostTime = GameDataManager.LoginServerTime,
            MinLevel = minLevel,
            Status = StallItem.StallItemStatus.New,
            Sync = StallItem.SyncStatus.OutSync_New
        };

        GameDataManager.MyGameData.MyStallItemList[position] = item;
        // Quantity is a byte, so its negated value (at most -255) always fits in a short.
        GameDataManager.ChangeInventory(itemId, (short)-quantity);
        OnStallItemChanged(item);

        AchievementManager.Add(AchievementId.BusySeller, 1);
        if (item.IsPost)
        {
            AchievementManager.Add(AchievementId.AdsCrazy, 1);
        }
        AddItemToStall(item);
    }

    static void AddItemToStall(StallItem item)
    {
        // On failure the item keeps its unsynced status, which EnterStall uses to resend it.
        Gateway.AddItemToStall(item, res =>
        {
            if (res.ErrorCode == 1)
            {
                // The item is looked up again by position, and only marked synced if the same item
                // still holds that cell.
                if (GameDataManager.MyGameData.MyStallItemList.ContainsKey(item.Position) && ReferenceEquals(GameDataManager.MyGameData.MyStallItemList[item.Position], item))
                    item.Sync = StallItem.SyncStatus.Sync;
                Debugger.Debug("Add item to stall success");
            }
            else
            {
                Debugger.Warn("Add item to stall failed by {0}", res.ErrorCode);
            }
        });
    }

    /// <summary>
    /// The local entry, if any, is removed and announced at once. The server delete is sent even
    /// when no local entry exists, which is how EnterStall removes server-only items. A failure is
    /// only logged.
    /// </summary>
    public static void DeleteItemFromStall(ushort position)
    {
        if (GameDataManager.MyGameData.MyStallItemList.ContainsKey(position))
        {
            StallItem deleteItem = GameDataManager.MyGameData.MyStallItemList[position];
            GameDataManager.MyGameData.MyStallItemList.Remove(position);
            deleteItem.Status = StallItem.StallItemStatus.Deleted;
            OnStallItemChanged(deleteItem);
        }

        // The delete request carries only the position.
        StallItem item = new StallItem();
        item.Position = position;

        Gateway.DeleteItemFromStall(item, res => {
            if (res.ErrorCode != 1)
            {
                Debugger.Warn("Delete item from stall failed by {0}", res.ErrorCode);
            }
        });
    }

    /// <summary>
    /// Only a change from not posted to posted is applied, which stamps the post time and counts
    /// toward the AdsCrazy achievement; passing false leaves an existing post in place. The price
    /// always changes, and the item is marked as a pending modify until the server confirms it.
    /// </summary>
    public static void ModifyItemFromStall(ushort position, ushort newPrice, bool isPost)
    {
        var item = GameDataManager.MyGameData.MyStallItemList[position];

        if (!item.IsPost && isPost)
        {
            GameDataManager.MyGameData.LastPostTime = GameDataManager.LoginServerTime;
            item.PostTime = GameDataManager.LoginServerTime;
            AchievementManager.Add(AchievementId.AdsCrazy, 1);
            GameDataManager.MyGameData.MyStallItemList[position].IsPost = true;
        }
        item.Price = newPrice;
        item.Sync = StallItem.SyncStatus.OutSync_Modify;
        item.Status = StallItem.StallItemStatus.PriceChanged;
        OnStallItemChanged(item);
        ModifyItemFromStall(item);
    }

    /// <summary>
    /// Sends the item as it stands. On success it is marked synced only if the same object still
    /// occupies its cell.
    /// </summary>
    public static void ModifyItemFromStall(StallItem item)
    {
        Gateway.ModifyItemFromStall(item, res =>
        {
            if (res.ErrorCode == 1)
            {
                if (GameDataManager.MyGameData.MyStallItemList.ContainsKey(item.Position) && ReferenceEquals(GameDataManager.MyGameData.MyStallItemList[item.Position], item))
                    item.Sync = StallItem.SyncStatus.Sync;
                Debugger.Debug("Modify item from stall success");
            }
            else
            {
                Debugger.Warn("Modify item from stall failed by {0}", res.ErrorCode);
            }
        });
    }

    /// <summary>
    /// A second buy for a position already in flight returns at once, without a request.
    /// </summary>
    public static void BuyItemFromStall(ushort position, ushort price)
    {
        if (_buyingPositions.Contains(position)) return;
        _buyingPositions.Add(position);

        Gateway.BuyItemFromStall(new StallItem() { Position = position, Price = price }, res =>
        {  
            // The position is released on any reply, success or failure, so the same cell can be
            // bought again.
            if (_buyingPositions.Contains(position))
            {
                _buyingPositions.Remove(position);
            }

            if (res.ErrorCode == 1)
            {
                // Goods whose Stock equals 31 are checked against silo usage and
                // GetCapacity(true); all others use barn usage and GetCapacity(false). Inventory
                // is credited only when the bought quantity fits and the price can be consumed
                // from money.
                bool isBarnStorage = ConfigModel.GoodsConfigs[res.ItemId].Stock == 31;
                if ((isBarnStorage && GameDataManager.MyGameData.SiloUsed + res.Quantity <= ValuesManager.GetCapacity(true)) || (!isBarnStorage && GameDataManager.MyGameData.BarnUsed + res.Quantity <= ValuesManager.GetCapacity(false)))
                {
                    Debugger.Debug("Buy {0} item{1} from stall, cost {2} coins", res.Quantity, res.ItemId, res.Price);
                    if (GameDataManager.Consume(CurrencyType.Money, res.Price, ExchangeType.BuyFromStall))
                    {
                        GameDataManager.ChangeInventory(res.ItemId, (short)res.Quantity);

                        AnalyticsManager.BuyFromStallEvent(res.ItemId, res.Quantity, res.Price);

                        // The purchase is reflected in the open stall by position; if that cell is
                        // no longer listed, no event is raised.
                        var item = EnteredStall.Items.FirstOrDefault(p => p.Position == res.Position);
                        if (item == null) return;
                        item.Status = StallItem.StallItemStatus.Sold;
                        item.BuyerIsMe = true;
                        OnStallItemChanged(item);
                    }
                }
            }
            else
            {
                Debugger.Warn("Buy item from stall failed by {0}", res.ErrorCode);
            }
        });
    }

    #endregion
}
