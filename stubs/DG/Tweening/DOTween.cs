// Stand-in for DOTween (DG.Tweening): tweens, sequences, settings and the shortcut extensions the project uses.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core {
  public delegate T DOGetter<out T>();
  public delegate void DOSetter<in T>(T pNewValue);

  public sealed partial class TweenerCore<T> : Tweener {
    internal DOGetter<T> getter;
    internal DOSetter<T> setter;
    internal T start, end;
    internal Func<T, T, float, T> lerp;
    internal override void startup() { if (!isFrom) start = getter(); }
    internal override void update(float p) => setter(lerp(start, end, p));
    internal override void from() { isFrom = true; start = end; end = getter(); setter(start); }
  }
}

namespace DG.Tweening {
  public delegate void TweenCallback();
  public enum Ease { Linear, OutQuad, InOutQuad, InBack, OutBounce }
  public enum RotateMode { FastBeyond360 }

  // Autoplays on creation; advanced by EngineHost.step on scaled time (unscaled after SetUpdate(true)).
  // Time counts from creation: first the delay, then the duration; OnStart fires after the delay, OnComplete at the end.
  public abstract partial class Tween {
    internal TweenCallback onStart, onComplete;
    internal float duration, delay, position;
    internal bool isIndependentUpdate, playing = true, started, completed, killed, isFrom;
    internal Ease ease = Ease.OutQuad;
    internal Sequence owner;
    internal object target;

    internal virtual void startup() { }
    internal abstract void update(float p);
    internal virtual void from() { }

    internal void goTo(float pos) {
      if (completed || killed) return;
      if (target is UnityEngine.Object o && !o) { killed = true; return; }
      if (pos < delay) return;
      if (!started) { started = true; startup(); onStart?.Invoke(); }
      float p = duration > 0 ? Math.Min(1, (pos - delay) / duration) : 1;
      update(p >= 1 ? 1 : DOTween.eval(ease, p));
      if (p < 1) return;
      completed = true;
      if (owner == null) killed = true;
      onComplete?.Invoke();
    }
  }

  public abstract partial class Tweener : Tween { }

  public sealed partial class Sequence : Tween {
    internal readonly List<(float at, Tween t)> parts = new List<(float, Tween)>();
    internal float lastAt;
    internal Sequence() { ease = Ease.Linear; }
    internal void insert(float at, Tween t) {
      DOTween.tweens.Remove(t);
      t.owner = this;
      parts.Add((at, t));
      duration = Math.Max(duration, at + t.delay + t.duration);
    }
    internal override void update(float p) {
      float local = p >= 1 ? float.PositiveInfinity : p * duration;
      foreach (var (at, t) in parts.ToArray()) t.goTo(local - at);
    }
  }

  public static partial class DOTween {
    internal static readonly List<Tween> tweens = new List<Tween>();

    public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
      make(getter, setter, endValue, duration, null, (a, b, t) => a + (b - a) * t);
    public static Sequence Sequence() { var s = new Sequence(); tweens.Add(s); return s; }

    internal static TweenerCore<T> make<T>(DOGetter<T> g, DOSetter<T> s, T end, float duration, object target, Func<T, T, float, T> lerp) {
      var t = new TweenerCore<T> { getter = g, setter = s, end = end, duration = duration, target = target, lerp = lerp };
      tweens.Add(t);
      return t;
    }

    internal static void update(float dt, float unscaledDt) {
      foreach (var t in tweens.ToArray()) {
        if (t.killed || t.owner != null) { tweens.Remove(t); continue; }
        if (!t.playing) continue;
        t.position += t.isIndependentUpdate ? unscaledDt : dt;
        t.goTo(t.position);
      }
    }
    internal static void reset() => tweens.Clear();

    internal static float eval(Ease e, float t) {
      const float s = 1.70158f;
      switch (e) {
        case Ease.Linear: return t;
        case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
        case Ease.InBack: return t * t * ((s + 1) * t - s);
        case Ease.OutBounce:
          if (t < 1 / 2.75f) return 7.5625f * t * t;
          if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
          if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
          t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        default: return t * (2 - t);
      }
    }
  }

  public static partial class TweenSettingsExtensions {
    public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
    public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) t.delay = delay; return t; }
    public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
    public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    // Jumps to the given value now and animates back to the current one.
    public static T From<T>(this T t) where T : Tweener { t.from(); return t; }
    public static Sequence Append(this Sequence s, Tween t) { s.lastAt = s.duration; s.insert(s.duration, t); return s; }
    public static Sequence Join(this Sequence s, Tween t) { s.insert(s.lastAt, t); return s; }
  }

  public static partial class TweenExtensions {
    public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }
    public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
  }

  public static partial class ShortcutExtensions {
    static Vector3 lerp(Vector3 a, Vector3 b, float t) => Vector3.LerpUnclamped(a, b, t);
    static float lerp(float a, float b, float t) => a + (b - a) * t;

    public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
      DOTween.make(() => target.localScale, v => target.localScale = v, endValue, duration, target, lerp);
    public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(Vector3.one * endValue, duration);
    public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
      DOTween.make(() => target.position, v => target.position = v, endValue, duration, target, lerp);
    public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
      DOTween.make(() => target.position.y, v => { var p = target.position; p.y = v; target.position = p; }, endValue, duration, target, lerp);
    /// <summary>
    /// RotateMode is ignored. The Euler angles are lerped component by component from the start
    /// value to endValue.
    /// </summary>
    public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode) =>
      DOTween.make(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, target, lerp);
    // Shakes the scale by punch and settles back on the start value.
    public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) {
      var t = DOTween.make(() => target.localScale, v => target.localScale = v, punch, duration, target,
        (a, p, k) => a + p * (float)(Math.Sin(k * Math.PI * vibrato) * (1 - k)));
      t.ease = Ease.Linear;
      return t;
    }
    // Kills the tweens that run on target, without their OnComplete.
    public static void DOKill(this Component target) {
      foreach (var t in DOTween.tweens) if (ReferenceEquals(t.target, target)) t.killed = true;
    }
    public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
      DOTween.make(() => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration, target, lerp);
  }

  // DOTween Pro's animation component: only the members the project calls.
  public partial class DOTweenAnimation : MonoBehaviour {
    public float duration = 1, delay;
    /// <summary>
    /// Both methods have empty bodies here, whereas DOTween Pro restarts the animation or plays it
    /// backwards.
    /// </summary>
    public void DORestart() { }
    public void DOPlayBackwards() { }
  }
}
