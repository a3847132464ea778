// Stands in for the easing helper: a value moved from begin by change over duration, at time t, along
// the chosen curve (circular ease-in: slow at first, fast at the end).
using System;

public enum Ease
{
    EaseInCirc
}

public static class Equations
{
    public static float ChangeFloat(float t, float begin, float change, float duration, Ease ease)
    {
        t /= duration;
        return -change * ((float)Math.Sqrt(1f - t * t) - 1f) + begin;
    }
}
