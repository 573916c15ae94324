/*
 * Maps a normalized time to an eased progress value through one switch over EasingType. The
 * quadratic, cubic, quartic and exponential curves stay within 0..1 for t in 0..1. The Back and
 * Elastic curves go outside that range on purpose. t is not clamped, so values outside 0..1 are
 * passed straight into the formulas.
 */
using System;

namespace CinematicUIAnimation
{
    /// <summary>
    /// Provides easing functions for smooth animation interpolation.
    /// All functions take a normalized time t (0..1) and return an eased value.
    /// </summary>
    public static class Easing
    {
        /// <summary>
        /// Evaluates the easing function at time t.
        /// </summary>
        /// <param name="type">The easing type to use.</param>
        /// <param name="t">Normalized time value (0 to 1).</param>
        /// <returns>The eased interpolation value.</returns>
        public static float Evaluate(EasingType type, float t)
        {
            switch (type)
            {
                // Unknown types also end up as linear through the default branch.
                case EasingType.Linear: return t;

                // Quadratic
                case EasingType.InQuad: return t * t;
                // Mirrors InQuad; at t = 0.5 it gives 1 - 0.25 = 0.75, ahead of linear.
                case EasingType.OutQuad: return 1f - (1f - t) * (1f - t);
                // The two halves meet at t = 0.5, where the second branch gives 1 - 1/2 = 0.5. At
                // t = 0.75 it gives 1 - 0.25/2 = 0.875.
                case EasingType.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;

                // Cubic
                case EasingType.InCubic: return t * t * t;
                // The default curve in AnimationConfig; t = 0.5 gives 1 - 0.125 = 0.875.
                case EasingType.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case EasingType.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) * (-2f * t + 2f) / 2f;

                // Quartic
                case EasingType.InQuart: return t * t * t * t;
                case EasingType.OutQuart: return 1f - (1f - t) * (1f - t) * (1f - t) * (1f - t);
                case EasingType.InOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) * (-2f * t + 2f) * (-2f * t + 2f) / 2f;

                // Exponential
                case EasingType.InExpo: return t == 0f ? 0f : (float)Math.Pow(2, 10f * t - 10f);
                // Without the guard, t = 1 would give 1 - 2^-10 instead of exactly 1, just as
                // InExpo's guard forces exactly 0 at t = 0.
                case EasingType.OutExpo: return t == 1f ? 1f : 1f - (float)Math.Pow(2, -10f * t);
                case EasingType.InOutExpo:
                    // Both endpoints are pinned before the halves split at 0.5, where each branch
                    // gives 0.5.
                    return t == 0f ? 0f : t == 1f ? 1f :
                           t < 0.5f ? (float)Math.Pow(2, 20f * t - 10f) / 2f :
                           (2f - (float)Math.Pow(2, -20f * t + 10f)) / 2f;

                // Back
                case EasingType.InBack: return 2.70158f * t * t * t - 1.70158f * t * t;
                // Overshoots past 1 before settling. The mirrored InBack dips below 0: at t = 0.5
                // it gives 0.3377 - 0.4254 ≈ -0.088.
                case EasingType.OutBack: return 1f + 2.70158f * (t - 1f) * (t - 1f) * (t - 1f) + 1.70158f * (t - 1f) * (t - 1f);
                case EasingType.InOutBack:
                    // The first half dips below 0 and the second half rises above 1 before ending
                    // at 1 when t = 1.
                    return t < 0.5f ? 2f * t * (2f * t) * (7.1898f * t - 2.5949f) / 2f :
                           ((2f * t - 2f) * (2f * t - 2f) * (3.5949f * (t * 2f - 2f) + 2.5949f) + 2f) / 2f;

                // Elastic
                case EasingType.InElastic:
                    // The exact checks make the endpoints land on 0 and 1 despite float rounding
                    // in Pow and Sin.
                    return t == 0f ? 0f : t == 1f ? 1f :
                           -(float)Math.Pow(2, 10f * t - 10f) * (float)Math.Sin((t * 10f - 10.75f) * ((2f * Math.PI) / 3f));
                case EasingType.OutElastic:
                    // Oscillates around 1 with a decaying 2^-10t envelope, so early values can
                    // exceed 1.
                    return t == 0f ? 0f : t == 1f ? 1f :
                           (float)Math.Pow(2, -10f * t) * (float)Math.Sin((t * 10f - 0.75f) * ((2f * Math.PI) / 3f)) + 1f;

                // Falls back to linear for any type with no case of its own.
                default: return t;
            }
        }
    }
}
