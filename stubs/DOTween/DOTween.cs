// Stand-in for DOTween (DG.Tweening), for the game's code only.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only two of DOTween's ease types exist here; Apply gives any other value the OutQuad curve.
    /// </summary>
    public enum Ease { OutQuad, OutBack }

    /// <summary>
    /// Plays at once and advances on the player loop (Engine.OnTimers) by Time.deltaTime. Starts from the target's
    /// value at its first update unless From gave one. Dropped when its target is destroyed.
    /// </summary>
    public class Tween
    {
        internal UnityEngine.Object Target;
        internal Func<float[]> Get;
        internal Action<float[]> Set;
        internal float[] Start, End;
        internal float Duration, Elapsed;
        internal int Loops = 1, LoopsDone;
        internal Ease Ease = Ease.OutQuad;
        internal TweenCallback Complete;

        /// <summary>
        /// Unlike DOTween's Kill(bool complete = false), this takes no argument, so it can't finish
        /// the tween or call OnComplete.
        /// </summary>
        public void Kill() => DOTween.Tweens.Remove(this);

        internal void Apply(float p)
        {
            Start ??= Get();
            float e = Ease switch
            {
                Ease.OutBack => (p - 1) * (p - 1) * (2.70158f * (p - 1) + 1.70158f) + 1,
                _ => p * (2 - p)
            };
            var v = new float[End.Length];
            for (int i = 0; i < v.Length; i++) v[i] = Start[i] + (End[i] - Start[i]) * e;
            Set(v);
        }
    }

    public class Tweener : Tween
    {
        public Tweener From(float fromValue) => From(new[] { fromValue });
        public Tweener From(Vector2 fromValue) => From(new[] { fromValue.x, fromValue.y });

        private Tweener From(float[] values)
        {
            Start = values;
            Set(values);
            return this;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Tweens = new List<Tween>();

        static DOTween()
        {
            Stubs.Engine.OnTimers += Update;
            Stubs.Engine.OnReset += Tweens.Clear;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Make(null, () => new[] { getter() }, v => setter(v[0]), duration, endValue);

        internal static Tweener Make(UnityEngine.Object target, Func<float[]> get, Action<float[]> set, float duration, params float[] end)
        {
            var tween = new Tweener { Target = target, Get = get, Set = set, End = end, Duration = duration };
            Tweens.Add(tween);
            return tween;
        }

        private static void Update()
        {
            foreach (var t in Tweens.ToArray())
            {
                if (!Tweens.Contains(t)) continue;
                if ((object)t.Target != null && t.Target == null)
                {
                    Tweens.Remove(t);
                    continue;
                }
                try
                {
                    t.Elapsed += Time.deltaTime;
                    bool done = t.Elapsed >= t.Duration;
                    if (done && (t.Loops < 0 || ++t.LoopsDone < t.Loops))
                    {
                        t.Elapsed = t.Duration > 0 ? t.Elapsed - t.Duration : 0;
                        done = false;
                    }
                    t.Apply(done || t.Duration <= 0 ? 1f : t.Elapsed / t.Duration);
                    if (!done) continue;
                    Tweens.Remove(t);
                    t.Complete?.Invoke();
                }
                catch (Exception e)
                {
                    Tweens.Remove(t);
                    Debug.LogException(e);
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.Ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.Loops = loops; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.Complete = action; return t; }
        public static T Play<T>(this T t) where T : Tween => t;
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            DOTween.Make(target, () => new[] { target.fillAmount }, v => target.fillAmount = v[0], duration, endValue);

        public static Tweener DOColor(this Image target, Color endValue, float duration) =>
            DOTween.Make(target, () => new[] { target.color.r, target.color.g, target.color.b, target.color.a },
                v => target.color = new Color(v[0], v[1], v[2], v[3]), duration, endValue.r, endValue.g, endValue.b, endValue.a);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Make(target, () => new[] { target.alpha }, v => target.alpha = v[0], duration, endValue);

        public static Tweener DOFade(this Text target, float endValue, float duration) =>
            DOTween.Make(target, () => new[] { target.color.a }, v =>
            {
                var c = target.color;
                c.a = v[0];
                target.color = c;
            }, duration, endValue);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.Make(target, () => new[] { target.anchoredPosition.x, target.anchoredPosition.y },
                v => target.anchoredPosition = new Vector2(v[0], v[1]), duration, endValue.x, endValue.y);

        /// <summary>Writes endValue over the text's old characters, left to right; ends at exactly endValue.</summary>
        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            string old = "";
            return DOTween.Make(target, () => { old = target.text ?? ""; return new[] { 0f }; }, v =>
            {
                int n = Math.Clamp((int)Math.Round(v[0] * endValue.Length), 0, endValue.Length);
                target.text = v[0] >= 1f ? endValue : endValue.Substring(0, n) + (old.Length > n ? old.Substring(n) : "");
            }, duration, 1f);
        }
    }
}
