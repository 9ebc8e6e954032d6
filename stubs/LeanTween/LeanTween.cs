// Stand-in for the LeanTween tweening library, not the real package: value tweens (float and
// Vector2) and scale tweens, eased, advanced once per frame by the engine stand-in's frame loop
// (UnityEngine.Engine.Frame) with Time.deltaTime. Each frame a tween passes its current value to
// its update callback (scale tweens set transform.localScale); when its time is up it delivers the
// end value, is removed, then calls its completion callback. A cancelled tween calls nothing more.
// Tweens whose GameObject has been destroyed are dropped silently.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    notUsed,
    linear,
    easeInQuad,
    easeOutQuad,
    easeInOutQuad,
    easeInBack,
    easeOutBack,
    easeOutBounce,
}

/// <summary>One running tween; the setters return the same object for chaining.</summary>
public class LTDescr
{
    public int id { get; private set; }

    internal readonly GameObject target;
    internal readonly float duration;
    internal float passed;
    internal bool started;
    internal bool cancelled;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action<float> apply;      // receives the eased ratio
    internal Action onStart;           // reads start values on the first update
    internal Action onComplete;

    internal LTDescr(int id, GameObject target, float duration)
    {
        this.id = id;
        this.target = target;
        this.duration = duration;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static int lastId;

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        LTDescr d = Add(gameObject, time);
        d.apply = r => callOnUpdate?.Invoke(from + (to - from) * r);
        return d;
    }

    public static LTDescr value(GameObject gameObject, Action<Vector2> callOnUpdate, Vector2 from, Vector2 to, float time)
    {
        LTDescr d = Add(gameObject, time);
        d.apply = r => callOnUpdate?.Invoke(new Vector2(from.x + (to.x - from.x) * r, from.y + (to.y - from.y) * r));
        return d;
    }

    /// <summary>Scales the object's transform from its localScale at the tween's first frame to `to`.</summary>
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr d = Add(gameObject, time);
        Vector3 from = Vector3.zero;
        d.onStart = () => from = gameObject.transform.localScale;
        d.apply = r => gameObject.transform.localScale = new Vector3(
            from.x + (to.x - from.x) * r, from.y + (to.y - from.y) * r, from.z + (to.z - from.z) * r);
        return d;
    }

    public static void cancel(int uniqueId)
    {
        for (int i = tweens.Count - 1; i >= 0; i--)
        {
            if (tweens[i].id == uniqueId)
            {
                tweens[i].cancelled = true;
                tweens.RemoveAt(i);
            }
        }
    }

    public static void cancelAll()
    {
        foreach (LTDescr d in tweens) d.cancelled = true;
        tweens.Clear();
    }

    private static LTDescr Add(GameObject gameObject, float time)
    {
        // Hooked on the first add; removing first keeps it to one handler.
        Engine.Frame -= Update;
        Engine.Frame += Update;
        LTDescr d = new LTDescr(++lastId, gameObject, time);
        tweens.Add(d);
        return d;
    }

    private static void Update()
    {
        if (tweens.Count == 0) return;
        float dt = Time.deltaTime;
        // Tweens added by callbacks during this pass start on the next frame.
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.cancelled) continue;
            if (d.target == null)
            {
                d.cancelled = true;
                tweens.Remove(d);
                continue;
            }
            try
            {
                if (!d.started)
                {
                    d.started = true;
                    d.onStart?.Invoke();
                }
                d.passed += dt;
                bool finished = d.duration <= 0f || d.passed >= d.duration;
                float ratio = finished ? 1f : d.passed / d.duration;
                d.apply?.Invoke(Ease(d.ease, ratio));
                if (finished && !d.cancelled)
                {
                    d.cancelled = true; // done: a late cancel(id) has nothing to stop
                    tweens.Remove(d);
                    d.onComplete?.Invoke();
                }
            }
            catch (Exception e)
            {
                // As a throwing Update in Unity: logged, and the other tweens carry on.
                Debug.LogException(e);
            }
        }
    }

    private static float Ease(LeanTweenType type, float t)
    {
        const float back = 1.70158f;
        switch (type)
        {
            case LeanTweenType.easeInQuad:
                return t * t;
            case LeanTweenType.easeOutQuad:
                return t * (2f - t);
            case LeanTweenType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case LeanTweenType.easeInBack:
                return t * t * ((back + 1f) * t - back);
            case LeanTweenType.easeOutBack:
                {
                    float u = t - 1f;
                    return u * u * ((back + 1f) * u + back) + 1f;
                }
            case LeanTweenType.easeOutBounce:
                {
                    const float n = 7.5625f, dd = 2.75f;
                    if (t < 1f / dd) return n * t * t;
                    if (t < 2f / dd) { t -= 1.5f / dd; return n * t * t + 0.75f; }
                    if (t < 2.5f / dd) { t -= 2.25f / dd; return n * t * t + 0.9375f; }
                    t -= 2.625f / dd;
                    return n * t * t + 0.984375f;
                }
            default: // notUsed and linear
                return t;
        }
    }
}
