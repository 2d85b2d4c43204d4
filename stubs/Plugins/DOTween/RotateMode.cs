// Stand-in for DOTween's RotateMode (DG.Tweening plug-in replaced by a small working copy).
namespace DG.Tweening
{
    public enum RotateMode
    {
        /// <summary>Shortest way, never beyond 360 degrees on an axis.</summary>
        Fast,
        /// <summary>From the start angles to the given angles as written, whole turns included.</summary>
        FastBeyond360
    }
}
