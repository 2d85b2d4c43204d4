/// <summary>
/// Idle is 0 and so the default, and new states belong at the end.
/// </summary>
public enum UIState
{
    Idle,           // 空闲
    Removal,        // 移除
    PopupBuildingMenu, // 弹出建筑菜单
    Sweep,          // 清扫
    OpenStore,      // 打开建筑商店
}
