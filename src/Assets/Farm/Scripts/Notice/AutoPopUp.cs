/*
 * Ways a notice pops up: every launch, once only, or never.
 */
namespace Assets.Farm.Scripts.Notice
{
    //公告弹窗方式
    public enum AutoPopUp
    {
        EveryLaunch,
        OnlyOnce,
        NotPopup
    }
}
