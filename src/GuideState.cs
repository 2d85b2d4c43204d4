/// <summary>
/// Numbers each tutorial step so values rise with guide progress, from Idle at 0 to GuideOver at
/// 10000. Most steps come in Pony, Arrow and FingerAnim triples ten apart, as 180, 190 and 200 for
/// the chicken house. Steps squeezed between blocks use smaller offsets: FeedThreeChicksPony is 230
/// + 4 = 234, then 235 and 236, before 240; FeedFactoryGiftModelFingerAnim is 360 + 4 = 364. After
/// HarvestAChickenFeedFingerAnim (450), LevelUpToFour is 455, OpenOrderSystemPony 460, its Arrow
/// 470, ShowOrderDetail 474 and SendOrder 480. Every value is distinct and rises in declaration
/// order.
/// </summary>
public enum GuideState
{
    Idle = 0,
    WelcomePony = 10,
    
    HarvestThreeWheatPony = 20,
    HarvestThreeWheatArrow = HarvestThreeWheatPony + 10,
    HarvestThreeWheatFingerAnim = HarvestThreeWheatArrow + 10,

    LevelUpToTwo = 50,

    BuyThreeFieldPony = 60,
    BuyThreeFieldArrow = BuyThreeFieldPony + 10,
    BuyThreeFieldFingerAnim = BuyThreeFieldArrow + 10,

    PlanThreeCornPony = 90,
    PlanThreeCornArrow = PlanThreeCornPony + 10,
    PlanThreeCornFingerAnim = PlanThreeCornArrow + 10,
    
    DiamondSpeedUpThreeCornPony = 120,
    DiamondSpeedUpThreeCornArrow = DiamondSpeedUpThreeCornPony + 10,
    DiamondSpeedUpThreeCornFingerAnim = DiamondSpeedUpThreeCornArrow + 10,
    
    HarvestThreeCornPony = 150,
    HarvestThreeCornArrow = HarvestThreeCornPony + 10,
    HarvestThreeCornFingerAnim = HarvestThreeCornArrow + 10,
    
    BuyAChickenHousePony = 180,
    BuyAChickenHouseArrow = BuyAChickenHousePony + 10,
    BuyAChickenHouseFingerAnim = BuyAChickenHouseArrow + 10,
    
    BuyThreeChicksPony = 210,
    BuyThreeChicksArrow = BuyThreeChicksPony + 10,
    BuyThreeChicksFingerAnim = BuyThreeChicksArrow + 10,
    
    FeedThreeChicksPony = BuyThreeChicksFingerAnim + 4,
    FeedThreeChicksArrow = FeedThreeChicksPony + 1,
    FeedThreeChicksFingerAnim = FeedThreeChicksArrow + 1,
    
    DiamondSpeedUpThreeChicksProductionPony = 240,
    DiamondSpeedUpThreeChicksProductionArrow = DiamondSpeedUpThreeChicksProductionPony + 10,
    DiamondSpeedUpThreeChicksProductionFingerAnim = DiamondSpeedUpThreeChicksProductionArrow + 10,
    
    HarvestEggsPony = 270,
    HarvestEggsArrow = HarvestEggsPony + 10,
    HarvestEggsFingerAnim = HarvestEggsArrow + 10,

    //最大农司升级到3级
    LevelUpToThree = 300,

    BuyAFeedFactoryPony = 310,
    BuyAFeedFactoryArrow = BuyAFeedFactoryPony + 10,
    BuyAFeedFactoryFingerAnim = BuyAFeedFactoryArrow + 10,
    
    DiamondSpeedUpFeedFactoryPony = 340,
    DiamondSpeedUpFeedFactoryArrow = DiamondSpeedUpFeedFactoryPony + 10,
    DiamondSpeedUpFeedFactoryFingerAnim = DiamondSpeedUpFeedFactoryArrow + 10,
    FeedFactoryGiftModelFingerAnim = DiamondSpeedUpFeedFactoryFingerAnim + 4,

    ProductionAChickenFeedPony = 370,
    ProductionAChickenFeedArrow = ProductionAChickenFeedPony + 10,
    ProductionAChickenFeedFingerAnim = ProductionAChickenFeedArrow + 10,
    
    DiamondSpeedUpAChickenFeedPony = 400,
    DiamondSpeedUpAChickenFeedArrow = DiamondSpeedUpAChickenFeedPony + 10,
    DiamondSpeedUpAChickenFeedFingerAnim = DiamondSpeedUpAChickenFeedArrow + 10,
    
    HarvestAChickenFeedPony = 430,
    HarvestAChickenFeedArrow = HarvestAChickenFeedPony + 10,
    HarvestAChickenFeedFingerAnim = HarvestAChickenFeedArrow + 10,

    //最大农司升级到4级
    LevelUpToFour = HarvestAChickenFeedFingerAnim + 5,

    OpenOrderSystemPony = LevelUpToFour + 5,
    OpenOrderSystemArrow = OpenOrderSystemPony + 10,
    OpenOrderSystemShowOrderDetail = OpenOrderSystemArrow + 4,
    OpenOrderSystemSendOrder = OpenOrderSystemArrow + 10,
    
    GuideOverPony = 9000,
    GuideOver = 10000
};
