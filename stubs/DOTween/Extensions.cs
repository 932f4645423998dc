// Stand-in for DOTween's extension classes (TweenSettingsExtensions, TweenExtensions, ShortcutExtensions): the settings, controls and shortcuts the code calls.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.m_Ease = ease; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t == null || t.m_Started) return t;
            t.m_Loops = loops == 0 ? 1 : loops < 0 ? -1 : loops;
            t.m_LoopType = loopType;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (t != null) { t.m_UpdateType = updateType; t.m_Unscaled = isIndependentUpdate; }
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.m_OnStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.m_OnPlay = action; return t; }
        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.m_OnPause = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.m_OnComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.m_OnKill = action; return t; }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.m_Active;

        public static bool IsPlaying(this Tween t) => t != null && t.m_Active && t.m_Playing && !t.m_Complete;

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.m_Active || t.m_Parent != null) return;
            if (complete) t.CompleteNow(true);
            t.KillNow();
        }

        public static void Complete(this Tween t)
        {
            if (t != null) t.CompleteNow(true);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t == null || !t.m_Active || !t.m_Playing) return t;
            t.m_Playing = false;
            t.m_PlayPending = false;
            Tween.Fire(t.m_OnPause);
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null || !t.m_Active || t.m_Playing || t.m_Complete) return t;
            t.m_Playing = true;
            t.m_PlayPending = true;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        private static Vector2 Lerp2(Vector2 a, Vector2 b, float t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        private static Vector3 Lerp3(Vector3 a, Vector3 b, float t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        private static Color LerpC(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        private static float LerpF(float a, float b, float t) => a + (b - a) * t;

        /// <summary>
        /// In DOTween, DOAnchorPos, DOLocalMove and DOLocalMoveX take an optional snapping flag.
        /// These stub shortcuts have no such parameter.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => new ValueTweener<Vector2>(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Lerp2, target);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
            => new ValueTweener<Vector2>(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Lerp2, target);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => new ValueTweener<Vector3>(() => target.localPosition, v => target.localPosition = v, endValue, duration, Lerp3, target);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
            => new ValueTweener<float>(() => target.localPosition.x, v => { var p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration, LerpF, target);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => new ValueTweener<Vector3>(() => target.localScale, v => target.localScale = v, endValue, duration, Lerp3, target);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => new ValueTweener<Color>(() => target.color, v => target.color = v, endValue, duration, LerpC, target);

        public static int DOPause(this Component target) => TweenManager.ForTarget(target, t => t.Pause());

        public static int DOComplete(this Component target, bool withCallbacks = false) => TweenManager.ForTarget(target, t => t.CompleteNow(withCallbacks));
    }
}
