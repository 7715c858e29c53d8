// Stand-in for the DOTween tween engine (DG.Tweening): float, Vector2, Vector3 and Color tweens,
// advanced every frame by Time.deltaTime through a hidden behaviour; each ends on its end value and
// then calls its OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<T>();
    public delegate void DOSetter<T>(T value);
    public delegate void TweenCallback();

    /// <summary>
    /// Only five eases, where DOTween has many more, such as the sine, cubic and elastic families.
    /// Unset falls to the default branch and acts as OutQuad.
    /// </summary>
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad }

    public class Tweener
    {
        private readonly Action<float> m_Apply;
        private readonly float m_Duration;
        private float m_Elapsed;
        private Ease m_Ease = Ease.OutQuad;
        private TweenCallback m_OnComplete;

        internal Tweener(Action<float> apply, float duration) { m_Apply = apply; m_Duration = duration; }

        public Tweener SetEase(Ease ease) { m_Ease = ease; return this; }
        public Tweener OnComplete(TweenCallback action) { m_OnComplete = action; return this; }
        /// <summary>
        /// Play returns the tween unchanged: here every tween runs as soon as it is added and none
        /// can be paused.
        /// </summary>
        public Tweener Play() { return this; }

        // false once the tween has ended
        internal bool Advance(float deltaTime)
        {
            m_Elapsed += deltaTime;
            float t = m_Duration <= 0 ? 1 : Mathf.Clamp01(m_Elapsed / m_Duration);
            switch (m_Ease)
            {
                case Ease.Linear: break;
                case Ease.InQuad: t = t * t; break;
                case Ease.InOutQuad: t = t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t); break;
                default: t = 1 - (1 - t) * (1 - t); break;
            }
            m_Apply(t);
            if (m_Elapsed < m_Duration) return true;
            if (m_OnComplete != null) m_OnComplete();
            return false;
        }
    }

    public static class DOTween
    {
        private class Driver : MonoBehaviour
        {
            private void Update()
            {
                foreach (Tweener tween in s_Tweens.ToArray())
                    if (!tween.Advance(Time.deltaTime)) s_Tweens.Remove(tween);
            }
        }

        private static readonly List<Tweener> s_Tweens = new List<Tweener>();
        private static Driver s_Driver;

        private static Tweener _Add(Action<float> apply, float duration)
        {
            if (s_Driver == null || !s_Driver.gameObject.activeInHierarchy)
            {
                s_Tweens.Clear();
                s_Driver = new GameObject("[DOTween]").AddComponent<Driver>();
            }
            Tweener tween = new Tweener(apply, duration);
            s_Tweens.Add(tween);
            return tween;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = getter();
            return _Add(t => setter(start + (endValue - start) * t), duration);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            Vector3 start = getter();
            return _Add(t => setter(start + ((Vector3)endValue - start) * t), duration);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            Vector3 start = getter();
            return _Add(t => setter(start + (endValue - start) * t), duration);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            Color s = getter();
            return _Add(t => setter(new Color(s.r + (endValue.r - s.r) * t, s.g + (endValue.g - s.g) * t,
                s.b + (endValue.b - s.b) * t, s.a + (endValue.a - s.a) * t)), duration);
        }
    }
}
