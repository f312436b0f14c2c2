// Plain stand-in for DOTween (DG.Tweening), not the real library: a small tween engine stepped
// only by the player loop (UnityEngine.Engine.OnTweenStep) and cleared by Engine.OnReset.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        Fast
    }

    public enum Ease
    {
        Linear,
        OutQuad, InOutQuad,
        OutCubic,
        OutBack, InOutBack,
        InOutElastic
    }

    /// <summary>
    /// Time model: a tween's time counts from its creation; it waits its delay, then plays its
    /// duration once per loop. Nested tweens are driven by their sequence's time instead.
    /// </summary>
    public abstract class Tween
    {
        private const double Eps = 1e-4;

        internal object target;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal Sequence parent;
        internal float at;
        internal bool active = true;
        internal bool started;
        internal bool completed;
        internal double time;
        private int lastLoop;

        internal Tween()
        {
            TweenManager.Add(this);
        }

        internal float Full { get { return delay + duration * Math.Max(loops, 1); } }

        public bool IsPlaying()
        {
            return active && !completed;
        }

        /// <summary>complete: first jumps to the end and runs OnComplete (not for infinite loops).
        /// Tweens inside a sequence are controlled by it and ignore this.</summary>
        public void Kill(bool complete = false)
        {
            if (!active || parent != null)
            {
                return;
            }
            if (complete && loops >= 0)
            {
                Goto(Full);
            }
            active = false;
            TweenManager.Remove(this);
        }

        internal abstract void Render(float fraction);

        internal void Goto(double t)
        {
            double local = t - delay;
            if (local < 0)
            {
                if (started)
                {
                    Render(0f);
                }
                completed = false;
                return;
            }
            bool done = duration <= 0f || loops >= 0 && local >= duration * loops - Eps;
            int loop = done ? Math.Max(loops, 1) - 1 : (int)(local / duration);
            if (loop > lastLoop && started)
            {
                Render(Fraction(lastLoop, 1.0));
            }
            lastLoop = loop;
            Render(Fraction(loop, done ? 1.0 : Math.Min(1.0, local / duration - loop)));
            if (!done)
            {
                completed = false;
            }
            else if (!completed)
            {
                completed = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        private float Fraction(int loop, double position)
        {
            return (float)(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1.0 - position : position);
        }

        internal static float EaseCurve(Ease ease, float t)
        {
            if (t <= 0f || t >= 1f || ease == Ease.Linear)
            {
                return ease == Ease.Linear ? t : t <= 0f ? 0f : 1f;
            }
            switch (ease)
            {
                case Ease.OutQuad:
                case Ease.OutCubic:
                case Ease.OutBack:
                    return 1f - In(ease, 1f - t);
                default:
                    return t < 0.5f ? In(ease, 2f * t) / 2f : 1f - In(ease, 2f - 2f * t) / 2f;
            }
        }

        /// <summary>The ease's In curve, for 0 &lt; t &lt; 1.</summary>
        private static float In(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutQuad:
                case Ease.InOutQuad:
                    return t * t;
                case Ease.OutCubic:
                    return t * t * t;
                case Ease.OutBack:
                case Ease.InOutBack:
                    // Both halves of InOutBack reuse this plain 1.70158 overshoot. DOTween scales
                    // it by 1.525 for InOutBack, so the overshoot here is smaller.
                    return t * t * (2.70158f * t - 1.70158f);
                default:
                    return -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * 2 * Math.PI / 3));
            }
        }
    }

    /// <summary>A single value tween. The start value is read when it starts (after its delay).</summary>
    public class Tweener : Tween
    {
        private readonly Func<Action<float>> begin;
        private Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            ease = Ease.OutQuad;
        }

        internal override void Render(float fraction)
        {
            if (!started)
            {
                started = true;
                apply = begin();
            }
            apply(EaseCurve(ease, fraction));
        }
    }

    /// <summary>Plays its tweens on its own timeline; its ease bends that timeline.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> children = new List<Tween>();
        private double lastTime;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            TweenManager.Remove(t);
            t.parent = this;
            t.at = atPosition;
            children.Add(t);
            duration = Math.Max(duration, atPosition + t.Full);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Render(float fraction)
        {
            started = true;
            double now = EaseCurve(ease, fraction) * duration;
            bool back = now < lastTime;
            lastTime = now;
            for (int k = 0; k < children.Count; k++)
            {
                Tween c = children[back ? children.Count - 1 - k : k];
                if (now >= c.at || c.started)
                {
                    c.Goto(Math.Min(Math.Max(now - c.at, 0.0), c.Full));
                }
            }
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.OnTweenStep += Step;
            Engine.OnReset += KillAll;
        }

        internal static void Add(Tween t)
        {
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static int Kill(object target, bool complete)
        {
            List<Tween> found = tweens.FindAll(t => target != null && ReferenceEquals(t.target, target));
            found.ForEach(t => t.Kill(complete));
            return found.Count;
        }

        private static void KillAll()
        {
            tweens.ForEach(t => t.active = false);
            tweens.Clear();
        }

        private static void Step(float deltaTime)
        {
            ExceptionDispatchInfo error = null;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || t.parent != null)
                {
                    continue;
                }
                if (t.target is UnityEngine.Object o && o == null)
                {
                    // Like DOTween's safe mode: a tween whose target was destroyed is dropped.
                    t.Kill();
                    continue;
                }
                try
                {
                    t.time += deltaTime;
                    t.Goto(t.time);
                }
                catch (Exception e)
                {
                    // The other tweens still step; the first error goes on to the engine's report.
                    error = error ?? ExceptionDispatchInfo.Capture(e);
                }
                if (t.completed)
                {
                    t.Kill();
                }
            }
            if (error != null)
            {
                error.Throw();
            }
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills the running tweens whose target is that object (the component or
        /// transform the shortcut was called on); answers how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            return TweenManager.Kill(targetOrId, complete);
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            // ignoreTimeScale is not used: the delay counts only the time passed to
            // Engine.OnTweenStep. With the default true, DOTween runs the call on unscaled time.
            Sequence s = new Sequence().AppendInterval(delay);
            s.onComplete = callback;
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }
    }
}
