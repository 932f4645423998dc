// Stand-in for DOTween's static entry (DG.Tweening.DOTween): Sequence() and the float To() the code calls.
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new ValueTweener<float>(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t, null);
    }
}
