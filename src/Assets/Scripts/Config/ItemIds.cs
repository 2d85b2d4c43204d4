/*
 * Defines the numeric ids of buildings, goods, animals and tokens as constants grouped by
 * category, each category carrying its own TypeId: 1, 2, 3 and 100. Numbering restarts inside each
 * category, so the same number names different things; 1 is ChickenCoop, Corn, Cow and Coin at
 * once, and only the TypeId tells them apart. Goods also provides ready-made id lists by group for
 * membership checks.
 */
using System.Collections.Generic;

namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// 物品id
    /// </summary>
    public class ItemIds
    {
        /// <summary>
        /// 建筑
        /// </summary>
        public class Building
        {
            /// <summary>
            /// Category marker for building ids; a building id is only meaningful together with
            /// this value.
            /// </summary>
            public const int TypeId = 1;
            /// <summary>
            /// Building ids run 0 to 43 without gaps, then jump to Mine at 200 and ChristmasTree at
            /// 300. A loop or array sized to 0 to 43 will not reach those two. Field is also the
            /// key AchievementSceneController reads from BuildingCount.
            /// </summary>
            public const int Field = 0;
            public const int ChickenCoop = 1;
            public const int CowPasture = 2;
            public const int PigPen = 3;
            public const int SheepPasture = 4;
            public const int GoatYard = 5;
            public const int AppleTree = 6;
            public const int OrangeTree = 7;
            public const int BlueberryBush = 8;
            public const int CherryTree = 9;
            public const int RaspberryBush = 10;
            public const int CacaoTree = 11;
            public const int OliveTree = 12;
            public const int LemonTree = 13;
            public const int FeedMill = 14;
            public const int Bakery = 15;
            public const int NoodleFactory = 16;
            public const int Dairy = 17;
            public const int SugarMill = 18;
            public const int BbqGrill = 19;
            public const int LoomFactory = 20;
            public const int PopcornShop = 21;
            public const int Winery = 22;
            public const int CakeRoom = 23;
            public const int JuicePress = 24;
            public const int IceCreamParlor = 25;
            public const int JamFactory = 26;
            public const int CandyFactory = 27;
            public const int SauceFactory = 28;
            public const int Noshery = 29;
            public const int SoupKitchen = 30;
            public const int Silo = 31;
            public const int Barn = 32;
            public const int OrderBoard = 33;
            public const int Post = 34;
            public const int Stall = 35;
            public const int Home = 36;
            public const int IronFence = 37;
            public const int WoodenFence = 38;
            public const int WhiteFence = 39;
            public const int Fence = 40;
            public const int SnowMan = 41;
            public const int LoveChair = 42;
            public const int Carriage = 43;
            /// <summary>
            /// Mine sits outside the 0 to 43 block, so any range check over building ids has to
            /// name it separately, as it does ChristmasTree.
            /// </summary>
            public const int Mine = 200;

            // 圣诞树
            public const int ChristmasTree = 300;
        }

        /// <summary>
        /// 物品
        /// </summary>
        public class Goods
        {
            /// <summary>
            /// Category marker for goods ids; goods numbers overlap building, animal and token
            /// numbers, so checks need this value as well.
            /// </summary>
            public const int TypeId = 2;

            /// <summary>
            /// Crops occupy 0 to 12, Wheat through Lettuce, the same values the Crops list holds.
            /// </summary>
            public const int Wheat = 0;
            public const int Corn = 1;
            public const int Soybean = 2;
            public const int Carrot = 3;
            public const int Sugarcane = 4;
            public const int RedFlower = 5;
            public const int Pumpkin = 6;
            public const int Hop = 7;
            public const int Grape = 8;
            public const int Potato = 9;
            public const int Tomato = 10;
            public const int ChiliPepper = 11;
            public const int Lettuce = 12;

            /// <summary>
            /// Fruits occupy 13 to 20, Apple through Lemon, the values held in the Fruits list.
            /// </summary>
            public const int Apple = 13;
            public const int Orange = 14;
            public const int Blueberry = 15;
            public const int Cherry = 16;
            public const int Raspberry = 17;
            public const int Cacao = 18;
            public const int Olive = 19;
            public const int Lemon = 20;

            /// <summary>
            /// Animal products occupy 21 to 25, Egg through GoatMilk, the values held in
            /// AnimalGoods.
            /// </summary>
            public const int Egg = 21;
            public const int Milk = 22;
            public const int Bacon = 23;
            public const int Wool = 24;
            public const int GoatMilk = 25;

            /// <summary>
            /// Feeds at 26 to 30 open the block from 26 to 108 that FactoryGoods covers, ending at
            /// CornSoup.
            /// </summary>
            public const int ChickenFeed = 26;
            public const int CowFeed = 27;
            public const int PigFeed = 28;
            public const int SheepFeed = 29;
            public const int GoatFeed = 30;

            /// <summary>
            /// Processed goods continue without gaps up to CornSoup at 108. A new product numbered
            /// inside this block would also need a literal entry in FactoryGoods, which does not
            /// read these constants.
            /// </summary>
            public const int Bread = 31;
            public const int CornBread = 32;
            public const int CarrotBread = 33;
            public const int Cookie = 34;
            public const int PumpkinOrangePie = 35;
            public const int CarrotPie = 36;
            public const int ApplePie = 37;
            public const int BlueberryMuffin = 38;
            public const int PotatoPie = 39;

            public const int Noodle = 40;
            public const int Macaroni = 41;
            public const int Cream = 42;
            public const int Butter = 43;
            public const int Yoghourt = 44;
            public const int Cheese = 45;
            public const int BlueberryYoghourt = 46;
            public const int GoatCheese = 47;

            public const int Maltose = 48;
            public const int BrownSugar = 49;
            public const int WhiteSugar = 50;
            public const int Syrup = 51;

            public const int BaconAndEggs = 52;
            public const int EggBagel = 53;
            public const int CarrotPankie = 54;
            public const int MilkCorn = 55;
            public const int TomatoAndChips = 56;
            public const int BakedPotato = 57;
            public const int Hamburger = 58;

            public const int Sweater = 59;
            public const int RedGlove = 60;
            public const int RedSweater = 61;
            public const int RedHat = 62;
            public const int Blanket = 63;
            public const int RedScarf = 64;

            public const int CreamPopcorn = 65;
            public const int ButteredPopcorn = 66;
            public const int SyrupPopcorn = 67;
            public const int ChocolatePopcorn = 68;
            public const int ChiliPopcorn = 69;

            public const int Beer = 70;
            public const int MaltLiquor = 71;
            public const int Wine = 72;
            public const int CherryWine = 73;
            public const int Champagne = 74;

            public const int CarrotCake = 75;
            public const int CreamCake = 76;
            public const int CheeseCake = 77;
            public const int CheeryCake = 78;
            public const int ChocolateCake = 79;

            public const int CornJuice = 80;
            public const int AppleJuice = 81;
            public const int OrangeJuice = 82;
            public const int BlueberryJuice = 83;
            public const int CheeryJuice = 84;
            public const int MixedJuice = 85;

            public const int VanillaIceCream = 86;
            public const int OrangeIceCream = 87;
            public const int BlueberryIceCream = 88;
            public const int CheeryPopsicle = 89;
            public const int ChocolateIceCream = 90;

            public const int AppleJam = 91;
            public const int OrangeJam = 92;
            public const int CherryJam = 93;
            public const int BerryJam = 94;
            public const int TomatoJam = 95;

            public const int Lollipop = 96;
            public const int Toffee = 97;
            public const int MilkCandy = 98;
            public const int Chocolate = 99;

            public const int SoySauce = 100;
            public const int OliveOil = 101;
            public const int MacaroniCheese = 102;
            public const int VegetableSalad = 103;
            public const int BaconSandwich = 104;
            public const int RaspberryMilkshake = 105;

            public const int FreshSoup = 106;
            public const int PumpkinSoup = 107;
            public const int CornSoup = 108;
            //工具
            public const int Axe = 109;            //斧头
            public const int Saw = 110;            //锯
            public const int Shovel = 111;         //铲子
            public const int Dynamite = 112;       //炸药
            public const int TntBarrel = 113;      //炸药桶

            /// <summary>
            /// Ids 109 to 122 split into ClearTools (109 to 113), UpgradeTools (114 to 119) and
            /// ReclaimTools (120 to 122). Those lists name the constants, so renumbering one here
            /// carries over to its list.
            /// </summary>
            public const int Plank = 114;          //木板
            public const int Bolt = 115;           //螺栓
            public const int Adhesive = 116;       //胶水
            public const int Brick = 117;          //砖
            public const int Screw = 118;          //螺丝
            public const int Paint = 119;          //油漆

            public const int LandDeed = 120;       //土地证
            public const int Mallet = 121;         //铁锤
            public const int MarkerStake = 122;    //木桩

            /// <summary>
            /// Ores jump to 200 to 203, and no goods constant here uses 123 to 199; MineGoods lists
            /// these four by name.
            /// </summary>
            public const int GoldOre = 200;
            public const int SilverOre = 201;
            public const int CopperOre = 202;
            public const int EmeraldOre = 203;



            /// <summary>
            /// Holds the literals 26 to 108, 83 entries matching ChickenFeed through CornSoup.
            /// Unlike the tool and ore lists it does not reference the constants, so renumbering a
            /// constant leaves it unchanged. static readonly fixes only the reference: Add or
            /// Remove on any of these lists changes them for every reader in the process, and
            /// Contains is a linear scan over the entries.
            /// </summary>
            public static readonly List<int> FactoryGoods = new List<int>
        {
            26, // 饲料 - 鸡
            27, // 饲料 - 牛
            28, // 饲料 - 猪
            29, // 饲料 - 羊
            30, // 饲料 - 山羊
            31, // 面包
            32, // 玉米面包
            33, // 胡萝卜面包
            34, // 曲奇
            35, // 南瓜橙子派
            36, // 胡萝卜派
            37, // 苹果派
            38, // 蓝莓马芬
            39, // 土豆派
            40, // 面条
            41, // 通心粉
            42, // 奶油
            43, // 黄油
            44, // 酸奶
            45, // 奶酪
            46, // 蓝莓酸奶
            47, // 山羊奶酪
            48, // 麦芽糖
            49, // 红糖
            50, // 白糖
            51, // 糖浆
            52, // 培根鸡蛋
            53, // 蛋贝果
            54, // 胡萝卜咸饼
            55, // 牛奶玉米粥
            56, // 蕃茄薯片
            57, // 土豆泥
            58, // 炭烤汉堡
            59, // 毛衣
            60, // 红色手套
            61, // 红色毛衣
            62, // 红帽子
            63, // 围毯
            64, // 红色围巾
            65, // 奶油爆米花
            66, // 黄油爆米花
            67, // 糖浆爆米花
            68, // 巧克力爆米花
            69, // 辣椒爆米花
            70, // 啤酒
            71, // 麦芽酒
            72, // 红酒
            73, // 樱桃红酒
            74, // 香槟
            75, // 胡萝卜蛋糕
            76, // 奶油蛋糕
            77, // 奶油芝士蛋糕
            78, // 樱桃蛋糕
            79, // 巧克力蛋糕
            80, // 玉米汁
            81, // 苹果汁
            82, // 橙汁
            83, // 蓝莓汁
            84, // 樱桃汁
            85, // 混合果汁
            86, // 香草冰淇淋
            87, // 橙子冰淇淋
            88, // 蓝莓冰淇淋
            89, // 樱桃冰棒
            90, // 巧克力冰淇淋
            91, // 苹果酱
            92, // 橙子果酱
            93, // 樱桃果酱
            94, // 混合果酱
            95, // 番茄酱
            96, // 棒棒糖
            97, // 太妃糖
            98, // 牛奶糖
            99, // 巧克力
            100, // 酱油
            101, // 橄榄油
            102, // 蔬果通心粉
            103, // 蔬菜色拉
            104, // 培根三明治
            105, // 覆盆子奶昔
            106, // 鸡汤
            107, // 南瓜汤
            108 // 玉米浓汤
        };

            /// <summary>
            /// Literal crop ids 0 to 12, the same values as Wheat through Lettuce.
            /// </summary>
            public static readonly List<int> Crops = new List<int>
        {
            0,
            1,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10,
            11,
            12
        };

            /// <summary>
            /// Literals 13 to 20, the same values as Apple through Lemon, so renumbering those
            /// constants leaves this list unchanged.
            /// </summary>
            public static readonly List<int> Fruits = new List<int>
        {
            13,
            14,
            15,
            16,
            17,
            18,
            19,
            20
        };

            /// <summary>
            /// Literals 21 to 25, the same values as Egg through GoatMilk, written out rather than
            /// referencing the constants.
            /// </summary>
            public static readonly List<int> AnimalGoods = new List<int>
        {
            21,
            22,
            23,
            24,
            25
        };

            /// <summary>
            /// 清除工具
            /// </summary>
            public static readonly List<int> ClearTools = new List<int>
            {
                Axe,
                Saw,
                Shovel,
                Dynamite,
                TntBarrel,
            };

            /// <summary>
            /// 改造工具
            /// </summary>
            public static readonly List<int> UpgradeTools = new List<int>
            {
                Plank,
                Bolt,
                Adhesive,
                Brick,
                Screw,
                Paint,
            };

            /// <summary>
            /// 收回地产工具
            /// </summary>
            public static readonly List<int> ReclaimTools = new List<int>
            {
                LandDeed,
                Mallet,
                MarkerStake,
            };
            /// <summary>
            /// 矿产
            /// </summary>
            public static readonly List<int> MineGoods = new List<int>
            {
                GoldOre,
                SilverOre,
                CopperOre,
                EmeraldOre,
            };
        }

        /// <summary>
        /// 动物
        /// </summary>
        public class Animal
        {
            /// <summary>
            /// Animal ids 0 to 4 fall under TypeId 3 and collide with crop ids 0 to 4, so only the
            /// TypeId separates Chicken from Wheat.
            /// </summary>
            public const int TypeId = 3;
            public const int Chicken = 0;
            public const int Cow = 1;
            public const int Pig = 2;
            public const int Sheep = 3;
            public const int Goat = 4;
        }

        /// <summary>
        /// 代币
        /// </summary>
        public class Token
        {
            /// <summary>
            /// Token ids start at 1 rather than 0, and this category's TypeId of 100 breaks the 1,
            /// 2, 3 sequence of the others.
            /// </summary>
            public const int TypeId = 100;
            public const int Coin = 1;
            public const int Diamonds = 2;
            public const int Exp = 3;
        }
    }
}
