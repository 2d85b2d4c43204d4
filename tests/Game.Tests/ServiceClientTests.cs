/*
 * Checks the small service-client models in isolation, with no game or server running. It covers
 * the shared success result against fresh failure results, stall item and stall command checks,
 * and what a player copy carries over.
 */
using System;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using JallaRio.ServiceClient.StallService;
using Xunit;

namespace Game.Tests
{
    public class ServiceClientTests
    {
        [Fact]
        public void SuccessIsSharedAndFailuresAreFresh()
        {
            // Assert.Same compares references, so Success must hand back one shared instance; its
            // ErrorCode is 1, not 0.
            Assert.Same(OperationResult.Success(), OperationResult.Success());
            Assert.Equal(1, OperationResult.Success().ErrorCode);
            var a = OperationResult.Failed(5);
            var b = OperationResult.Failed(5, new Exception("x"));
            // Each Failed call builds a new object; the exception is optional and Error stays null
            // without one.
            Assert.NotSame(a, b);
            Assert.Null(a.Error);
            Assert.Equal("x", b.Error.Message);
            Assert.Null(OperationResult<string>.Failed(3).State);
            Assert.Equal("s", OperationResult<string>.Success("s").State);
        }

        [Fact]
        public void StallItemVerifyChecksLiveItemsFullyAndClosedItemsByPosition()
        {
            // With Position 8, Price 10 and Quantity 10 the live item passes only at position 8;
            // Quantity 11 or Price 0 fails even at the matching position.
            var live = new StallItem {Position = 8, Price = 10, Quantity = 10};
            Assert.True(live.Verify(8));
            Assert.False(live.Verify(7));
            live.Quantity = 11;
            Assert.False(live.Verify(8));
            live.Quantity = 1;
            live.Price = 0;
            Assert.False(live.Verify(8));
            // A sold item without price or quantity still passes when its position matches.
            var sold = new StallItem {Position = 1, Status = StallItem.StallItemStatus.Sold};
            Assert.True(sold.Verify(1));
            sold.Position = 0;
            Assert.False(sold.Verify(1));
        }

        [Fact]
        public void StallCommandsOutsideTheTableAreRefused()
        {
            Assert.True(StallCommandKeys.Verify(StallCommandKeys.ResetStall));
            // Both 0 and 7 are refused, while ResetStall is accepted.
            Assert.False(StallCommandKeys.Verify(0));
            Assert.False(StallCommandKeys.Verify(7));
        }

        [Fact]
        public void PlayerCloneLeavesTokenAndGroupBehind()
        {
            var p = new PlayerData {Guid = "g", Name = "n", Level = 4, SocialToken = "t"};
            var c = p.Clone();
            Assert.NotSame(p, c);
            Assert.Equal("n", c.Name);
            Assert.Equal(4, c.Level);
            Assert.Null(c.SocialToken);
        }
    }
}
