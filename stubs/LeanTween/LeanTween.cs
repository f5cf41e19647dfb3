// Replacement for the tweening library (LeanTween, LTDescr, LeanTweenType): a replacement that really tweens.
// Tweens advance in a hidden object's Update, in scaled time or, with setIgnoreTimeScale, unscaled time.
// The last update applies the exact final value, then onComplete runs.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only these twelve ease types exist in this stub. LeanTween's own LeanTweenType has more, such as
/// easeOutQuad and easeOutBack, so a setEase call that uses one of those will not compile here.
/// </summary>
public enum LeanTweenType
{
    linear,
    easeInQuad,
    easeInCubic,
    easeOutCubic,
    easeInOutCubic,
    easeInOutQuart,
    easeOutQuint,
    easeInOutQuint,
    easeInSine,
    easeOutSine,
    easeInOutSine,
    easeOutExpo
}

/// <summary>
/// This LTDescr has only the ease, onUpdate, onComplete and time-scale setters. LeanTween's LTDescr
/// also has setDelay, setLoopPingPong, setLoopCount and many more.
/// </summary>
public class LTDescr
{
    internal GameObject target;
    internal bool hasTarget;
    internal float time;
    internal float passed;
    internal bool started;
    internal bool done;
    internal bool ignoreTimeScale;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal AnimationCurve curve;
    // Tweened values are kept as four floats: a float in [0], a Vector3 in [0..2], a Color in [0..3].
    internal float[] from = new float[4];
    internal float[] to = new float[4];
    internal float[] now = new float[4];
    internal Func<float[]> readStart;
    internal Action<float[]> apply;
    internal Action<float> onUpdateFloat;
    internal Action<Color> onUpdateColor;
    internal Action onComplete;

    public int id { get; internal set; }

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        curve = null;
        return this;
    }

    public LTDescr setEase(AnimationCurve easeCurve)
    {
        curve = easeCurve;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        onUpdateFloat = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Color> onUpdate)
    {
        onUpdateColor = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setIgnoreTimeScale(bool useUnscaledTime)
    {
        ignoreTimeScale = useUnscaledTime;
        return this;
    }

    // Advances by dt; returns true when the tween has reached its end.
    internal bool Step(float dt)
    {
        if (!started)
        {
            started = true;
            if (readStart != null)
            {
                from = readStart();
            }
        }
        passed += dt;
        float ratio = time > 0f ? Math.Min(passed / time, 1f) : 1f;
        float e = curve != null ? curve.Evaluate(ratio) : ratio >= 1f ? 1f : Ease(ease, ratio);
        for (int i = 0; i < 4; i++)
        {
            now[i] = from[i] * (1f - e) + to[i] * e;
        }
        apply?.Invoke(now);
        onUpdateFloat?.Invoke(now[0]);
        onUpdateColor?.Invoke(new Color(now[0], now[1], now[2], now[3]));
        return ratio >= 1f;
    }

    static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: return 1f - Pow(1f - t, 3);
            case LeanTweenType.easeInOutCubic: return InOut(t, 3);
            case LeanTweenType.easeInOutQuart: return InOut(t, 4);
            case LeanTweenType.easeOutQuint: return 1f - Pow(1f - t, 5);
            case LeanTweenType.easeInOutQuint: return InOut(t, 5);
            case LeanTweenType.easeInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
            case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            case LeanTweenType.easeInOutSine: return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
            case LeanTweenType.easeOutExpo: return 1f - (float)Math.Pow(2, -10 * t);
            default: return t;
        }
    }

    static float Pow(float x, int n)
    {
        return (float)Math.Pow(x, n);
    }

    // Speeds up as t^n over the first half and mirrors that over the second.
    static float InOut(float t, int n)
    {
        return t < 0.5f ? Pow(2f, n - 1) * Pow(t, n) : 1f - Pow(2f - 2f * t, n) / 2f;
    }
}

