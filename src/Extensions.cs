/*
 * Static Unity helpers: a depth-first name search through a transform hierarchy, per-axis edits
 * that rebuild a position, vector or colour with one component replaced, a 2D rotation, and
 * coroutines that yield each frame until a tween, animator state or end of frame is reached. The
 * methods share no state. The IEnumerator methods do nothing until they are run, for example
 * through StartCoroutine.
 */
using System.Collections;
using System;
using UnityEngine;

/// <summary>Extension helpers for transforms, vectors, colours and coroutines</summary>
public static class Extensions
{
    /// <summary>
    /// The search is pre-order: a node is checked before its children, and the first match wins. So
    /// a grandchild under child 0 beats a direct child 1 with the same name.
    /// </summary>
    public static Transform FindInHierarchy(this Transform target, string name)
    {
        if (target.name == name)
        {
            return target;
        }

        // Not found, search in children of children
        for (var i = 0; i < target.childCount; i++)
        {
            // Recursion
            var found = FindInHierarchy(target.GetChild(i), name);
            // Found! Return it!
            if (found != null)
            {
                return found;
            }
        }

        // Not found
        return null;
    }

    public static void SetX(this Transform target, float x)
    {
        // A position is a struct, so the whole vector is rebuilt and assigned back. This sets the
        // world position, not localPosition.
        target.transform.position = new Vector3(x, target.transform.position.y, target.transform.position.z);
    }
    public static void SetY(this Transform target, float y)
    {
        target.transform.position = new Vector3(target.transform.position.x, y, target.transform.position.z);
    }
    public static void SetZ(this Transform target, float z)
    {
        target.transform.position = new Vector3(target.transform.position.x, target.transform.position.y, z);
    }
    /// <summary>
    /// Returns a new vector and leaves the receiver unchanged.
    /// </summary>
    public static Vector3 OverrideX(this Vector3 target, float x)
    {
        return new Vector3(x, target.y, target.z);
    }
    public static Vector3 OverrideY(this Vector3 target, float y)
    {
        return new Vector3(target.x, y, target.z);
    }
    public static Vector3 OverrideZ(this Vector3 target, float z)
    {
        return new Vector3(target.x, target.y, z);
    }
    public static Vector2 OverrideX(this Vector2 target, float x)
    {
        return new Vector2(x, target.y);
    }
    public static Vector2 OverrideY(this Vector2 target, float y)
    {
        return new Vector2(target.x, y);
    }
    public static Vector2 Rotate(this Vector2 target, float degrees)
    {
        var radians = degrees * Mathf.Deg2Rad;

        // Applies the counter-clockwise rotation matrix. For example, (1,0) rotated by 90 gives
        // (cos 90, sin 90), which is about (0,1).
        var x = target.x * Mathf.Cos(radians) - target.y * Mathf.Sin(radians);
        var y = target.x * Mathf.Sin(radians) + target.y * Mathf.Cos(radians);

        return new Vector2(x, y);
    }
    public static Color OverrideAlpha(this Color target, float a)
    {
        return new Color(target.r, target.g, target.b, a);
    }
    public static IEnumerator WaitForLeanTween(this int id)
    {
        // Yields one frame at a time and ends as soon as isTweening returns false, which may be on
        // the first check.
        while (LeanTween.isTweening(id))
        {
            yield return null;
        }
    }
    public static IEnumerator InvokeActionOnEndOfFrame(System.Action a)
    {
        yield return new WaitForEndOfFrame();
        a.Invoke();
    }
    public static IEnumerator WaitForAnimatorStateToChange(Animator a, int layer = 0)
    {
        // Wait for state to change
        var currentStateInfo = a.GetCurrentAnimatorStateInfo(layer);
        // Captures the state at call time. The loop ends on the first frame whose short name hash
        // differs, and keeps going for as long as the state stays the same.
        var stateHash = currentStateInfo.shortNameHash;
        while (a.GetCurrentAnimatorStateInfo(layer).shortNameHash == stateHash)
        {
            yield return null;
        }
    }
    public static IEnumerator WaitForAnimatorToLoop(Animator a, int layer = 0)
    {
        // The integer part of normalizedTime counts completed loops, so a state already at 2.3
        // returns immediately.
        while (a.GetCurrentAnimatorStateInfo(layer).normalizedTime < 1f)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Skips the call when the handle is null, such as a coroutine that was never started.
    /// </summary>
    public static void SafeStopCoroutine(this MonoBehaviour monoBehaviour, Coroutine coroutine)
    {
        if (coroutine != null)
        {
            monoBehaviour.StopCoroutine(coroutine);
            coroutine = null;
        }
    }
}
