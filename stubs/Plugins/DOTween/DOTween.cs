// Stand-in for DOTween's DOTween class (DG.Tweening plug-in replaced by a small working copy).
namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>A new empty sequence; it starts playing on the next tween update.</summary>
        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            TweenManager.Add(sequence);
            return sequence;
        }
    }
}
