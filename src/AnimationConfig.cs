/*
 * Holds the settings for one animation, with defaults of 0.3 duration, OutCubic easing and no
 * delay. Each With method changes this same instance and returns it, so calls can be chained.
 */
using System;

namespace CinematicUIAnimation
{
    /// <summary>
    /// Configuration object for animation parameters.
    /// </summary>
    public class AnimationConfig
    {
        public float Duration { get; set; } = 0.3f;
        public EasingType Easing { get; set; } = EasingType.OutCubic;
        public float Delay { get; set; } = 0f;
        public Action OnComplete { get; set; }
        public Action OnUpdate { get; set; }

        /// <summary>
        /// Builds a new instance on every access, so chaining With calls on it never changes a
        /// shared default.
        /// </summary>
        public static AnimationConfig Default => new AnimationConfig();

        public AnimationConfig WithDuration(float duration) { Duration = duration; return this; }
        public AnimationConfig WithDelay(float delay) { Delay = delay; return this; }
        public AnimationConfig WithEasing(EasingType easing) { Easing = easing; return this; }
        public AnimationConfig WithCallback(Action onComplete) { OnComplete = onComplete; return this; }
    }
}
