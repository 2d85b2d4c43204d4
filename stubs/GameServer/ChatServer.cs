// Stand-in for the game's chat server (WebSocket): chat sign-in, world and private text and voice
// messages delivered to the other connected players, name changes, player info and the kick push.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BarnStory.ProtoData;

namespace GameServer
{
    public class ChatServer
    {
        private const int ReplayLimit = 50;
        private const int LogLimit = 1000;

        private readonly ServerState _state;
        private readonly Dictionary<string, SocketSession> _online = new Dictionary<string, SocketSession>();

        public ChatServer(ServerState state)
        {
            _state = state;
        }

        public bool IsOnline(string playerId)
        {
            lock (_online)
            {
                return playerId != null && _online.ContainsKey(playerId);
            }
        }

        /// <summary>
        /// Sends the kick push to the player's chat connection; false when the player is not connected.
        /// </summary>
        public async Task<bool> KickAsync(string playerId, bool resetData)
        {
            SocketSession session;
            lock (_online)
            {
                if (!_online.TryGetValue(playerId, out session))
                {
                    return false;
                }
                _online.Remove(playerId);
            }
            await session.PushAsync(255, new KickPlayerPackage { ResetData = resetData });
            return true;
        }

        public void Disconnected(SocketSession session)
        {
            lock (_online)
            {
                SocketSession current;
                if (session.PlayerId != null && _online.TryGetValue(session.PlayerId, out current) && current == session)
                {
                    _online.Remove(session.PlayerId);
                }
            }
        }

        public async Task HandleAsync(SocketSession session, byte cmd, int id, byte[] body)
        {
            if (body.Length == 0)
            {
                body = Encoding.UTF8.GetBytes("{}");
            }
            if (cmd == 0)
            {
                await session.ReplyAsync(0, id, new EmptyTransfer());
                return;
            }
            if (cmd == 1)
            {
                await LoginAsync(session, id, body.Deserialize<LoginToChatRequest>());
                return;
            }
            if (session.PlayerId == null)
            {
                if (cmd != 6)
                {
                    await session.ReplyAsync(cmd, id, new ChatResponse { ErrorCode = ErrorCodes.NoPermission });
                }
                return;
            }
            switch (cmd)
            {
                case 2:
                    {
                        var request = body.Deserialize<MessageToWorldRequest>();
                        await SendMessageAsync(session, id, cmd, null, request.Message, null);
                        break;
                    }
                case 3:
                    {
                        var request = body.Deserialize<MessageToPlayerRequest>();
                        await SendMessageAsync(session, id, cmd, request.ToPlayerId, request.Message, null);
                        break;
                    }
                case 4:
                    {
                        var request = body.Deserialize<VoiceToWorldRequest>();
                        await SendMessageAsync(session, id, cmd, null, request.Message, request.VoiceName);
                        break;
                    }
                case 5:
                    {
                        var request = body.Deserialize<VoiceToPlayerRequest>();
                        await SendMessageAsync(session, id, cmd, request.ToPlayerId, request.Message, request.VoiceName);
                        break;
                    }
                case 6:
                    {
                        var request = body.Deserialize<ChangeNameRequest>();
                        if (request == null || string.IsNullOrEmpty(request.PlayerName))
                        {
                            return;
                        }
                        session.PlayerName = request.PlayerName;
                        lock (_state.SyncRoot)
                        {
                            PlayerRecord player = _state.FindPlayer(session.PlayerId);
                            if (player != null)
                            {
                                player.Data.Name = request.PlayerName;
                                _state.Save();
                            }
                        }
                        break;
                    }
                case 7:
                    await PlayerInfoAsync(session, id, body.Deserialize<PlayerInfoRequest>());
                    break;
                default:
                    await session.ReplyAsync(cmd, id, new Response { ErrorCode = ErrorCodes.InvalidParameter });
                    break;
            }
        }

