// Stand-in for DOTween's TweenCallback (DG.Tweening plug-in replaced by a small working copy).
namespace DG.Tweening
{
    public delegate void TweenCallback();
}
