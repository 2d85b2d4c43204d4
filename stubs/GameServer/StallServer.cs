// Stand-in for the game's stall server (WebSocket): entering a player's stall, the owner adding,
// repricing and deleting items, visitors buying them, a stall reset, and the pushes of each change
// to the stall's other visitors (and of a sale to the owner).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BarnStory.ProtoData;
using StallItemStatus = JallaRio.ServiceClient.StallService.StallItem.StallItemStatus;
using StallItem = BarnStory.ProtoData.StallItem;

namespace GameServer
{
    public class StallServer
    {
        public const int PostExpiredAfterMinutes = 360;
        private const ushort DefaultCellCount = 6;

        private readonly ServerState _state;
        private readonly List<SocketSession> _sessions = new List<SocketSession>();

        public StallServer(ServerState state)
        {
            _state = state;
        }

        public void Connected(SocketSession session)
        {
            lock (_sessions)
            {
                _sessions.Add(session);
            }
        }

        public void Disconnected(SocketSession session)
        {
            lock (_sessions)
            {
                _sessions.Remove(session);
            }
        }

        public async Task HandleAsync(SocketSession session, byte cmd, int id, byte[] body)
        {
            if (body.Length == 0)
            {
                body = Encoding.UTF8.GetBytes("{}");
            }
            switch (cmd)
            {
                case 0:
                    await session.ReplyAsync(0, id, new EmptyTransfer());
                    break;
                case 1:
                    await session.ReplyAsync(cmd, id, Enter(session, body.Deserialize<EnterStallRequest>()));
                    break;
                case 2:
                    session.StallId = null;
                    await session.ReplyAsync(cmd, id, new Response { ErrorCode = ErrorCodes.None });
                    break;
                case 3:
                case 4:
                    await ChangeItemAsync(session, id, cmd, body.Deserialize<AddItemRequest>());
                    break;
                case 5:
                    await DeleteItemAsync(session, id, body.Deserialize<DeleteItemRequest>());
                    break;
                case 6:
                    await BuyItemAsync(session, id, body.Deserialize<BuyItemRequest>());
                    break;
                case 254:
                    await ResetAsync(session, id, body.Deserialize<ResetStallRequest>());
                    break;
                default:
                    await session.ReplyAsync(cmd, id, new Response { ErrorCode = ErrorCodes.InvalidParameter });
                    break;
            }
        }

        private EnterStallResponse Enter(SocketSession session, EnterStallRequest request)
        {
            lock (_state.SyncRoot)
            {
                PlayerRecord guest = _state.FindPlayer(request.GuestId);
                if (guest == null)
                {
                    return new EnterStallResponse { ErrorCode = ErrorCodes.PlayerDataMissing };
                }
                PlayerRecord owner = _state.FindPlayer(request.MasterId);
                if (owner == null)
                {
                    return new EnterStallResponse { ErrorCode = ErrorCodes.StallNotExists };
                }
                session.PlayerId = guest.Data.Guid;
                session.PlayerName = string.IsNullOrEmpty(request.GuestName) ? guest.Data.Name : request.GuestName;
                StallRecord stall = GetOrCreateStall(owner.Data.Guid);
                if (owner == guest && request.CellCount > 0 && stall.CellCount != request.CellCount)
                {
                    stall.CellCount = request.CellCount;
                    _state.Save();
                }
                session.StallId = owner.Data.Guid;
                return new EnterStallResponse
                {
                    ErrorCode = ErrorCodes.None,
                    Guid = owner.Data.Guid,
                    Owner = owner.Data.Name,
                    CellCount = stall.CellCount,
                    NeedHelp = _state.NeedsHelp(owner),
                    PostExpiredAfterMinutes = PostExpiredAfterMinutes,
                    Items = stall.Items.OrderBy(i => i.Position).Select(Copy).ToList(),
                    Level = owner.Data.Level,
                    Avatar = owner.Data.Avatar,
                    CustomAvatar = owner.Data.CustomAvatar
                };
            }
        }

        private async Task ChangeItemAsync(SocketSession session, int id, byte cmd, AddItemRequest request)
        {
            StallItem changed = null;
            int error;
            lock (_state.SyncRoot)
            {
                StallRecord stall = OwnStall(session);
                StallItem item = stall == null ? null : stall.Items.FirstOrDefault(i => i.Position == request.Position);
                if (stall == null)
                {
                    error = ErrorCodes.NoPermission;
                }
                else if (request.Position < 1 || request.Position > stall.CellCount)
                {
                    error = ErrorCodes.InvalidParameter;
                }
                else if (cmd == 3 && item != null)
                {
                    error = ErrorCodes.CellNotEmpty;
                }
                else if (cmd == 4 && item == null)
                {
                    error = ErrorCodes.CellIsEmpty;
                }
                else if (cmd == 4 && item.Status == StallItemStatus.Sold)
                {
                    error = ErrorCodes.ItemIsSold;
                }
                else
                {
                    if (item == null)
                    {
                        item = new StallItem
                        {
                            Position = request.Position,
                            ItemId = request.ItemId,
                            Quantity = request.Quantity,
                            MinLevel = request.MinLevel,
                            Status = StallItemStatus.New
                        };
                        stall.Items.Add(item);
                    }
                    else
                    {
                        item.Status = StallItemStatus.PriceChanged;
                    }
                    item.Price = request.Price;
                    item.IsPost = request.IsPost;
                    item.PostTime = request.PostTime;
                    _state.Save();
                    changed = Copy(item);
                    error = ErrorCodes.None;
                }
            }
            await session.ReplyAsync(cmd, id, new Response { ErrorCode = error });
            if (changed != null)
            {
                await PushAsync(session.StallId, session, null, cmd, changed);
            }
        }