/// <summary>
/// Only value, move, scale, color, cancel and isTweening exist here. LeanTween also offers rotate,
/// alpha, moveLocal, delayedCall, cancelAll and others.
/// </summary>
public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTweenRunner runner;
    static int lastId;
    static bool hooked;

    public static LTDescr value(float from, float to, float time)
    {
        return Add(null, time, F(from), F(to));
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(gameObject, time, F(from), F(to));
    }

    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
    {
        return Add(gameObject, time, C(from), C(to));
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time, null, V(to));
        d.readStart = () => V(t.position);
        d.apply = v => t.position = new Vector3(v[0], v[1], v[2]);
        return d;
    }

    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
    {
        LTDescr d = Add(rectTransform.gameObject, time, null, V(to));
        d.readStart = () => V(rectTransform.anchoredPosition3D);
        d.apply = v => rectTransform.anchoredPosition3D = new Vector3(v[0], v[1], v[2]);
        return d;
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Scale(gameObject.transform, to, time);
    }

    public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time)
    {
        return Scale(rectTransform, to, time);
    }

    // Colours the object's SpriteRenderer, or else its renderer's material.
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        SpriteRenderer sprite = gameObject.GetComponent<SpriteRenderer>();
        Renderer renderer = gameObject.GetComponent<Renderer>();
        LTDescr d = Add(gameObject, time, null, C(to));
        if (sprite != null)
        {
            d.readStart = () => C(sprite.color);
            d.apply = v => sprite.color = new Color(v[0], v[1], v[2], v[3]);
        }
        else if (renderer != null)
        {
            d.readStart = () => C(renderer.material.color);
            d.apply = v => renderer.material.color = new Color(v[0], v[1], v[2], v[3]);
        }
        return d;
    }

    public static LTDescr color(RectTransform rectTransform, Color to, float time)
    {
        Graphic graphic = rectTransform.GetComponent<Graphic>();
        LTDescr d = Add(rectTransform.gameObject, time, null, C(to));
        if (graphic != null)
        {
            d.readStart = () => C(graphic.color);
            d.apply = v => graphic.color = new Color(v[0], v[1], v[2], v[3]);
        }
        return d;
    }

    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr d in tweens)
        {
            if (d.hasTarget && d.target == gameObject)
            {
                d.done = true;
            }
        }
        tweens.RemoveAll(d => d.done);
    }

    public static void cancel(int id)
    {
        foreach (LTDescr d in tweens)
        {
            if (d.id == id)
            {
                d.done = true;
            }
        }
        tweens.RemoveAll(d => d.done);
    }

    public static bool isTweening(int id)
    {
        return tweens.Exists(d => d.id == id);
    }

    static LTDescr Scale(Transform t, Vector3 to, float time)
    {
        LTDescr d = Add(t.gameObject, time, null, V(to));
        d.readStart = () => V(t.localScale);
        d.apply = v => t.localScale = new Vector3(v[0], v[1], v[2]);
        return d;
    }

    static LTDescr Add(GameObject target, float time, float[] from, float[] to)
    {
        if (!hooked)
        {
            hooked = true;
            Host.Resetting += Reset;
        }
        if (runner == null)
        {
            var go = new GameObject("LeanTween");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTweenRunner>();
        }
        var d = new LTDescr { id = ++lastId, target = target, hasTarget = target != null, time = time, to = to };
        if (from != null)
        {
            d.from = from;
        }
        tweens.Add(d);
        return d;
    }

    // Called by the runner once a frame.
    internal static void Update()
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.done)
            {
                continue;
            }
            if (d.hasTarget && d.target == null)
            {
                d.done = true;
                tweens.Remove(d);
                continue;
            }
            if (d.Step(d.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime))
            {
                d.done = true;
                tweens.Remove(d);
                d.onComplete?.Invoke();
            }
        }
    }

    static void Reset()
    {
        Host.Resetting -= Reset;
        hooked = false;
        tweens.Clear();
        runner = null;
    }

    static float[] F(float f) => new[] { f, 0f, 0f, 0f };
    static float[] V(Vector3 v) => new[] { v.x, v.y, v.z, 0f };
    static float[] C(Color c) => new[] { c.r, c.g, c.b, c.a };
}

// The hidden object's component that drives every tween.
public class LeanTweenRunner : MonoBehaviour
{
    private void Update()
    {
        LeanTween.Update();
    }
}
