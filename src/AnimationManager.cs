using UnityEngine;

public class AnimationManager
{
    public enum AnimationType
    {
        ElasticEaseO,
        BackEaseI
    }

    /// <summary>
    /// The value at time of an ease from start by change over duration.
    /// </summary>
    public static float Tween(float time, float start, float change, float duration, AnimationType type)
    {
        float t = time / duration;

        if (type == AnimationType.BackEaseI)
        {
            // Pulls back by about a tenth of the change before it speeds to the end
            const float overshoot = 1.70158f;
            return change * t * t * ((overshoot + 1f) * t - overshoot) + start;
        }

        // Overshoots the end and settles there in decaying swings, with a period of 0.3 of the duration
        return change * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * 2f * Mathf.PI / 0.3f) + change + start;
    }
}
