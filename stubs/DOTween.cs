// Stand-in for the DOTween library (DG.Tweening): the Transform shortcuts the scripts call, tweens
// advanced by the stand-in's frame loop that end exactly on their end value and stop with their
// target.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutBack, OutElastic }

    public class Tween
    {
        internal Transform m_target;
        internal Action<float> m_apply;
        internal float m_duration;
        internal float m_elapsed;
        /// <summary>
        /// Starts as Linear in this stub, while DOTween gives a new tween its default ease, which
        /// is OutQuad unless changed in its settings.
        /// </summary>
        internal Ease m_ease = Ease.Linear;

        public Tween SetEase(Ease ease)
        {
            m_ease = ease;
            return this;
        }

        internal float Eased(float t)
        {
            switch (m_ease)
            {
                case Ease.OutBack:
                    const float overshoot = 1.70158f;
                    var u = t - 1f;
                    return 1f + (overshoot + 1f) * u * u * u + overshoot * u * u;
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                default:
                    return t;
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();

        internal static Tween Start(Transform target, float duration, Action<float> apply)
        {
            var tween = new Tween { m_target = target, m_duration = duration, m_apply = apply };
            s_tweens.Add(tween);
            return tween;
        }

        internal static void Advance(float deltaTime)
        {
            foreach (var tween in s_tweens.ToArray())
            {
                if (tween.m_target == null)
                {
                    s_tweens.Remove(tween);
                    continue;
                }
                tween.m_elapsed += deltaTime;
                var t = tween.m_duration <= 0f ? 1f : Math.Min(1f, tween.m_elapsed / tween.m_duration);
                // The last step lands exactly on the end value.
                tween.m_apply(t >= 1f ? 1f : tween.Eased(t));
                if (t >= 1f) s_tweens.Remove(tween);
            }
        }

        internal static void Clear() => s_tweens.Clear();
    }

    public static class ShortcutExtensions
    {
        public static Tween DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var start = target.localScale;
            return DOTween.Start(target, duration, k => target.localScale = start + (endValue - start) * k);
        }

        public static Tween DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            var start = target.localPosition.y;
            return DOTween.Start(target, duration, k =>
            {
                var p = target.localPosition;
                p.y = start + (endValue - start) * k;
                target.localPosition = p;
            });
        }
    }
}
