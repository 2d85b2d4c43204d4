using System.IO;
using System.Linq;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Xunit;

namespace Game.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ShippedWorkbookLoadsIntoTheTables()
        {
            TestGame.FreshEngine();
            Assert.True(TestGame.LoadConfig());
            Assert.True(ConfigModel.IsLoaded);

            // Material cells "id|amount": Cookie needs 0x2, 21x1 and 49x1.
            var cookie = ConfigModel.GoodsConfigs[34].Materials;
            Assert.Equal(new[] {0, 21, 49}, cookie.Select(m => m.Id));
            Assert.Equal(new[] {2, 1, 1}, cookie.Select(m => m.Amount));
            // Rows sharing a treasure id form one table whose ProbSum is their total.
            foreach (var table in ConfigModel.TreasureConfigs.Values)
            {
                Assert.Equal(100, table.ProbSum);
                Assert.Equal(table.ProbSum, table.List.Sum(t => t.Prob));
            }
            Assert.Equal("ChickenCoop", ConfigModel.BuildingConfigs[1].Name);
            Assert.True(ConfigModel.RouletteConfigs.Count == 12);
        }

        [Fact]
        public void WorkbookWithoutARequiredSheetIsRefused()
        {
            TestGame.FreshEngine();
            string text = File.ReadAllText(TestGame.ConfigPath);
            string withoutMine = text.Replace("#Mine", "#NotMine");
            Assert.False(ConfigModel.LoadConfig(withoutMine));
            Assert.False(ConfigModel.IsLoaded);
            Assert.False(ConfigModel.LoadConfig(string.Empty));
        }

        [Fact]
        public void CapacityAndLevelRulesReadTheTables()
        {
            TestGame.FreshEngine();
            Assert.True(TestGame.LoadConfig());
            GameDataManager.MyPlayerData = new JallaRio.ServiceClient.Models.PlayerData {Guid = "p1"};
            GameDataManager.SetGameData(new GameData {DataId = "p1", SiloLevel = 2, BarnLevel = 0});
            Assert.Equal(100, ValuesManager.GetCapacity(true));
            Assert.Equal(50, ValuesManager.GetCapacity(false));

            Assert.Equal(3, ValuesManager.GetLevelExp(1));
            // Past the end of the Level sheet the last row holds.
            int last = ConfigModel.LevelExp.Last().Exp;
            Assert.Equal(last, ValuesManager.GetLevelExp(400));

            // A building's price follows its fee list by the count owned, then stays at the last fee.
            Assert.Equal(new[] {100, 500, 1500, 1500}, new[] {0, 1, 2, 5}.Select(n => ValuesManager.GetBuildingPrice(1, n)));
        }
    }
}
