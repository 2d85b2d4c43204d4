/*
 * Drives the game client from an open farm through its social features: world and private chat,
 * friends, visits, help on trees, Facebook sign-in, kicks and leaderboards. Each test checks both
 * the screens and the test server's records. Farm builds a returning player's farm. Other players
 * are added either as bare server records (NewPlayer, NewNamedPlayer) or as second chat
 * connections from Other, whose received lines collect in a list the caller passes in. The
 * server's State is read and written under its SyncRoot lock, and the client advances by pumping
 * frames with TestGame.RunUntil, Player.Run and Player.Frame. Dispose stops the server after each
 * test.
 */
extern alias ServerSide;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using BarnStory.ProtoData;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.ChatService;
using JallaRio.ServiceClient.Models;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.LeaderBoards;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Chat, friends, visits, Facebook and leaderboards, from the open farm.
    /// </summary>
    public class SocialTests : IDisposable
    {
        public void Dispose()
        {
            // xUnit builds a new instance for every test and disposes it afterwards, so the server
            // started by Farm is stopped whether the test passed or failed.
            TestGame.StopServer();
        }

        /// <summary>
        /// The farm of a returning player past the tutorial, with a name, signed in to chat.
        /// </summary>
        private static string Farm(Action<GameData> prepare = null)
        {
            // Reset runs before the farm starts because tests add Facebook friends and sign in
            // through this static class; otherwise a later test would begin with an earlier test's
            // friends or login.
            Facebook.Unity.StandInFacebook.Reset();
            // The optional prepare callback runs during farm setup; the dead tree test uses it to
            // place a tree, and the cache test uses it to raise the level before the farm opens.
            TestGame.ReturningFarm(prepare);
            // The contacts are kept for the process's life; a test's player starts with none.
            Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance().Clear();
            // A real name is set because world chat sends a speaker with the default name to the
            // rename screen, and that player's lines never leave.
            GameDataManager.MyPlayerData.Name = "Farmer";
            string me = GameDataManager.MyPlayerData.Guid;
            // Until the server lists this player as online in chat, a line sent right after Farm
            // could go out before the login.
            TestGame.RunUntil(() => TestGame.Server.Chat.IsOnline(me), 20, "the chat login");
            // World chat takes one line in 5 s of real time, counted from the app's start.
            WaitRealSeconds(5.1f - Time.realtimeSinceStartup);
            return me;
        }

        private static void WaitRealSeconds(float seconds)
        {
            // Counts Time.realtimeSinceStartup, the clock the chat limits use, and pumps frames
            // until that many real seconds have passed. The cap of 600 is generous enough for
            // these short waits.
            float end = Time.realtimeSinceStartup + seconds;
            TestGame.RunUntil(() => Time.realtimeSinceStartup >= end, 600, "real time to pass");
        }

        /// <summary>
        /// Another player signed in to chat on its own client, collecting what it is sent.
        /// </summary>
        private static ChatClient Other(string device, string name, List<MessagePackage> received, out string id)
        {
            // Creates a server-side player for the device. Only its id comes back; its name is
            // then written straight into the server state under the lock.
            id = TestGame.NewPlayer(device);
            lock (TestGame.Server.State.SyncRoot)
            {
                TestGame.Server.State.FindPlayer(id).Data.Name = name;
            }
            // Each other player gets its own ChatClient on a new GameObject, apart from the game's
            // own [ChatClient] object.
            var client = new GameObject(name).AddComponent<ChatClient>();
            // Points the client at the test server's chat port on the loopback address.
            client.Setup("127.0.0.1", TestGame.Server.Addresses.ChatPort, 30, 15, 300);
            // A client reads the clock in its Update: let it run once before it starts connecting.
            Player.Frame(1f / 30f);
            client.Connect();
            TestGame.RunUntil(() => client.IsConnected, 20, name + " to connect");
            // Subscribed after connecting but before the login, so anything delivered before this
            // line is not collected.
            client.DataReceived += (cmd, payload) =>
            {
                // Only payloads under commands 2 and 3 are kept; these are the numbers the tests
                // send world lines (MessageToWorldRequest) and private lines
                // (MessageToPlayerRequest) with. Each payload is decoded as a MessagePackage.
                if (cmd == 2 || cmd == 3) received.Add(payload.Deserialize<MessagePackage>());
            };
            Response login = null;
            // Command 1 logs in with the player's id and name. The callback decodes the reply, and
            // the wait below pumps frames until it is set.
            client.Send(1, new LoginToChatRequest {ServiceVersion = 2, PlayerId = id, PlayerName = name}, d => login = d.Deserialize<Response>());
            TestGame.RunUntil(() => login != null, 20, name + "'s chat login");
            // An ErrorCode of 1 counts as success here, as in OperationResultCheck and the private
            // line sent in the private chat test.
            Assert.Equal(1, login.ErrorCode);
            return client;
        }

        private static ChatResponse Say(ChatClient client, byte cmd, Transferable request)
        {
            // Sends one request and pumps frames until its ChatResponse arrives. Callers check
            // ErrorCode only where it matters.
            ChatResponse answer = null;
            client.Send(cmd, request, d => answer = d.Deserialize<ChatResponse>());
            TestGame.RunUntil(() => answer != null, 20, "the send");
            return answer;
        }

        /// <summary>
        /// Whether the message box shows the text in a tip or its dialog.
        /// </summary>
        private static bool Shown(string text)
        {
            var box = GameObject.Find("[MessageBox]");
            // Searches every Text under [MessageBox], inactive ones included, for a substring
            // match. If the box is missing the result is false, not an exception. Because inactive
            // texts count too, a tip shown earlier can still match.
            return box != null && box.GetComponentsInChildren<Text>(true).Any(t => t.text != null && t.text.Contains(text));
        }

        /// <summary>
        /// The chat panel, expanded by the farm's chat switch.
        /// </summary>
        private static ChatSceneController OpenChat()
        {
            Click("PlaySceneUi/ChatSwitch");
            // Half a second of frames lets the panel finish opening before Current is read.
            Player.Run(0.5f);
            return ChatSceneController.Current;
        }

        private static IEnumerable<string> ChatLines()
        {
            // Only active ChatLine objects count, so hidden lines in the container are skipped.
            // Each string is the whole rendered line, with the sender's name before the message.
            return ChatSceneController.Current.ChatPanelMessageContainer.GetComponentsInChildren<ChatLine>(true)
                .Where(l => l.gameObject.activeSelf).Select(l => l.TextComponent.text);
        }

        [Fact]
        public void WorldChatLineIsSentToOthersAndTheirLinesAreShown()
        {
            string me = Farm();
            var heard = new List<MessagePackage>();
            string otherId;
            // A second chat client stands in for a neighbour. Its received lines fill heard, and
            // its id comes back in otherId.
            ChatClient other = Other("other-device", "Neighbour", heard, out otherId);

            ChatSceneController chat = OpenChat();
            chat.IptMessage.text = "hello farm";
            TestGame.Click(chat.BtnSend.gameObject);
            // heard fills from the other client's DataReceived, so this waits until the server has
            // relayed the line.
            TestGame.RunUntil(() => heard.Count > 0, 20, "the line to reach the other player");
            Assert.Equal("hello farm", heard[0].Message);
            // The sender's guid is the one Farm returned.
            Assert.Equal(me, heard[0].FromPlayerId);
            // A successful send clears the input field.
            Assert.Equal("", chat.IptMessage.text);
            // The own line shows locally, labelled Me and ending with the message.
            Assert.Contains(ChatLines(), l => l.EndsWith("hello farm") && l.Contains("Me"));

            // The other player speaks with command 2, the world line request.
            Say(other, 2, new MessageToWorldRequest {Message = "hi there"});
            TestGame.RunUntil(() => ChatLines().Any(l => l.Contains("Neighbour") && l.EndsWith("hi there")), 20, "the other line to show");
            // Showing the neighbour's later line moves the read mark past the server timestamp of
            // the first line.
            Assert.True(GameDataManager.MyGameData.LastReadMessageTimeStamp > heard[0].Timestamp);

            // Held, the voice button finds no microphone.
            var press = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            // pointerDown goes straight to the voice button. The tip appears at once, so no frames
            // are pumped before the check.
            UnityEngine.EventSystems.ExecuteEvents.Execute(chat.BtnVoice.gameObject, press, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
            Assert.True(Shown("There is no valid microphone device, voice chat is disabled."));
            // pointerUp releases the press so the button is not left held for what follows.
            UnityEngine.EventSystems.ExecuteEvents.Execute(chat.BtnVoice.gameObject, press, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);

            // A tap on the sender's name, where the line begins, opens the private chat with it.
            Player.Frame(1f / 30f);
            // LastLine is the newest child of the container, which here is the neighbour's line.
            TestGame.Click(LastLine().gameObject);
            TestGame.RunUntil(() => JallaRio.Framework.Game.Current.SceneManager.IsActivate("PrivateChat"), 20, "the private chat");
            // The contact chosen for the private chat is the sender of the tapped line.
            Assert.Equal(otherId, Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance().CurrentContactId);
        }

        private static ChatLine LastLine()
        {
            // The container's last child is the newest line; the 100-line test shows the same
            // thing at index 99.
            return ChatSceneController.Current.ChatPanelMessageContainer.GetChild(ChatSceneController.Current.ChatPanelMessageContainer.childCount - 1).GetComponent<ChatLine>();
        }

        private static string ChangeNameState()
        {
            var scene = JallaRio.Framework.Game.Current.SceneManager.GetScene("ChangeNameTipScene");
            // Returns null while the rename scene is closed. Otherwise returns its State
            // parameter, which names why a rename was asked for, such as Chat or Profanity below.
            return scene == null ? null : scene.GetParam<string>("State");
        }

        [Fact]
        public void WorldChatRefusesUnnamedSpeakersFloodsAndRepeatsAndCleansTheText()
        {
            string me = Farm();
            var heard = new List<MessagePackage>();
            string otherId;
            Other("other-device", "Neighbour", heard, out otherId);
            ChatSceneController chat = OpenChat();
            GameObject send = chat.BtnSend.gameObject;
            var scenes = JallaRio.Framework.Game.Current.SceneManager;

            // The default name is sent to rename first, and so is a profane one.
            GameDataManager.MyPlayerData.Name = " player ";
            chat.IptMessage.text = "hello";
            TestGame.Click(send);
            // The click opens the rename screen instead of sending; State is Chat for the default
            // name, even with spaces around it.
            TestGame.RunUntil(() => ChangeNameState() != null, 20, "the rename screen");
            Assert.Equal("Chat", ChangeNameState());
            // Closed directly, so the next check starts with no rename scene and ChangeNameState
            // reports null.
            scenes.GetScene("ChangeNameTipScene").Close(true);
            TestGame.RunUntil(() => ChangeNameState() == null, 20, "the rename screen to close");
            // A name caught by the profanity filter is also sent to rename, this time with State
            // Profanity.
            GameDataManager.MyPlayerData.Name = "shit";
            TestGame.Click(send);
            TestGame.RunUntil(() => ChangeNameState() != null, 20, "the rename screen");
            Assert.Equal("Profanity", ChangeNameState());
            // Neither refused attempt reached the other player.
            Assert.Empty(heard);

            // Text is cleaned by the filter before it is sent.
            GameDataManager.MyPlayerData.Name = "Farmer";
            chat.IptMessage.text = "  what the shit  ";
            TestGame.Click(send);
            TestGame.RunUntil(() => heard.Count == 1, 20, "the cleaned line");
            // Surrounding spaces are trimmed and the profane word masked: "  what the shit  "
            // arrives as "what the ****".
            Assert.Equal("what the ****", heard[0].Message);

            // A second line within 5 s is refused; after it, the same text within a minute too.
            chat.IptMessage.text = "again";
            TestGame.Click(send);
            // Sent right after the previous line, inside 5 s, the line is refused with a tip. The
            // text stays in the input, so nothing is lost.
            Assert.True(Shown("Please don't send twice in 5 seconds."));
            Assert.Equal("again", chat.IptMessage.text);
            // Once the 5 s gap has passed, the flood rule no longer applies, so the next refusal
            // comes from the repeat rule.
            WaitRealSeconds(5.1f);
            chat.IptMessage.text = "what the shit";
            TestGame.Click(send);
            // This text is the earlier line without its spaces, and within a minute it is refused
            // as a repeat.
            Assert.True(Shown("Please don't send repeat message in 1 minute."));
            // A second click on the refused text is refused the same way.
            TestGame.Click(send);
            chat.IptMessage.text = "   ";
            TestGame.Click(send);
            // Input made only of spaces counts as empty.
            Assert.True(Shown("Can't send empty message."));
            Player.Run(1);
            // After a second of frames, still only the one cleaned line has reached the other
            // player.
            Assert.Single(heard);
        }

        [Fact]
        public void WorldChatLineThatFailsOffersRetryAndIgnoredSendersAreDropped()
        {
            Farm();
            var heard = new List<MessagePackage>();
            string otherId;
            ChatClient other = Other("other-device", "Neighbour", heard, out otherId);
            ChatSceneController chat = OpenChat();

            // Offline, the line shows the retry button; once back, the retry sends it.
            var mine = GameObject.Find("[ChatClient]").GetComponent<ChatClient>();
            // Cuts the game's own chat connection, found by its object name, so the next send
            // fails.
            mine.Disconnect();
            chat.IptMessage.text = "lost line";
            TestGame.Click(chat.BtnSend.gameObject);
            // Read right after the click, the newest line is the failed one. It is kept so its
            // retry button can be clicked later.
            ChatLine line = LastLine();
            TestGame.RunUntil(() => line.BtnFailed.gameObject.activeSelf, 20, "the retry button");
            mine.Connect();
            TestGame.RunUntil(() => mine.IsConnected, 20, "the chat to come back");
            Response login = null;
            // After reconnecting, the chat login is sent again with the last read timestamp, and
            // it finishes before the retry is clicked.
            Gateway.LoginToChat(false, GameDataManager.MyGameData.LastReadMessageTimeStamp, r => login = r);
            TestGame.RunUntil(() => login != null, 20, "the chat login");
            TestGame.Click(line.BtnFailed.gameObject);
            TestGame.RunUntil(() => heard.Count == 1, 20, "the retried line");
            Assert.Equal("lost line", heard[0].Message);
            // A successful retry hides the failed marker on the same line object.
            Assert.False(line.BtnFailed.gameObject.activeSelf);

            // A blocked sender's world lines are dropped.
            Assets.Farm.Scripts.PrivateChat.ContactController contacts = Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance();
            // The block is set up directly in ContactController: the contact is flagged as ignored
            // and added to IgnoreContactList, with no private chat screen involved.
            contacts.SetCurrentContactId(otherId);
            contacts.CurrentContact.IsIgnore = true;
            contacts.IgnoreContactList.Add(otherId, contacts.CurrentContact);
            Say(other, 2, new MessageToWorldRequest {Message = "spam"});
            // A second of frames gives the line time to arrive. Because nothing should show, the
            // check is that it is absent.
            Player.Run(1);
            Assert.DoesNotContain(ChatLines(), l => l.EndsWith("spam"));
        }

        [Fact]
        public void WorldChatOnAPhoneKeepsTheLast100Lines()
        {
            Farm();
            ChatSceneController chat = ChatSceneController.Current;
            for (int i = 0; i < 105; i++)
            {
                // Feeds 105 lines, with timestamps 1 to 105, straight into the panel without using
                // the network.
                chat.NewMessageReceive(2, "someone", "Neighbour", "line " + i, i + 1);
            }
            string[] lines = ChatLines().ToArray();
            Assert.Equal(100, lines.Length);
            Assert.Equal(100, chat.ChatPanelMessageContainer.childCount);
            Assert.DoesNotContain(lines, l => l.EndsWith("line 4"));
            Assert.EndsWith("line 104", chat.ChatPanelMessageContainer.GetChild(99).GetComponent<ChatLine>().TextComponent.text);
        }

        [Fact]
        public void KickWithResetDataWipesTheLocalFarmAndOffersRetry()
        {
            string me = Farm();
            GameDataManager.GameData.Money = 9999;
            // Kick with true asks the client to reset its data. Money set to 9999 beforehand shows
            // the wipe: it falls to 300 and the level to 1.
            Assert.True(TestGame.Server.Kick(me, true), "kick");
            TestGame.RunUntil(() => GameDataManager.GameData.Money == 300, 20, "the farm to be wiped");
            Assert.Equal(1, GameDataManager.GameData.Level);
            var box = GameObject.Find("[MessageBox]").transform;
            Assert.True(box.Find("Box").gameObject.activeSelf, "box");
            // The wipe leaves the Connection Lost dialog open, with Retry on its yes button.
            Assert.Equal("Connection Lost", box.Find("Box/Message").GetComponent<Text>().text);
            Assert.Equal("Retry", box.Find("Box/BtnYes/Text").GetComponent<Text>().text);

            TestGame.Click(box.Find("Box/BtnYes").gameObject);
            Player.Run(1);
            // Retry reopens the farm, and the wiped money of 300 is kept, not restored.
            TestGame.RunUntil(TestGame.FarmOpen, 60, "the farm to open again");
            Assert.Equal(300, GameDataManager.GameData.Money);
        }

        /// <summary>
        /// The other player's farm on the server: a copy of this farm at another level, uploaded by
        /// the game and put where the other player's own upload goes.
        /// </summary>
        private static void OtherFarm(string otherId, int level, Action<GameData> edit = null)
        {
            // A JSON round trip gives a separate copy of the own farm, so the edits below leave
            // MyGameData untouched.
            var farm = Newtonsoft.Json.JsonConvert.DeserializeObject<GameData>(Newtonsoft.Json.JsonConvert.SerializeObject(GameDataManager.MyGameData));
            farm.DataId = otherId;
            farm.Level = level;
            if (edit != null)
            {
                edit(farm);
            }
            // Uploads the copy through the game's own upload, so the server stores it under the
            // current player's map key.
            OperationResultCheck(cb => Gateway.UploadMapData(farm, cb));
            lock (TestGame.Server.State.SyncRoot)
            {
                var blobs = TestGame.Server.State.Blobs;
                // The blob just written is then copied to the other player's key. The upload must
                // finish first, or the copy would take the older map.
                blobs["maps/" + otherId] = blobs["maps/" + GameDataManager.MyPlayerData.Guid];
            }
        }

        private static void OperationResultCheck(Action<Action<OperationResult>> call)
        {
            OperationResult result = null;
            // The callback captures the result, and the wait pumps frames until it is set.
            call(r => result = r);
            TestGame.RunUntil(() => result != null, 20, "the request");
            Assert.Equal(1, result.ErrorCode);
        }

        private static void Visit(string id, string name)
        {
            // VisitID and VisitName are passed as scene parameters; calling this with the own guid
            // goes home.
            JallaRio.Framework.Game.Current.SceneManager.NavigateTo("VisitorScene", new Dictionary<string, object> {{"VisitID", id}, {"VisitName", name}});
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            TestGame.RunUntil(() => scenes.IsActivate("VisitorScene"), 20, "the visitor scene");
            // Done once the visitor scene has closed, the farm is open, and VisitUi is active
            // exactly when the farm visited belongs to someone else.
            TestGame.RunUntil(() => !scenes.IsActivate("VisitorScene") && TestGame.FarmOpen()
                && GameObject.Find("PlayScene").transform.Find("PlaySceneUi/VisitUi").gameObject.activeSelf == (id != GameDataManager.MyPlayerData.Guid), 30, "the farm to open");
        }

        [Fact]
        public void VisitingAFriendsFarmShowsItsSaveAndGoingHomeBringsBackTheOwnFarm()
        {
            string me = Farm();
            // A bare server-side player, with no chat client and no name set.
            string otherId = TestGame.NewPlayer("other-device");
            // A pen with an animal, saved last, stands where its first building stands, so it does
            // not fit.
            LivestockConfig animal = ConfigModel.LivestockConfigs.Values.First();
            const string pen = "pen-over-a-building";
            OtherFarm(otherId, 7, farm =>
            {
                // The pen takes the same tile position as the first building, and it is added
                // last.
                farm.Buildings.Add(new BuildingData { Id = animal.Building, Gid = pen, TPos = farm.Buildings[0].TPos });
                // The animal belongs to the pen through BGid, so leaving the pen out also leaves
                // this animal out.
                farm.Animals.Add(new AnimalData { Id = animal.Id, BGid = pen, STime = GameDataManager.LoginServerTime });
            });

            Visit(otherId, "Neighbour");
            Assert.True(GameDataManager.VisitorMode);
            Assert.Equal(otherId, GameDataManager.GameData.DataId);
            // The visited farm's level is the 7 written into the copy, not the own level.
            Assert.Equal(7, GameDataManager.GameData.Level);
            // The pen that does not fit is left out, with its animals.
            Assert.False(JallaRio.Manager.BuildingManager.BuildingDict.ContainsKey(pen));
            Transform visit = GameObject.Find("PlayScene").transform.Find("PlaySceneUi/VisitUi");
            Assert.True(visit.gameObject.activeSelf);
            Assert.Equal("Neighbour", visit.Find("Top/Name").GetComponent<Text>().text);
            // The visit bar shows the name passed to Visit and the level from the copied save.
            Assert.Equal("7", visit.Find("Top/Level_bg/text_level").GetComponent<Text>().text);
            // The visited farm is recommended, while it is not a friend.
            Assert.Contains(RecommendManager.Recommends, r => r.Guid == otherId && r.Name == "Neighbour" && r.Level == 7);

            Visit(me, "Farmer");
            Assert.False(GameDataManager.VisitorMode);
            Assert.Equal(me, GameDataManager.GameData.DataId);
            // Back home, VisitorMode is off and the visit bar is hidden again.
            Assert.False(visit.gameObject.activeSelf);

            // From the add friend screen the recommended farm is visited again; there its owner is
            // added as a friend, leaving the recommendations, and removed.
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            // After going home, the friends scene must be active before its button is clicked.
            TestGame.RunUntil(() => scenes.IsActivate("FriendScene"), 20, "the friends panel");
            Click("PlaySceneUi/BtnFriends");
            TestGame.Click("FriendScene", "FriendsUi/Panel/AddButton");
            TestGame.RunUntil(() => scenes.IsActivate("AddFriendScene"), 20, "the add friend screen");
            var add = (AddFriendSceneController)scenes.GetScene("AddFriendScene");
            // Clicking the neighbour's recommendation row starts a visit to its farm.
            TestGame.Click(add.RecommendContent.GetComponentsInChildren<RecommendController>().Single(r => r.Name.text == "Neighbour").gameObject);
            const string button = "PlaySceneUi/VisitUi/Top/FriendButton/";
            // True only while the farm is open and the named friend button under VisitUi is active
            // in the hierarchy, so a hidden parent counts as not shown.
            Func<string, bool> shown = name => TestGame.FarmOpen() && GameObject.Find("PlayScene").transform.Find(button + name).gameObject.activeInHierarchy;
            TestGame.RunUntil(() => GameDataManager.VisitorMode && !scenes.IsActivate("VisitorScene") && shown("btn_addFriend"), 30, "the visit");
            Assert.Equal(otherId, GameDataManager.GameData.DataId);
            Click(button + "btn_addFriend");
            // Adding swaps the add button for the remove button once the friend shows in
            // FriendsUiController.
            TestGame.RunUntil(() => FriendsUiController.IsFriend(otherId) && shown("btn_removeFriend"), 20, "the friend to be added");
            // A player who becomes a friend is taken out of the recommendations.
            Assert.DoesNotContain(RecommendManager.Recommends, r => r.Guid == otherId);
            Click(button + "btn_removeFriend");
            TestGame.RunUntil(() => !FriendsUiController.IsFriend(otherId) && shown("btn_addFriend"), 20, "the friend to be removed");
        }

        /// <summary>A finger taps the screen over a world point, the camera turned to it first.</summary>
        private static void Tap(Vector3 world)
        {
            // The camera is aimed at the point first, so the point is on screen.
            TouchController.Init.Focus = world;
            TouchController.Init.MoveCamera();
            // One frame after the camera moves, before WorldToScreenPoint is read from it.
            Player.Frame(1f / 30f);
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            // The mouse is pressed and released one frame apart, as a finger would. A tenth of a
            // second of frames then lets the tap be handled.
            Input.SetMouse(screen, true);
            Player.Frame(1f / 30f);
            Input.SetMouse(screen, false);
            Player.Run(0.1f);
        }

        /// <summary>The player's experience over all its levels.</summary>
        private static FruitTreeController Tree(string gid)
        {
            // Returns the FruitTreeController of the building registered under gid. After going
            // home the test looks the tree up again rather than reuse the old reference.
            return JallaRio.Manager.BuildingManager.BuildingDict[gid].GetComponent<FruitTreeController>();
        }

        [Fact]
        public void HelpingAFriendsDeadTreeEarnsTheToolsExpAndTheOwnerConfirmingItReplantsTheTree()
        {
            // A dead apple tree after its third harvest, on a free tile; the friend's farm is a copy.
            string gid = Assets.Farm.Scripts.Helper.GuidHelper.New;
            string me = Farm(gd =>
            {
                // Scans a 38 by 28 block of tiles, x from 50 to 87 and y from 60 to 87, row by
                // row, and takes the first whose 3 by 3 neighbourhood in Mapdata (indexed y, x) is
                // all -1. For example, i = 40 gives x 52 and y 61, which checks rows 60 to 62 and
                // columns 51 to 53.
                Vector2 tile = Enumerable.Range(0, 38 * 28).Select(i => new Vector2(50 + i % 38, 60 + i / 38))
                    .First(t => Enumerable.Range(0, 9).All(i => GameDataManager.Mapdata[(int)t.y + i / 3 - 1, (int)t.x + i % 3 - 1] == -1));
                // Building 6 is also the one whose clean tool sets the expected experience below.
                gd.Buildings.Add(new BuildingData {Id = 6, Gid = gid, TPos = tile});
                // The tree starts in state 5 with three harvests and no fruit. The test later
                // expects it in state 2 after replanting.
                gd.FruitTrees.Add(new FruitData {Id = 13, BGid = gid, State = 5, HavestTimes = 3, FruitCounts = new List<int> {0, 0, 0}});
            });
            string otherId = NewNamedPlayer("other-device", "Neighbour");
            OtherFarm(otherId, 5);
            // The friend's farm is a copy, so it holds the same tree gid, and the help request
            // names that gid. The lambda returns 0 only because Server needs a result.
            Server(st => { st.FindPlayer(otherId).HelpItems.Add(new ServerSide::JallaRio.ServiceClient.Models.NeedHelpItem {Guid = gid}); return 0; });
            // The expected total is computed before helping: the current experience plus the Exp
            // of the goods that building 6 names as its clean tool.
            int exp = TestGame.TotalExp() + ConfigModel.GoodsConfigs[ConfigModel.BuildingConfigs[6].CleanTool].Exp;

            // The visitor taps the friend's tree tagged for help.
            Visit(otherId, "Neighbour");
            FruitTreeController tree = Tree(gid);
            TestGame.RunUntil(() => tree.NeedHelp, 20, "the help tag");
            Tap(tree.transform.position);
            // The tap hands the help to the server; HelpConfirm going true and NeedHelp going
            // false mark the tree as helped.
            TestGame.RunUntil(() => tree.HelpConfirm, 20, "the help to be given");
            Assert.False(tree.NeedHelp);
            Assert.Equal(exp, TestGame.TotalExp());
            // Single also checks that helping added no second request.
            var given = Server(st => st.FindPlayer(otherId).HelpItems.Single());
            Assert.Equal(me, given.GiverId);
            // The giver's name is the one Farm set.
            Assert.Equal("Farmer", given.GiverName);
            // Helped once: another tap gives nothing more.
            Tap(tree.transform.position);
            // The second tap changed nothing; the experience is still the total from the first
            // help.
            Assert.Equal(exp, TestGame.TotalExp());

            // Back home, the own tree helped by the friend shows the helper; a tap confirms it and
            // the tree is planted again at its second stage, the request withdrawn and saved. A
            // request left for a tree no longer on the farm is withdrawn when the farm opens.
            Server(st =>
            {
                // A request on the own tree that the friend has already helped, with the friend's
                // id and name.
                st.FindPlayer(me).HelpItems.Add(new ServerSide::JallaRio.ServiceClient.Models.NeedHelpItem {Guid = gid, GiverId = otherId, GiverName = "Neighbour"});
                // A request naming a gid that no tree on this farm has.
                st.FindPlayer(me).HelpItems.Add(new ServerSide::JallaRio.ServiceClient.Models.NeedHelpItem {Guid = "felled"});
                return 0;
            });
            Visit(me, "Farmer");
            tree = Tree(gid);
            TestGame.RunUntil(() => tree.HelpConfirm, 20, "the helper to show");
            // When the farm opens, the request for the missing tree is removed on the server and
            // the helped one stays, leaving one.
            TestGame.RunUntil(() => Server(st => st.FindPlayer(me).HelpItems.Count) == 1, 20, "the stale request to go");
            Transform collection = GameObject.Find("PlayScene").transform.Find("PlaySceneUi/OwnerUi/CollectionUI");
            // The owner UI shows a tag following the tree, with the helper's name.
            Assert.Contains(collection.GetComponentsInChildren<UIFollowController>(), h => h.GetComponentInChildren<Text>().text == "Neighbour");
            Tap(tree.transform.position);
            TestGame.RunUntil(() => !tree.HelpConfirm, 20, "the confirmation");
            // Confirming replants the tree at state 2 and withdraws the last request on the
            // server.
            Assert.Equal(2, tree.State);
            Assert.Empty(Server(st => st.FindPlayer(me).HelpItems));
            Assert.DoesNotContain(collection.GetComponentsInChildren<UIFollowController>(), h => h.GetComponentInChildren<Text>().text == "Neighbour");
            // The saved game is read back from CryptoPrefs under key Data and parsed. This checks
            // that the replanted state was saved, not only shown.
            FruitData saved = Newtonsoft.Json.JsonConvert.DeserializeObject<GameData>(JallaRio.Data.CryptoPrefs.GetString("Data")).FruitTrees.Single(f => f.BGid == gid);
            Assert.Equal(2, saved.State);
        }

        private static T Server<T>(Func<ServerSide::GameServer.ServerState, T> read)
        {
            // Every read and write of the server state here goes through this lock on SyncRoot.
            // The lambda's result is returned while the lock is still held.
            lock (TestGame.Server.State.SyncRoot)
            {
                return read(TestGame.Server.State);
            }
        }

        private static string NewNamedPlayer(string device, string name)
        {
            string id = TestGame.NewPlayer(device);
            // The assignment expression gives back the name, which serves as the result Server
            // needs.
            Server(st => st.FindPlayer(id).Data.Name = name);
            return id;
        }

        private static void Click(string path)
        {
            // Clicks a path under the PlayScene object.
            TestGame.Click("PlayScene", path);
        }

        [Fact]
        public void FriendIsAddedByShortIdShownInThePanelWithItsHelpBadgeAndRemoved()
        {
            string me = Farm();
            string otherId = NewNamedPlayer("other-device", "Neighbour");
            // The short id is what a player types on the add friend screen.
            string shortId = Server(st => st.FindPlayer(otherId).Data.ShortId);
            // A player met on the way is recommended until it becomes a friend.
            RecommendManager.Add(new RecommendData {Guid = otherId, Name = "Neighbour", Level = 3});

            // The friends panel's add button opens the add friend screen.
            Click("PlaySceneUi/BtnFriends");
            // The friends button opens the panel, and IsExpand reflects that at once.
            Assert.True(FriendsUiController.IsExpand);
            TestGame.Click("FriendScene", "FriendsUi/Panel/AddButton");
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            TestGame.RunUntil(() => scenes.IsActivate("AddFriendScene"), 20, "the add friend screen");
            var add = (AddFriendSceneController)scenes.GetScene("AddFriendScene");
            // Single also checks that exactly one recommendation row is shown.
            RecommendController recommended = add.RecommendContent.GetComponentsInChildren<RecommendController>().Single();
            Assert.Equal("Neighbour", recommended.Name.text);
            Assert.Equal("3", recommended.Level.text);

            add.InputFriendID.text = "nobody";
            TestGame.Click("AddFriendScene", "Background/BtnAdd");
            // A short id no player has is refused with an Invalid ID tip.
            TestGame.RunUntil(() => Shown("Invalid ID"), 20, "the invalid id message");
            add.InputFriendID.text = shortId;
            TestGame.Click("AddFriendScene", "Background/BtnAdd");
            TestGame.RunUntil(() => FriendsUiController.IsFriend(otherId), 20, "the friend to be added");
            // The right short id adds the friend, shows the success tip and updates
            // FriendsUiController.
            Assert.True(Shown("Successfully Added!"));
            Assert.Contains(otherId, Server(st => st.FindPlayer(me).Friends));
            // The friend is also saved on the server and dropped from the recommendations.
            Assert.DoesNotContain(RecommendManager.Recommends, r => r.Guid == otherId);
            TestGame.Click("AddFriendScene", "Background/BtnAdd");
            // The same id clicked again is refused as already added.
            TestGame.RunUntil(() => Shown("You have already added this friend"), 20, "the repeat message");
            TestGame.Click("AddFriendScene", "Background/BtnClose");
            TestGame.RunUntil(() => !scenes.IsActivate("AddFriendScene"), 20, "the add friend screen to close");

            // The friend asks for help: the panel closed and opened again shows the badge on its row.
            Server(st => { st.FindPlayer(otherId).HelpItems.Add(new ServerSide::JallaRio.ServiceClient.Models.NeedHelpItem {Guid = "tree"}); return 0; });
            // The panel's own button closes it.
            TestGame.Click("FriendScene", "FriendsUi/Panel/BtnFriends");
            Assert.False(FriendsUiController.IsExpand);
            Player.Run(0.5f);
            Click("PlaySceneUi/BtnFriends");
            Assert.True(FriendsUiController.IsExpand);
            // Opening the panel again fetches the list anew, and the help flag set on the server
            // shows up.
            TestGame.RunUntil(() => FriendsUiController.NeedHelp(otherId), 20, "the list fetched again");
            FriendButtonController row = FriendsUiController.Instance.Content.GetComponentsInChildren<FriendButtonController>()
                .Single(r => r.FriendNameText.text == "Neighbour");
            // The friend's row shows the help badge.
            Assert.True(row.NeedHelpTag.activeSelf);

            // The row opens the private chat with the friend, closing the panel.
            TestGame.Click(row.gameObject);
            TestGame.RunUntil(() => scenes.IsActivate("PrivateChat"), 20, "the private chat");
            Assert.False(FriendsUiController.IsExpand);
            // The row opens the private chat with the friend and closes the panel.
            Assert.Equal(otherId, Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance().CurrentContactId);
            TestGame.Click("PrivateChat", "Panel/BtnClose");
            TestGame.RunUntil(() => !scenes.IsActivate("PrivateChat"), 20, "the chat to close");
            // Half a second lets the chat finish closing before the panel is opened again.
            Player.Run(0.5f);

            // Opened again, the panel fetches its list anew; the remove waits for it, as a finger does.
            Click("PlaySceneUi/BtnFriends");
            // One real second lets the freshly fetched list arrive before the row's remove button
            // is tapped.
            WaitRealSeconds(1f);
            TestGame.Click(row.RemoveButton);
            TestGame.RunUntil(() => !FriendsUiController.IsFriend(otherId), 20, "the friend to be removed");
            Assert.True(Shown("Friend deleted."));
            Assert.DoesNotContain(otherId, Server(st => st.FindPlayer(me).Friends));
            // Removal deletes the friend on the server and hides the row object that was kept from
            // earlier.
            Assert.False(row.gameObject.activeSelf);

            // Added while the list is not fetched (its fetch failed): it leaves the recommendations,
            // and the panel opened again fetches it.
            string laterId = NewNamedPlayer("later-device", "Later");
            RecommendManager.Add(new RecommendData {Guid = laterId, Name = "Later", Level = 2});
            // Clearing FriendDatas leaves the panel with no fetched list, as after a failed fetch.
            FriendsUiController.Instance.FriendDatas = null;
            TestGame.Click("FriendScene", "FriendsUi/Panel/AddButton");
            TestGame.RunUntil(() => scenes.IsActivate("AddFriendScene"), 20, "the add friend screen");
            add.InputFriendID.text = Server(st => st.FindPlayer(laterId).Data.ShortId);
            TestGame.Click("AddFriendScene", "Background/BtnAdd");
            // With no list present, success shows in the recommendations, which the new friend
            // leaves.
            TestGame.RunUntil(() => RecommendManager.Recommends.All(r => r.Guid != laterId), 20, "the friend to be added");
            Assert.Contains(laterId, Server(st => st.FindPlayer(me).Friends));
            TestGame.Click("AddFriendScene", "Background/BtnClose");
            TestGame.RunUntil(() => !scenes.IsActivate("AddFriendScene"), 20, "the add friend screen to close");
            TestGame.Click("FriendScene", "FriendsUi/Panel/BtnFriends");
            Player.Run(0.5f);
            Click("PlaySceneUi/BtnFriends");
            // Reopening the panel fetches the list, which now includes the friend added while none
            // was held.
            TestGame.RunUntil(() => FriendsUiController.IsFriend(laterId), 20, "the list fetched again");
        }

        private static void Score(string guid, string name, long score)
        {
            Server(st =>
            {
                // Removes any earlier entry for the guid, so calling this again replaces the
                // player's score instead of adding a second one.
                st.Leaderboard.RemoveAll(e => e.Data.Guid == guid);
                st.Leaderboard.Add(new ServerSide::GameServer.LeaderboardEntry
                {
                    // Every entry is in the ShipOrder category at level 4, with the current UTC
                    // time as its reached time.
                    Category = "ShipOrder",
                    Data = new ServerSide::JallaRio.ServiceClient.Models.LeaderboardData {Guid = guid, Name = name, Score = score, Level = 4, ReachedTime = DateTime.UtcNow.Ticks}
                });
                return 0;
            });
        }

        private static long? ServerScore(string guid)
        {
            // Returns null when the player has no ShipOrder entry, which tells "never pushed"
            // apart from a score of 0.
            return Server(st => st.Leaderboard.Where(e => e.Category == "ShipOrder" && e.Data.Guid == guid).Select(e => (long?)e.Data.Score).FirstOrDefault());
        }

        private static void ReachLevel4()
        {
            // Adds the summed experience of levels 1 to 3 on top of what the farm already has.
            GameDataManager.AddExp(Enumerable.Range(1, 3).Sum(l => Assets.Farm.Scripts.ValuesManager.GetLevelExp(l)));
        }

        /// <summary>A tap on the farm's ranking board, at or above its unlock level.</summary>
        private static NewLeaderBoardSceneController OpenLeaderboards()
        {
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            // Taps the ranking board building, which opens the leaderboard scene.
            Tap(GameObject.Find("PlayScene").transform.Find("StaticBuildings/building_205").position);
            // Waits until the scene is active and its Instance is that scene's own controller, so
            // Rows reads the current board.
            TestGame.RunUntil(() => scenes.IsActivate("LeaderBoards_new") && NewLeaderBoardSceneController.Instance == scenes.GetScene("LeaderBoards_new"), 20, "the leaderboard");
            TestGame.RunUntil(() => Rows().Any(), 20, "the leaderboard rows");
            return NewLeaderBoardSceneController.Instance;
        }

        private static LeaderboardItemController[] Rows()
        {
            // Only rows created inside the loop scroll's content are returned, so rows out of view
            // are missing.
            return NewLeaderBoardSceneController.Instance.transform.Find("Panel/WorldBoard/LoopScroll/Content").GetComponentsInChildren<LeaderboardItemController>();
        }

        private static void Tab(string path)
        {
            TestGame.Click(NewLeaderBoardSceneController.Instance.transform.Find("Panel/" + path).gameObject);
            // Half a second of frames lets the tab switch finish before anything is read.
            Player.Run(0.5f);
        }

        [Fact]
        public void LeaderboardListsTheTopPlayersPushesTheOwnScoreAndVisitsAPlayer()
        {
            string me = Farm();
            string otherId = NewNamedPlayer("other-device", "Neighbour");
            OtherFarm(otherId, 4);
            Score(otherId, "Neighbour", 80);
            // Four players above fill the list's view.
            for (int i = 1; i <= 4; i++)
            {
                // Scores 91 to 94 put the players Top1 to Top4 above Neighbour's 80 and the own
                // 50.
                Score("top-" + i, "Top" + i, 90 + i);
            }
            GameDataManager.MyGameData.ShippingScore = 50;

            // Below its level the board only tells the level.
            Tap(GameObject.Find("PlayScene").transform.Find("StaticBuildings/building_205").position);
            // Below level 4 the tap shows only the unlock tip and opens no board.
            Assert.True(Shown("Leaderboard Unlock on Level 4"));
            Assert.False(JallaRio.Framework.Game.Current.SceneManager.IsActivate("LeaderBoards_new"));
            ReachLevel4();
            OpenLeaderboards();
            LeaderboardItemController top = Rows().First();
            Assert.Equal("Top4", top.Name.text);
            Assert.Equal("94", top.Score.text);
            Assert.True(top.Rank1.activeSelf);
            // The first row is Top4 with 94, marked rank one. Only four rows exist, the ones in
            // view.
            Assert.Equal(4, Rows().Length);
            // The server knew no score of this player: the own 50 is pushed.
            TestGame.RunUntil(() => ServerScore(me) == 50, 20, "the own score to be pushed");

            // The Level category shows the level board.
            Tab("Left/Level");
            Assert.Equal(LeaderboardCategory.Level, NewLeaderBoardSceneController.Instance.CurrentCategory);
            // Opening the level tab pushes the own level entry to the server.
            TestGame.RunUntil(() => Server(st => st.Leaderboard.Any(e => e.Category == "Level" && e.Data.Guid == me)), 20, "the level to be pushed");
            Tab("Left/ShipOrder");

            // Neighbour's row, the fifth, comes into view as a finger drags the list up.
            TestGame.RunUntil(() => Rows().Length == 4, 20, "the ship order board");
            Assert.DoesNotContain(Rows(), r => r.Name.text == "Neighbour");
            for (int i = 0; i < 4; i++)
            {
                // Four drags with a delta of 70 scroll the list up. Each is sent to the first row
                // and bubbles up the hierarchy to the scroll.
                ExecuteEvents.ExecuteHierarchy(Rows()[0].gameObject, new PointerEventData(EventSystem.current) {delta = new Vector2(0, 70)}, ExecuteEvents.dragHandler);
            }
            // Top4 has scrolled out, and the Neighbour row is now among the rows created.
            Assert.DoesNotContain(Rows(), r => r.Name.text == "Top4");
            top = Rows().First(r => r.Name.text == "Neighbour");
            TestGame.Click(top.BtnVisit.gameObject);
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            // The row's visit button opens Neighbour's farm in visitor mode.
            TestGame.RunUntil(() => GameDataManager.VisitorMode && scenes.IsActivate("PlayScene") && !scenes.IsActivate("VisitorScene"), 30, "the visit");
            Assert.Equal(otherId, GameDataManager.GameData.DataId);
        }

        [Fact]
        public void LeaderboardIsCachedFiveMinutesAndKeepsYesterdaysRankForTheTrend()
        {
            // The level is raised during setup, so the board is already unlocked.
            string me = Farm(data => ReachLevel4());
            string otherId = NewNamedPlayer("other-device", "Neighbour");
            Score(otherId, "Neighbour", 80);
            // The server already holds 50 for this player, the same as the local score.
            Score(me, "Farmer", 50);
            GameDataManager.MyGameData.ShippingScore = 50;
            DateTime today = GameDataManager.LoginServerTime.Date;
            // Day0 holds yesterday's rank, 5.
            GameDataManager.MyGameData.HistoryRanksDay0[LeaderboardCategory.ShipOrder] = new HistoryRank {Rank = 5, Time = today.AddDays(-1)};

            OpenLeaderboards();
            Assert.Equal(5, GameDataManager.MyGameData.HistoryRanksDay1[LeaderboardCategory.ShipOrder].Rank);
            // Opening moves the older Day0 rank into Day1 and stores today's rank. Neighbour's 80
            // is above the own 50, so this player is second.
            Assert.Equal(2, GameDataManager.MyGameData.HistoryRanksDay0[LeaderboardCategory.ShipOrder].Rank);
            Assert.Equal(today, GameDataManager.MyGameData.HistoryRanksDay0[LeaderboardCategory.ShipOrder].Time);

            // Within five minutes the board comes from the cache: a new score is not seen yet.
            Score(otherId, "Neighbour", 90);
            Tab("Top/ShipOrder/Weekly");
            Assert.Equal(LeaderboardMode.Weekly, NewLeaderBoardSceneController.Instance.CurrentMode);
            Tab("Top/ShipOrder/Global");
            // Switching modes within five minutes reads the cache, so the board still shows 80
            // instead of the new 90.
            Assert.Equal("80", Rows().First().Score.text);
            // Another fetch on the same day keeps yesterday's rank as the base of the trend.
            Assert.Equal(5, GameDataManager.MyGameData.HistoryRanksDay1[LeaderboardCategory.ShipOrder].Rank);

            // A changed own score makes the board fetch again.
            NewLeaderBoardSceneController.ShippingScoreChanged();
            Tab("Top/ShipOrder/Weekly");
            Tab("Top/ShipOrder/Global");
            // After ShippingScoreChanged, switching modes fetches again and shows the new 90 at
            // the top.
            TestGame.RunUntil(() => Rows().Any() && Rows().First().Score.text == "90", 20, "the fresh board");
            Assert.Equal(5, GameDataManager.MyGameData.HistoryRanksDay1[LeaderboardCategory.ShipOrder].Rank);

            TestGame.Click(NewLeaderBoardSceneController.Instance.transform.Find("BtnClose").gameObject);
            Player.Run(0.5f);
            // The close button ends the leaderboard scene.
            Assert.False(JallaRio.Framework.Game.Current.SceneManager.IsActivate("LeaderBoards_new"));
        }

        private static string Dialog()
        {
            var box = GameObject.Find("[MessageBox]").transform;
            // Returns null while the dialog box is hidden, and its message text otherwise.
            return box.Find("Box").gameObject.activeSelf ? box.Find("Box/Message").GetComponent<Text>().text : null;
        }

        private static void ClickYes()
        {
            // Clicks the yes button of the open dialog.
            TestGame.Click(GameObject.Find("[MessageBox]").transform.Find("Box/BtnYes").gameObject);
        }

        private static string BindSocial(string id, string socialId)
        {
            Server(st =>
            {
                // Binds a Facebook id to the player in the server state and returns it, so it can
                // be passed straight to AddFriend.
                st.FindPlayer(id).Data.SocialId = socialId;
                st.FindPlayer(id).Data.SocialPlatform = ServerSide::JallaRio.ServiceClient.Models.SocialPlatform.Facebook;
                return 0;
            });
            return socialId;
        }

        /// <summary>
        /// Taps a Facebook button of the settings screen.
        /// </summary>
        private static void TapInSettings(string button)
        {
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            scenes.Popup("SettingsScene");
            // Settings is opened as a popup and must be active before its buttons are clicked.
            TestGame.RunUntil(() => scenes.IsActivate("SettingsScene"), 20, "the settings");
            // The login button takes a tap 2 s after the last one, the first counted from the start.
            TestGame.RunUntil(() => Time.time > 2.1f, 5, "the first two seconds");
            // The button is found under Mask/Panel of the settings scene.
            TestGame.Click("SettingsScene", "Mask/Panel/" + button);
        }

        [Fact]
        public void FacebookLoginBindsOncePaysTwentyDiamondsSyncsFriendsAndLogoutRestartsAsGuest()
        {
            string me = Farm();
            string friendId = NewNamedPlayer("friend-device", "Neighbour");
            Facebook.Unity.StandInFacebook.AddFriend(BindSocial(friendId, "20000000002"), "Neighbour");
            // The diamond count before sign-in, used to measure the reward.
            int diamonds = GameDataManager.MyGameData.Diamond;

            bool? loggedIn = null;
            // The callback reports whether the sign-in succeeded. It is checked only after the
            // reward dialog is confirmed.
            FacebookController.Instance.FacebookLogin(ok => loggedIn = ok);
            TestGame.RunUntil(() => Dialog() != null, 20, "the reward dialog");
            Assert.Equal("Connected to Facebook account: Local Player. Here are 20 diamonds for you!", Dialog());
            Assert.Equal(Facebook.Unity.StandInFacebook.LocalUserId, PlayerPrefs.GetString("socialId"));
            // The Facebook id is stored locally under socialId and bound to this player on the
            // server.
            Assert.Equal(Facebook.Unity.StandInFacebook.LocalUserId, Server(st => st.FindPlayer(me).Data.SocialId));
            ClickYes();
            Assert.True(loggedIn);
            // Confirming the dialog completes the sign-in and pays 20 diamonds.
            Assert.Equal(diamonds + 20, GameDataManager.MyGameData.Diamond);
            // The Facebook friends who play become game friends.
            TestGame.RunUntil(() => FriendsUiController.FacebookFriendDatas.Any(f => f.Guid == friendId), 20, "the friends sync");
            // Facebook friends who are players are also added as game friends on the server.
            Assert.Contains(friendId, Server(st => st.FindPlayer(me).Friends));

            // Signing in again binds nothing and pays nothing.
            loggedIn = null;
            FacebookController.Instance.FacebookLogin(ok => loggedIn = ok, false);
            TestGame.RunUntil(() => loggedIn.HasValue, 20, "the second login");
            Assert.True(loggedIn);
            // The second sign-in succeeds with the diamond count unchanged.
            Assert.Equal(diamonds + 20, GameDataManager.MyGameData.Diamond);

            TapInSettings("BtnFacebookLogOut");
            ClickYes();
            Player.Run(1);
            // Confirming the logout restarts the game, and the farm opens again.
            TestGame.RunUntil(TestGame.FarmOpen, 60, "the farm to open again");
            Assert.Equal("", PlayerPrefs.GetString("socialId"));
            // After the restart the stored socialId is empty, and Facebook reports signed out.
            TestGame.RunUntil(() => !Facebook.Unity.FB.IsLoggedIn, 20, "the sign-out once saved");
        }

        [Fact]
        public void FacebookFriendsPageShowsTheirPicturesAndItsInviteButtonAsksFacebook()
        {
            Farm();
            string friendId = NewNamedPlayer("friend-device", "Neighbour");
            Facebook.Unity.StandInFacebook.AddFriend(BindSocial(friendId, "20000000002"), "Neighbour");

            // Signed out, the panel's Facebook page offers the login, which closes the panel.
            Click("PlaySceneUi/BtnFriends");
            // The Facebook page of the friends panel, while signed out.
            TestGame.Click("FriendScene", "FriendsUi/Panel/FacebookFriendsButtonOff");
            TestGame.Click(FriendsUiController.Instance.FacebookLoginButton.gameObject);
            // The login button closes the panel before the sign-in starts.
            Assert.False(FriendsUiController.IsExpand);
            TestGame.RunUntil(() => Dialog() != null, 20, "the reward dialog");
            ClickYes();
            TestGame.RunUntil(() => FriendsUiController.FacebookFriendDatas.Any(f => f.Guid == friendId), 20, "the friends sync");
            // Half a second lets the panel finish closing before it is opened again.
            Player.Run(0.5f);

            // On the panel's Facebook page the friend shows its picture.
            Click("PlaySceneUi/BtnFriends");
            FriendButtonController row = null;
            // Assigns row inside the wait until the Neighbour row exists, since the list fills
            // after the panel opens.
            TestGame.RunUntil(() => (row = FriendsUiController.Instance.Content.GetComponentsInChildren<FriendButtonController>()
                .FirstOrDefault(r => r.FriendNameText.text == "Neighbour")) != null, 20, "the friend's row");
            Assert.True(row.FacebookAvatar.transform.parent.gameObject.activeSelf);
            Assert.False(row.FriendAvatar.transform.parent.gameObject.activeSelf);
            // The row shows the Facebook picture, here 100 pixels wide, instead of the game
            // avatar. Facebook rows have no remove button.
            Assert.Equal(100, row.FacebookAvatar.sprite.texture.width);
            Assert.False(row.RemoveButton.activeSelf);

            // The invite button ends the list; Facebook closes its request dialog unsent.
            RectTransform invite = FriendsUiController.Instance.FacebookInviteButton;
            Assert.True(invite.gameObject.activeSelf);
            Assert.Same(FriendsUiController.Instance.Content, invite.parent);
            // The invite button is the last child of the same content as the rows.
            Assert.Equal(FriendsUiController.Instance.Content.childCount - 1, invite.GetSiblingIndex());
            var log = new List<string>();
            LogCallback heard = (text, stack, type) => log.Add(text);
            Application.logMessageReceived += heard;
            // The debugger is set up only around the tap, and the log handler captures what the
            // tap writes. The finally undoes both even if the click throws.
            UUNI.Utilities.Debugger.Setup(true);
            try
            {
                TestGame.Click(invite.gameObject);
            }
            finally
            {
                UUNI.Utilities.Debugger.Setup(false);
                Application.logMessageReceived -= heard;
            }
            // The invite request was cancelled, as the logged line shows.
            Assert.Contains(log, l => l.EndsWith("Invite Request cancelled"));

            // The in-game page leaves the invite button out.
            TestGame.Click("FriendScene", "FriendsUi/Panel/InGameFriendsButtonOff");
            // The in-game friends page hides the invite button.
            Assert.False(invite.gameObject.activeSelf);
        }

        [Fact]
        public void FacebookAccountBoundToAnotherPlayerRestartsIntoThatPlayer()
        {
            Farm();
            string boundId = NewNamedPlayer("old-device", "Old Farm");
            // The Facebook id the sign-in returns is already bound to a different player.
            BindSocial(boundId, Facebook.Unity.StandInFacebook.LocalUserId);

            TapInSettings("BtnFacebooklogin");
            // Signing in switches the game to the bound player. The guid changes after a restart
            // that reopens the farm.
            TestGame.RunUntil(() => GameDataManager.MyPlayerData.Guid == boundId, 60, "the restart into the bound player");
            TestGame.RunUntil(TestGame.FarmOpen, 60, "the farm to open");
            // The bound Facebook id is stored locally.
            Assert.Equal(Facebook.Unity.StandInFacebook.LocalUserId, PlayerPrefs.GetString("socialId"));
        }

        private static Assets.Farm.PrivateChat.PrivateChatSceneController OpenPrivateChat(string guid)
        {
            // As a sender's name in the world chat opens it.
            Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance().SetCurrentContactId(guid);
            // The same calls as a click on a sender's name: choose the contact, then open the
            // private chat.
            Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance().GotoPrivateChat(true);
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            TestGame.RunUntil(() => scenes.IsActivate("PrivateChat"), 20, "the private chat");
            // Half a second of frames lets the chat draw its contacts and bubbles before they are
            // read.
            Player.Run(0.5f);
            return (Assets.Farm.PrivateChat.PrivateChatSceneController)scenes.GetScene("PrivateChat");
        }

        private static string[] Bubbles(Component chat)
        {
            // Collects the text of system messages and of each side's message bubbles in the chat
            // content, skipping any other labels.
            return chat.transform.Find("Panel/ChatBox/MessageGroup/Viewport/Content").GetComponentsInChildren<Text>()
                .Where(t => t.GetComponent<Assets.Farm.PrivateChat.PrivateChatSystemItemController>() != null || t.transform.parent.GetComponent<Assets.Farm.Scripts.PrivateChat.PrivateChatOwnAndYourItemController>() != null)
                .Select(t => t.text).ToArray();
        }

        private static void Press(Component scene, string path)
        {
            // Clicks the object at a path under the given scene.
            TestGame.Click(scene.transform.Find(path).gameObject);
        }

        [Fact]
        public void PrivateChatShowsReceivedLinesWithAnUnreadBadgeAndSendsToThePlayer()
        {
            string me = Farm();
            var heard = new List<MessagePackage>();
            string otherId;
            ChatClient other = Other("other-device", "Neighbour", heard, out otherId);
            // The neighbour sends a private line with command 3, and the server accepts it.
            Assert.Equal(1, Say(other, 3, new MessageToPlayerRequest {ToPlayerId = me, Message = "hi farmer"}).ErrorCode);
            var contacts = Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance();
            TestGame.RunUntil(() => contacts.ContactList.ContainsKey(otherId), 20, "the private line");
            Assert.Equal("Neighbour", contacts.ContactList.getValue(otherId).Name);
            // The line creates a contact with the sender's name and one unread message.
            Assert.Equal(1, contacts.ContactList.getValue(otherId).GetNotReadChatCount());

            var chat = OpenPrivateChat(otherId);
            Assert.Equal("Neighbour", chat.transform.Find("Panel/ChatBox/Name/Text").GetComponent<Text>().text);
            // The private chat header shows the contact's name, and the received line shows as a
            // bubble.
            Assert.Contains("hi farmer", Bubbles(chat));

            chat.transform.Find("Panel/ChatBox/InputBox").GetComponent<InputField>().text = "hello shit";
            Press(chat, "Panel/ChatBox/SendBtn");
            // The own line is cleaned like world chat, so the neighbour receives "hello ****".
            TestGame.RunUntil(() => heard.Any(m => m.Message == "hello ****"), 20, "the line to reach the player");
            // The own bubble shows the cleaned text.
            TestGame.RunUntil(() => Bubbles(chat).Contains("hello ****"), 20, "the own line");

            // A line from another player while the chat is open shows on its contact as unread.
            string thirdId;
            ChatClient third = Other("third-device", "Stranger", new List<MessagePackage>(), out thirdId);
            Say(third, 3, new MessageToPlayerRequest {ToPlayerId = me, Message = "psst"});
            // A line from a new sender adds a contact while the chat is open.
            TestGame.RunUntil(() => contacts.ContactList.ContainsKey(thirdId), 20, "the stranger's line");
            Player.Run(0.5f);
            ContactItemController stranger = chat.transform.Find("Panel/Contact/ContactList/Viewport/Content").GetComponentsInChildren<ContactItemController>()
                .Single(c => c.ContactGuid == thirdId);
            // The sender's contact item shows one unread line.
            Assert.Equal("1", stranger.transform.Find("NotReadChat/NewNumber").GetComponent<Text>().text);
            TestGame.Click(stranger.gameObject);
            // Clicking that contact switches the chat to it, and its line is shown.
            Assert.Contains("psst", Bubbles(chat));

            Press(chat, "Panel/BtnClose");
            TestGame.RunUntil(() => !JallaRio.Framework.Game.Current.SceneManager.IsActivate("PrivateChat"), 20, "the chat to close");
            // Closing the chat sets the controller's state to closed.
            Assert.Equal(Assets.Farm.Scripts.PrivateChat.ContactController.PrivateChatState.PrivateChatClose, contacts.CurrentPrivateChatState);
        }

        [Fact]
        public void PrivateChatBlocksAndUnblocksAddsTheFriendReportsByMailAndVisits()
        {
            string me = Farm();
            string otherId;
            ChatClient other = Other("other-device", "Neighbour", new List<MessagePackage>(), out otherId);
            OtherFarm(otherId, 6);
            string thirdId;
            ChatClient third = Other("third-device", "Stranger", new List<MessagePackage>(), out thirdId);
            // Two players send lines, so the contact list has two entries.
            Say(third, 3, new MessageToPlayerRequest {ToPlayerId = me, Message = "psst"});
            Say(other, 3, new MessageToPlayerRequest {ToPlayerId = me, Message = "hi farmer"});
            var contacts = Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance();
            TestGame.RunUntil(() => contacts.ContactList.ContainsKey(otherId) && contacts.ContactList.ContainsKey(thirdId), 20, "the private lines");
            var chat = OpenPrivateChat(otherId);

            // With none blocked, the blocked tab shows no conversation; the recent tab brings it back.
            Press(chat, "Panel/Contact/Title/IgnoreListBg");
            // The blocked tab, with nobody blocked, selects no contact and hides the message
            // group.
            Assert.Null(contacts.CurrentContactId);
            Assert.False(chat.transform.Find("Panel/ChatBox/MessageGroup").gameObject.activeSelf);
            Press(chat, "Panel/Contact/Title/ContactListBg");
            Assert.Equal(otherId, contacts.CurrentContactId);
            // The recent tab selects the first contact again and shows its line.
            Assert.Contains("hi farmer", Bubbles(chat));

            // Blocked: the contact moves to the blocked list and its lines count as read.
            Press(chat, "Panel/ChatBox/Buttons/IgnoreBtn");
            // The ignore button puts the contact on the blocked list.
            Assert.True(contacts.IgnoreContactList.ContainsKey(otherId));
            Say(other, 3, new MessageToPlayerRequest {ToPlayerId = me, Message = "hello?"});
            TestGame.RunUntil(() => contacts.ContactList.getValue(otherId).ChatList.Count == 2, 20, "the blocked line");
            // A line from the blocked player is still stored, marked BlackList, and counts as
            // read, so no unread number grows.
            Assert.Equal(0, contacts.ContactList.getValue(otherId).GetNotReadChatCount());
            Assert.Equal(Assets.Farm.Scripts.PrivateChat.ChatSender.BlackList, contacts.ContactList.getValue(otherId).ChatList[1].Sender);
            Press(chat, "Panel/Contact/Title/IgnoreListBg");
            Assert.Equal(otherId, contacts.CurrentContactId);
            // On the blocked tab the contact is chosen, and the button now offers Unignore.
            Assert.Equal("Unignore", chat.transform.Find("Panel/ChatBox/Buttons/IgnoreBtn/Text").GetComponent<Text>().text);
            Press(chat, "Panel/ChatBox/Buttons/IgnoreBtn");
            Assert.False(contacts.IgnoreContactList.ContainsKey(otherId));
            Player.Run(0.2f);
            // Unblocking removes the contact from the list and adds a system line saying chat is
            // possible again.
            Assert.Contains("You no longer ignore this player and can chat again.", Bubbles(chat));
            Press(chat, "Panel/BtnClose");
            TestGame.RunUntil(() => !JallaRio.Framework.Game.Current.SceneManager.IsActivate("PrivateChat"), 20, "the chat to close");
            // Once the chat is closed, Global no longer ignores the player's messages.
            Assert.False(Assets.Farm.Scripts.Global.IsIgnoredMessageFrom(otherId));

            chat = OpenPrivateChat(otherId);
            Press(chat, "Panel/ChatBox/Buttons/AddFriendBtn");
            TestGame.RunUntil(() => FriendsUiController.IsFriend(otherId), 20, "the friend to be added");
            // The chat's add friend button saves the friend on the server.
            Assert.Contains(otherId, Server(st => st.FindPlayer(me).Friends));

            Press(chat, "Panel/ChatBox/Buttons/ReportBtn");
            Assert.StartsWith("mailto:" + GameDataManager.Email + "?subject=", Application.LastOpenedUrl);
            // Report opens a mailto address with a subject that contains the escaped text "Report
            // -" and this player's short id.
            Assert.Contains(Uri.EscapeDataString("Report - " + GameDataManager.MyPlayerData.ShortId + "-"), Application.LastOpenedUrl);

            Press(chat, "Panel/ChatBox/Buttons/VisitBtn");
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            TestGame.RunUntil(() => GameDataManager.VisitorMode && scenes.IsActivate("PlayScene") && !scenes.IsActivate("VisitorScene"), 30, "the visit");
            // The visit button opens the neighbour's farm copied by OtherFarm, in visitor mode.
            Assert.Equal(otherId, GameDataManager.GameData.DataId);
        }
    }
}