        private async Task LoginAsync(SocketSession session, int id, LoginToChatRequest request)
        {
            List<ChatRecord> missed;
            lock (_state.SyncRoot)
            {
                PlayerRecord player = request == null ? null : _state.FindPlayer(request.PlayerId);
                if (player == null)
                {
                    missed = null;
                }
                else
                {
                    session.PlayerId = player.Data.Guid;
                    session.PlayerName = string.IsNullOrEmpty(request.PlayerName) ? player.Data.Name : request.PlayerName;
                    missed = _state.ChatLog
                        .Where(m => m.Timestamp > request.LastReadTimestamp)
                        .Where(m => m.ToPlayerId == null ? m.FromPlayerId != session.PlayerId : m.ToPlayerId == session.PlayerId)
                        .ToList();
                }
            }
            if (missed == null)
            {
                await session.ReplyAsync(1, id, new Response { ErrorCode = ErrorCodes.PlayerDataMissing });
                return;
            }
            SocketSession previous;
            lock (_online)
            {
                _online.TryGetValue(session.PlayerId, out previous);
                _online[session.PlayerId] = session;
            }
            if (previous != null && previous != session)
            {
                // Signed in somewhere else: the older connection is told so.
                await previous.PushAsync(255, new KickPlayerPackage { ResetData = false });
            }
            await session.ReplyAsync(1, id, new Response { ErrorCode = ErrorCodes.None });
            foreach (ChatRecord message in missed.Skip(System.Math.Max(0, missed.Count - ReplayLimit)))
            {
                await session.PushAsync(message.Cmd, ToPackage(message));
            }
        }

        private async Task SendMessageAsync(SocketSession session, int id, byte cmd, string toPlayerId, string text, string voiceName)
        {
            ChatRecord message;
            lock (_state.SyncRoot)
            {
                if (toPlayerId != null && _state.FindPlayer(toPlayerId) == null)
                {
                    message = null;
                }
                else
                {
                    message = new ChatRecord
                    {
                        Cmd = cmd,
                        ToPlayerId = toPlayerId,
                        FromPlayerId = session.PlayerId,
                        FromPlayerName = session.PlayerName,
                        Message = text,
                        VoiceName = voiceName,
                        Timestamp = _state.NextChatTimestamp()
                    };
                    _state.ChatLog.Add(message);
                    if (_state.ChatLog.Count > LogLimit)
                    {
                        _state.ChatLog.RemoveAt(0);
                    }
                    _state.Save();
                }
            }
            if (message == null)
            {
                await session.ReplyAsync(cmd, id, new ChatResponse { ErrorCode = ErrorCodes.InvalidParameter });
                return;
            }
            await session.ReplyAsync(cmd, id, new ChatResponse { ErrorCode = ErrorCodes.None, Timestamp = message.Timestamp });
            List<SocketSession> receivers;
            lock (_online)
            {
                receivers = _online.Values
                    .Where(s => s != session && (toPlayerId == null || s.PlayerId == toPlayerId))
                    .ToList();
            }
            foreach (SocketSession receiver in receivers)
            {
                await receiver.PushAsync(cmd, ToPackage(message));
            }
        }

        private async Task PlayerInfoAsync(SocketSession session, int id, PlayerInfoRequest request)
        {
            var infos = new List<PlayerInfo>();
            lock (_state.SyncRoot)
            {
                foreach (string guid in request == null || request.Guids == null ? new string[0] : request.Guids)
                {
                    PlayerRecord player = _state.FindPlayer(guid);
                    if (player == null)
                    {
                        continue;
                    }
                    infos.Add(new PlayerInfo
                    {
                        Guid = player.Data.Guid,
                        Level = player.Data.Level,
                        IsOnline = IsOnline(guid),
                        Avatar = player.Data.Avatar,
                        CustomAvatar = player.Data.CustomAvatar,
                        SocialId = player.Data.SocialId
                    });
                }
            }
            await session.ReplyAsync(7, id, new Response { ErrorCode = ErrorCodes.None });
            foreach (PlayerInfo info in infos)
            {
                await session.PushAsync(7, info);
            }
        }

        private static Transferable ToPackage(ChatRecord message)
        {
            if (message.Cmd == 4 || message.Cmd == 5)
            {
                return new VoicePackage
                {
                    FromPlayerId = message.FromPlayerId,
                    FromPlayerName = message.FromPlayerName,
                    Message = message.Message,
                    Timestamp = message.Timestamp,
                    VoiceName = message.VoiceName
                };
            }
            return new MessagePackage
            {
                FromPlayerId = message.FromPlayerId,
                FromPlayerName = message.FromPlayerName,
                Message = message.Message,
                Timestamp = message.Timestamp
            };
        }
    }
}
