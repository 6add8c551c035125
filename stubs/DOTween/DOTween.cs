// Replacement for the DOTween library, for running the game's scripts here: tweens advance on
// the engine stand-in's frames with scaled time, from the getter's value at their start to
// exactly the end value at their duration. Only the members the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);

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
        OutQuad,
        OutBack
    }

    public abstract class Tween
    {
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal UnityEngine.Object target;
        float elapsed;
        bool started;

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        internal virtual void Begin()
        {
        }

        internal virtual void Apply(float progress)
        {
        }

        internal virtual void Goto(float time)
        {
            if (!started)
            {
                started = true;
                Begin();
            }
            float p;
            if (time >= FullDuration || duration <= 0)
            {
                p = loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : 1;
            }
            else
            {
                int loop = (int)(time / duration);
                p = (time - loop * duration) / duration;
                if (loopType == LoopType.Yoyo && loop % 2 == 1)
                {
                    p = 1 - p;
                }
            }
            Apply(p >= 1 ? 1 : Evaluate(p));
        }

        float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.OutBack:
                    const float s = 1.70158f;
                    t -= 1;
                    return t * t * ((s + 1) * t + s) + 1;
                default:
                    return 1 - (1 - t) * (1 - t);
            }
        }

        /// <summary>Moves on by dt; true once complete.</summary>
        internal bool Advance(float dt)
        {
            elapsed += dt;
            Goto(elapsed);
            return elapsed >= FullDuration;
        }
    }

    public class Tweener : Tween
    {
        readonly Action begin;
        readonly Action<float> apply;

        internal Tweener(Action begin, Action<float> apply, float duration, UnityEngine.Object target)
        {
            this.begin = begin;
            this.apply = apply;
            this.duration = duration;
            this.target = target;
        }

        internal override void Begin()
        {
            begin();
        }

        internal override void Apply(float progress)
        {
            apply(progress);
        }

        public Tweener SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }
    }

    public class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.tweens.Remove(t);
            children.Add(new KeyValuePair<float, Tween>(atPosition, t));
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        public float Duration(bool includeLoops = true)
        {
            return duration;
        }

        internal override void Goto(float time)
        {
            foreach (KeyValuePair<float, Tween> child in children)
            {
                if (time >= child.Key && (child.Value.target is null || child.Value.target))
                {
                    child.Value.Goto(Math.Min(time - child.Key, child.Value.FullDuration));
                }
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            Engine.FrameUpdate += Update;
            Engine.Resetting += () => tweens.Clear();
        }

        /// <summary>
        /// Empty: updates are hooked in the static constructor on DOTween's first use, and unlike
        /// DOTween's Init this returns nothing to chain settings on.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// destroy is ignored and only the update list is emptied; DOTween's Clear also resets its
        /// pools and capacities, and with destroy its whole setup.
        /// </summary>
        public static void Clear(bool destroy = false)
        {
            tweens.Clear();
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0;
            return Add(new Tweener(() => start = getter(), p => setter(p >= 1 ? endValue : start + (endValue - start) * p), duration, null));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            int start = 0;
            return Add(new Tweener(() => start = getter(), p => setter(p >= 1 ? endValue : (int)Math.Round(start + (endValue - start) * (double)p)), duration, null));
        }

        public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
        {
            long start = 0;
            return Add(new Tweener(() => start = getter(), p => setter(p >= 1 ? endValue : (long)Math.Round(start + (endValue - start) * (double)p)), duration, null));
        }

        internal static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, UnityEngine.Object target)
        {
            Vector3 start = Vector3.zero;
            return Add(new Tweener(() => start = getter(), p => setter(p >= 1 ? endValue : Vector3.LerpUnclamped(start, endValue, p)), duration, target));
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            tweens.Add(tween);
            return tween;
        }

        static void Update()
        {
            foreach (Tween t in tweens.ToList())
            {
                if (!(t.target is null) && !t.target)
                {
                    tweens.Remove(t);
                }
                else if (tweens.Contains(t) && t.Advance(Time.deltaTime))
                {
                    tweens.Remove(t);
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            Tweener t = DOTween.To(() => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration);
            t.target = target;
            return t;
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // RotateMode is ignored and the Euler angles are lerped per axis, so a turn from 350
            // to 10 degrees goes 340 degrees back through 180, where DOTween's Fast mode takes the
            // short 20-degree way.
            return DOTween.To(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, target);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.position, v => target.position = v, endValue, duration, target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration, target);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, target);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration)
        {
            Tweener t = DOTween.To(() => target.value, v => target.value = v, endValue, duration);
            t.target = target;
            return t;
        }
    }
}
