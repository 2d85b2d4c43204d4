// Stand-in for DOTween's Ease (DG.Tweening plug-in replaced by a small working copy).
namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutQuad,
        InQuart,
        InBack,
        OutBack
    }
}
