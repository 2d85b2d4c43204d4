namespace Assets.Farm.Scripts.Controller
{
    /// <summary>
    /// 矿场状态
    /// </summary>
    public enum MineState
    {
        /// <summary>
        /// Idle is 0, so an unset MineState reads as Idle.
        /// </summary>
        Idle,
        Mining,           //开采
        UnderConstruction,//建造中
    }
}
