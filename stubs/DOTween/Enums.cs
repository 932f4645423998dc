// Stand-in for DOTween's enums and callback delegate (DG.Tweening): only the values the code uses.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only five eases in this stub. DOTween's Ease has many more, such as InSine and OutBack.
    /// </summary>
    public enum Ease { Linear, OutSine, OutQuad, OutQuint, InOutCirc }

    public enum LoopType { Restart, Yoyo }

    public enum UpdateType { Normal, Late, Fixed }

    internal static class EaseMath
    {
        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.OutSine: return (float)System.Math.Sin(t * System.Math.PI / 2);
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.OutQuint: { float u = 1f - t; return 1f - u * u * u * u * u; }
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? (1f - (float)System.Math.Sqrt(1f - 4f * t * t)) / 2f
                        : ((float)System.Math.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t)) + 1f) / 2f;
                default: return t;
            }
        }
    }
}
