/*
 * Easing function that maps time t of duration to a value running from begin to begin plus change,
 * with t clamped to that span.
 */
using UnityEngine;

public static class AnimationManager
{
    public enum AnimationType
    {
        ElasticEaseO,
        BackEaseI
    }

    public static float Tween(float t, float begin, float change, float duration, AnimationType type)
    {
        t = Mathf.Clamp01(t / duration);
        if (type == AnimationType.BackEaseI)
        {
            // Back ease-in dips first: at t 0.5 it gives begin minus 0.088 times change, and at t
            // 1 it gives exactly the end.
            return change * t * t * (2.70158f * t - 1.70158f) + begin;
        }
        if (t == 1)
        {
            return begin + change;
        }
        return change * (Mathf.Pow(2, -10 * t) * Mathf.Sin((t - 0.075f) * 2 * Mathf.PI / 0.3f) + 1) + begin;
    }
}
