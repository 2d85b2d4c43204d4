/*
 * Integration tests that drive the game's Gateway calls and socket clients against a locally
 * started test server, one scenario per test. xUnit builds a new instance for each test, so the
 * constructor and Dispose give every test a fresh engine and server of its own. Callback-style
 * calls are made blocking by storing the callback's argument and pumping TestGame.RunUntil until
 * it is non-null, with a limit of 20 and a label naming what is awaited. Every test logs in as a
 * guest first, and each socket client runs one Player.Frame before Connect.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts.Data;
using BarnStory.ProtoData;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.ChatService;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using Xunit;
using StallItem = JallaRio.ServiceClient.StallService.StallItem;

namespace Game.Tests
{
    /// <summary>
    /// The game's Gateway and socket clients against the game-server stand-in.
    /// </summary>
    public class ServerTests : IDisposable
    {
        public ServerTests()
        {
            // The engine is reset before the server starts, so the server runs against the fresh
            // engine state.
            TestGame.FreshEngine();
            TestGame.StartServer();
        }

        public void Dispose()
        {
            // Stopping here lets the next test's constructor start its own server rather than meet
            // one that is still running.
            TestGame.StopServer();
        }

        /// <summary>
        /// Fails the test unless ErrorCode is 1, the value these tests treat as success. It then
        /// stores the returned player data in GameDataManager.MyPlayerData before handing back the
        /// login state.
        /// </summary>
        private static LoginResponse LoginAsGuest()
        {
            OperationResult<LoginResponse> result = null;
            Gateway.LoginAsGuest(r => result = r);
            TestGame.RunUntil(() => result != null, 20, "the login");
            Assert.Equal(1, result.ErrorCode);
            GameDataManager.MyPlayerData = result.State.PlayerData;
            return result.State;
        }

        /// <summary>
        /// The class constraint lets null mean "no answer yet". A callback that delivered null
        /// would keep the wait running until RunUntil's limit.
        /// </summary>
        private static T Wait<T>(Action<Action<T>> call, string what) where T : class
        {
            T answer = null;
            call(a => answer = a);
            TestGame.RunUntil(() => answer != null, 20, what);
            return answer;
        }

        [Fact]
        public void GuestLoginFindsTheSamePlayerAgainAndRoutesToTheChatServer()
        {
            LoginResponse first = LoginAsGuest();
            Assert.False(string.IsNullOrEmpty(first.PlayerData.Guid));
            // A second guest login must return the same Guid, so the server has to recognise the
            // returning guest rather than create a new player.
            LoginResponse second = LoginAsGuest();
            Assert.Equal(first.PlayerData.Guid, second.PlayerData.Guid);

            var route = Wait<OperationResult<LoadBalanceResponse>>(cb => Gateway.RouteToServer("chatserver", cb), "the route");
            Assert.Equal(1, route.ErrorCode);
            Assert.Equal(TestGame.Server.Addresses.ChatPort, route.State.Port);
        }

        [Fact]
        public void SaveUploadedIsDownloadedAgain()
        {
            LoginResponse login = LoginAsGuest();
            // The download callback takes two arguments, so they are packed into a Tuple to fit
            // Wait's single-argument callback. Before any upload, the GameData part is expected to
            // be null.
            var missing = Wait<Tuple<OperationResult, GameData>>(cb => Gateway.DownloadMapData((or, d) => cb(Tuple.Create(or, d))), "the first download");
            Assert.Null(missing.Item2);

            // Money 1234 and Level 3 are the values checked after the round trip.
            var data = new GameData {DataId = login.PlayerData.Guid, Money = 1234, Level = 3};
            var upload = Wait<OperationResult>(cb => Gateway.UploadMapData(data, cb), "the upload");
            Assert.Equal(1, upload.ErrorCode);
            var download = Wait<Tuple<OperationResult, GameData>>(cb => Gateway.DownloadMapData((or, d) => cb(Tuple.Create(or, d))), "the download");
            Assert.Equal(1, download.Item1.ErrorCode);
            Assert.Equal(1234, download.Item2.Money);
            Assert.Equal(3, download.Item2.Level);
        }

        /// <summary>
        /// Builds a separate ChatClient on its own GameObject to act as a second player, bypassing
        /// Gateway. Its Setup numbers are passed through unchanged.
        /// </summary>
        private static ChatClient Connect(string name, LoadBalanceResponse route)
        {
            var client = new GameObject(name).AddComponent<ChatClient>();
            client.Setup(route.Host, route.Port, 30, 15, 300);
            Player.Frame(0.02f);
            client.Connect();
            TestGame.RunUntil(() => client.IsConnected, 20, name + " to connect");
            return client;
        }

        [Fact]
        public void WorldChatMessageReachesTheOtherPlayer()
        {
            LoginResponse me = LoginAsGuest();
            var route = Wait<OperationResult<LoadBalanceResponse>>(cb => Gateway.RouteToServer("chatserver", cb), "the route").State;
            var mine = new GameObject("[ChatClient]").AddComponent<ChatClient>();
            // The game's own client is configured and connected through Gateway, unlike the raw
            // client made by Connect.
            Gateway.SetupChatClient(mine, route.Host, route.Port);
            Player.Frame(0.02f);
            Gateway.ChatClientConnect();
            TestGame.RunUntil(() => mine.IsConnected, 20, "the game's chat client");
            Assert.Equal(1, Wait<Response>(cb => Gateway.LoginToChat(true, 0, cb), "the chat login").ErrorCode);

            // Another player on its own client.
            var other = Connect("Other", route);
            var received = new List<MessagePackage>();
            // Only command 2 pushes are collected and read as MessagePackage. Any other command is
            // ignored.
            other.DataReceived += (cmd, payload) =>
            {
                if (cmd == 2) received.Add(payload.Deserialize<MessagePackage>());
            };
            Response otherLogin = null;
            string otherId = TestGame.NewPlayer("other-device");
            // The second player logs in with a raw command 1 request, using an id that
            // TestGame.NewPlayer registers for another device.
            other.Send(1, new LoginToChatRequest {ServiceVersion = 2, PlayerId = otherId, PlayerName = "Other"}, d => otherLogin = d.Deserialize<Response>());
            TestGame.RunUntil(() => otherLogin != null, 20, "the other chat login");
            Assert.Equal(1, otherLogin.ErrorCode);

            ChatResponse sent = Wait<ChatResponse>(cb => Gateway.ChatMessageToWorld("hello farm", cb), "the send");
            Assert.Equal(1, sent.ErrorCode);
            TestGame.RunUntil(() => received.Count > 0, 20, "the message to arrive");
            Assert.Equal("hello farm", received[0].Message);
            // The pushed message must carry the Guid from my guest login as its sender.
            Assert.Equal(me.PlayerData.Guid, received[0].FromPlayerId);
        }

        [Fact]
        public void StallItemIsBoughtFromAnotherPlayersStall()
        {
            LoginResponse me = LoginAsGuest();
            // StallBasketCount 6 in the game data matches the seller's CellCount of 6.
            GameDataManager.SetGameData(new GameData {DataId = me.PlayerData.Guid, StallBasketCount = 6});
            var route = Wait<OperationResult<LoadBalanceResponse>>(cb => Gateway.RouteToServer("stallserver", cb), "the route").State;

            // The seller puts three eggs at 30 coins in its first cell.
            string sellerId = TestGame.NewPlayer("seller-device");
            var seller = new GameObject("Seller").AddComponent<StallClient>();
            seller.Setup(route.Host, route.Port, 30, 5, 15);
            // A client reads the clock in its Update: let it run once before it starts connecting.
            Player.Frame(0.02f);
            seller.Connect();
            TestGame.RunUntil(() => seller.IsConnected, 20, "the seller to connect");
            var pushes = new List<byte>();
            // Records the command byte of every push the seller receives, so the sale notification
            // (command 6) can be awaited later.
            seller.DataReceived += (cmd, payload) => pushes.Add(cmd);
            byte[] entered = null;
            // GuestId equal to MasterId means the seller enters its own stall.
            seller.Send(1, new EnterStallRequest {GuestId = sellerId, MasterId = sellerId, CellCount = 6}, d => entered = d);
            TestGame.RunUntil(() => entered != null, 20, "the seller to enter");
            byte[] added = null;
            // Command 3 places 3 of item 21 at position 1 for 30 coins each.
            seller.Send(3, new AddItemRequest {Position = 1, ItemId = 21, Quantity = 3, Price = 30}, d => added = d);
            TestGame.RunUntil(() => added != null, 20, "the item to be added");
            Assert.Equal(1, added.Deserialize<Response>().ErrorCode);

            // The game enters that stall and buys the item it shows.
            var mine = new GameObject("[StallClient]").AddComponent<StallClient>();
            Gateway.SetupStallClient(mine, route.Host, route.Port);
            Player.Frame(0.02f);
            Gateway.StallClientConnect();
            TestGame.RunUntil(() => mine.IsConnected, 20, "the game's stall client");
            // Entering by the seller's id must show exactly one item at position 1, and that item
            // must be item 21.
            var stall = Wait<JallaRio.ServiceClient.StallService.Responses.EnterStallSocketResponse>(cb => Gateway.EnterStall(sellerId, cb), "entering the stall");
            Assert.Equal(1, stall.ErrorCode);
            StallItem item = Assert.Single(stall.Stall.Items, i => i.Position == 1);
            Assert.Equal(21, item.ItemId);

            BuyItemResponse bought = Wait<BuyItemResponse>(cb => Gateway.BuyItemFromStall(item, cb), "the purchase");
            Assert.Equal(1, bought.ErrorCode);
            // A quantity of 3 means the whole lot of three eggs was bought in one purchase.
            Assert.Equal(3, bought.Quantity);
            TestGame.RunUntil(() => pushes.Contains(6), 20, "the seller to hear of the sale");
            // A second buyer finds it gone.
            Assert.NotEqual(1, Wait<BuyItemResponse>(cb => Gateway.BuyItemFromStall(item, cb), "the second purchase").ErrorCode);
        }
    }
}