        private async Task DeleteItemAsync(SocketSession session, int id, DeleteItemRequest request)
        {
            StallItem deleted = null;
            int error;
            lock (_state.SyncRoot)
            {
                StallRecord stall = OwnStall(session);
                StallItem item = stall == null ? null : stall.Items.FirstOrDefault(i => i.Position == request.Position);
                if (stall == null)
                {
                    error = ErrorCodes.NoPermission;
                }
                else if (item == null)
                {
                    error = ErrorCodes.CellIsEmpty;
                }
                else
                {
                    stall.Items.Remove(item);
                    item.Status = StallItemStatus.Deleted;
                    _state.Save();
                    deleted = item;
                    error = ErrorCodes.None;
                }
            }
            await session.ReplyAsync(5, id, new Response { ErrorCode = error });
            if (deleted != null)
            {
                await PushAsync(session.StallId, session, null, 5, deleted);
            }
        }

        private async Task BuyItemAsync(SocketSession session, int id, BuyItemRequest request)
        {
            var response = new BuyItemResponse { Position = request.Position };
            StallItem sold = null;
            string ownerId = session.StallId;
            lock (_state.SyncRoot)
            {
                StallRecord stall = ownerId == null || ownerId == session.PlayerId ? null : GetOrCreateStall(ownerId);
                StallItem item = stall == null ? null : stall.Items.FirstOrDefault(i => i.Position == request.Position);
                PlayerRecord buyer = _state.FindPlayer(session.PlayerId);
                if (stall == null)
                {
                    response.ErrorCode = ErrorCodes.NoPermission;
                }
                else if (item == null)
                {
                    response.ErrorCode = ErrorCodes.CellIsEmpty;
                }
                else if (item.Status == StallItemStatus.Sold)
                {
                    response.ErrorCode = ErrorCodes.ItemIsSold;
                }
                else if (item.Price != request.Price)
                {
                    response.ErrorCode = ErrorCodes.ItemPriceChanged;
                }
                else if (buyer == null || buyer.Data.Level < item.MinLevel)
                {
                    response.ErrorCode = ErrorCodes.NoPermission;
                }
                else
                {
                    item.Status = StallItemStatus.Sold;
                    item.Buyer = session.PlayerId;
                    _state.Save();
                    sold = Copy(item);
                    response.ErrorCode = ErrorCodes.None;
                    response.ItemId = item.ItemId;
                    response.Quantity = item.Quantity;
                    response.Price = item.Price;
                }
            }
            await session.ReplyAsync(6, id, response);
            if (sold != null)
            {
                await PushAsync(ownerId, session, ownerId, 6, sold);
            }
        }

        private async Task ResetAsync(SocketSession session, int id, ResetStallRequest request)
        {
            List<StallItem> removed = null;
            int error;
            lock (_state.SyncRoot)
            {
                PlayerRecord player = _state.FindPlayer(request.Guid);
                if (player == null)
                {
                    error = ErrorCodes.PlayerDataMissing;
                }
                else if (session.PlayerId != null && session.PlayerId != player.Data.Guid)
                {
                    error = ErrorCodes.NoPermission;
                }
                else
                {
                    session.PlayerId = player.Data.Guid;
                    StallRecord stall = GetOrCreateStall(player.Data.Guid);
                    removed = stall.Items.ToList();
                    stall.Items.Clear();
                    _state.Save();
                    error = ErrorCodes.None;
                }
            }
            await session.ReplyAsync(254, id, new Response { ErrorCode = error });
            if (removed != null)
            {
                foreach (StallItem item in removed)
                {
                    item.Status = StallItemStatus.Deleted;
                    await PushAsync(request.Guid, session, null, 5, item);
                }
            }
        }

        /// <summary>
        /// The stall the session has entered, when it is the session's own; callers hold SyncRoot.
        /// </summary>
        private StallRecord OwnStall(SocketSession session)
        {
            if (session.PlayerId == null || session.StallId != session.PlayerId)
            {
                return null;
            }
            return GetOrCreateStall(session.PlayerId);
        }

        private StallRecord GetOrCreateStall(string ownerId)
        {
            StallRecord stall;
            if (!_state.Stalls.TryGetValue(ownerId, out stall))
            {
                stall = new StallRecord { OwnerId = ownerId, CellCount = DefaultCellCount };
                _state.Stalls[ownerId] = stall;
            }
            return stall;
        }

        /// <summary>
        /// Pushes the item to everyone in the stall but the sender, and to the connections of
        /// alsoPlayerId wherever they are.
        /// </summary>
        private async Task PushAsync(string stallId, SocketSession sender, string alsoPlayerId, byte cmd, StallItem item)
        {
            List<SocketSession> receivers;
            lock (_sessions)
            {
                receivers = _sessions
                    .Where(s => s != sender && (s.StallId == stallId || (alsoPlayerId != null && s.PlayerId == alsoPlayerId)))
                    .ToList();
            }
            foreach (SocketSession receiver in receivers)
            {
                await receiver.PushAsync(cmd, item);
            }
        }

        private static StallItem Copy(StallItem item)
        {
            return new StallItem
            {
                Position = item.Position,
                ItemId = item.ItemId,
                Quantity = item.Quantity,
                Price = item.Price,
                MinLevel = item.MinLevel,
                IsPost = item.IsPost,
                Buyer = item.Buyer,
                PostTime = item.PostTime,
                Status = item.Status
            };
        }
    }
}
