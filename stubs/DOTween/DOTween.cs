// Small working replacement of DOTween (DG.Tweening), written from the game's calls: tweens of
// values, transforms and paths, sequences, loops (Restart, Yoyo), relative and speed-based tweens,
// Linear and the default OutQuad ease. Tweens advance in the Update of one hidden runner object,
// by the stand-in engine's frame time. Not DOTween's source.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly,
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
    }

    public enum Ease
    {
        Unset,
        Linear,
        OutQuad,
    }

    /// <summary>Every path is followed in straight segments between its waypoints.</summary>
    public enum PathType
    {
        Linear,
        CatmullRom,
    }

    public enum PathMode
    {
        Ignore,
        Full3D,
        TopDown2D,
        Sidescroller2D,
    }

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public delegate void TweenCallback();

    public static class DOTween
    {
        internal static readonly List<Tween> playing = new List<Tween>();
        private static TweenRunner runner;

        /// <summary>
        /// All three arguments are ignored here; in DOTween they set tween recycling, safe mode and
        /// the log level. Here Init only creates the runner object.
        /// </summary>
        public static void Init(bool recycleAllByDefault = false, bool useSafeMode = true, LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly)
        {
            EnsureRunner();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Play(new Tweener<float>(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => Math.Abs(b - a)));

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Play(new Tweener<Vector3>(() => getter(), v => setter(v), endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b, Vector3.Distance));

        public static Sequence Sequence() => Play(new Sequence());

        internal static T Play<T>(T tween) where T : Tween
        {
            EnsureRunner();
            playing.Add(tween);
            return tween;
        }

        private static void EnsureRunner()
        {
            if (runner == null) runner = new GameObject("[DOTween]").AddComponent<TweenRunner>();
        }

        internal static void Update(float deltaTime)
        {
            foreach (var tween in playing.ToList())
            {
                if (!tween.killed) tween.Advance(deltaTime);
            }
            playing.RemoveAll(t => t.killed);
        }
    }

    /// <summary>The hidden object whose Update moves every playing tween on.</summary>
    internal class TweenRunner : MonoBehaviour
    {
        private void Update() => DOTween.Update(Time.deltaTime);

        /// <summary>Only a reset of the engine destroys the runner: its tweens go with it.</summary>
        private void OnDestroy() => DOTween.playing.Clear();
    }

    public abstract class Tween
    {
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool relative;
        internal bool speedBased;
        internal bool killed;
        internal bool started;
        internal TweenCallback onUpdate;
        private float position;

        /// <summary>Takes the start values; a relative or speed-based tween settles its end and length here.</summary>
        internal abstract void Startup();

        /// <summary>Sets the target to the given point of one cycle, 0 to 1.</summary>
        internal abstract void Apply(float cyclePosition);

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal void Advance(float deltaTime) => Goto(position + deltaTime);

        /// <summary>Moves to a time from the start, counting loops; a finished tween is killed.</summary>
        internal void Goto(float time)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            position = time;
            bool complete = loops >= 0 && position >= FullDuration;
            int cycle;
            float within;
            if (complete)
            {
                cycle = Math.Max(loops - 1, 0);
                within = 1f;
            }
            else
            {
                cycle = duration > 0 ? (int)(position / duration) : 0;
                within = duration > 0 ? (position - cycle * duration) / duration : 1f;
            }
            if (loopType == LoopType.Yoyo && cycle % 2 == 1) within = 1f - within;
            Apply(Eased(within));
            onUpdate?.Invoke();
            if (complete && !IsNested) killed = true;
        }

        /// <summary>A tween inside a sequence is moved by the sequence, and not killed when it ends.</summary>
        internal bool IsNested { get; set; }

        private float Eased(float t) => ease == Ease.Linear ? t : -t * (t - 2f);
    }

    public class Tweener : Tween
    {
        internal override void Startup()
        {
        }

        internal override void Apply(float cyclePosition)
        {
        }
    }

    internal sealed class Tweener<T> : Tweener
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private readonly Func<T, T, T> add;
        private readonly Func<T, T, float> distance;
        private T startValue;
        private T endValue;

        public Tweener(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, float> distance)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.add = add;
            this.distance = distance;
        }

        internal override void Startup()
        {
            startValue = getter();
            if (relative) endValue = add(startValue, endValue);
            if (speedBased) duration = duration > 0 ? distance(startValue, endValue) / duration : 0f;
        }

        internal override void Apply(float cyclePosition) => setter(lerp(startValue, endValue, cyclePosition));
    }

    /// <summary>A transform's local path, walked at an even speed along its straight segments.</summary>
    internal sealed class PathTweener : Tweener
    {
        private readonly Transform target;
        private readonly Vector3[] waypoints;
        private List<Vector3> points;
        private float length;

        public PathTweener(Transform target, Vector3[] waypoints, float duration)
        {
            this.target = target;
            this.waypoints = waypoints;
            this.duration = duration;
        }

        internal override void Startup()
        {
            points = new[] { target.localPosition }.Concat(waypoints).ToList();
            length = 0f;
            for (int i = 1; i < points.Count; i++) length += Vector3.Distance(points[i - 1], points[i]);
            if (speedBased) duration = duration > 0 ? length / duration : 0f;
        }

        internal override void Apply(float cyclePosition)
        {
            var remaining = cyclePosition * length;
            for (int i = 1; i < points.Count; i++)
            {
                var segment = Vector3.Distance(points[i - 1], points[i]);
                if (remaining <= segment || i == points.Count - 1)
                {
                    target.localPosition = Vector3.Lerp(points[i - 1], points[i], segment > 0 ? remaining / segment : 1f);
                    return;
                }
                remaining -= segment;
            }
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();
        private float lastAppendedAt;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Add(float at, Tween tween)
        {
            tween.IsNested = true;
            DOTween.playing.Remove(tween);
            children.Add(new KeyValuePair<float, Tween>(at, tween));
            duration = Math.Max(duration, at + tween.FullDuration);
        }

        internal float Append(Tween tween)
        {
            lastAppendedAt = duration;
            Add(duration, tween);
            return lastAppendedAt;
        }

        internal void Join(Tween tween) => Add(lastAppendedAt, tween);

        internal override void Startup()
        {
        }

        /// <summary>Children not reached yet go back to their start, latest first; the others are set in order.</summary>
        internal override void Apply(float cyclePosition)
        {
            var time = cyclePosition * duration;
            var ordered = children.OrderBy(c => c.Key).ToList();
            foreach (var child in Enumerable.Reverse(ordered).Where(c => c.Key > time && c.Value.started))
            {
                child.Value.Goto(0f);
            }
            foreach (var child in ordered.Where(c => c.Key <= time))
            {
                child.Value.Goto(Math.Min(time - child.Key, child.Value.FullDuration));
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.relative = true;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            t.speedBased = isSpeedBased;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Append(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Join(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Add(atPosition, t);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete && !t.killed) t.Goto(t.FullDuration);
            t.killed = true;
        }

        public static float Duration(this Tween t, bool includeLoops = true) => includeLoops ? t.FullDuration : t.duration;
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// snapping is ignored here and in DOMoveX and DOMoveY; in DOTween, true rounds the moved
        /// values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.position, v => target.position = v, endValue, duration);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.position.x, v => target.position = new Vector3(v, target.position.y, target.position.z), endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.position.y, v => target.position = new Vector3(target.position.x, v, target.position.z), endValue, duration);

        /// <summary>
        /// Euler angles are interpolated directly, so a turn from 350 to 10 degrees goes the long
        /// way through 180; DOTween's default rotate mode takes the shortest way.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(() => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.localScale.y, v => target.localScale = new Vector3(target.localScale.x, v, target.localScale.z), endValue, duration);

        /// <summary>
        /// pathMode is ignored here, like pathType; in DOTween it decides how the LookAt
        /// orientation along the path is worked out.
        /// </summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D) =>
            DOTween.Play(new PathTweener(target, path, duration));
    }
}
