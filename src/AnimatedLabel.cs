/*
 * A UI Toolkit Label that runs one text animation at a time through CinematicAnimator. It keeps
 * the returned AnimationHandle in a single field. Every animation method first calls Cancel, which
 * stops any unfinished animation, and only then stores the new handle. IsAnimating, Cancel and
 * SetTextImmediate all work from that one field. A nested UxmlTraits/UxmlFactory pair lets UXML
 * set the default typewriter speed and scramble duration.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CinematicUIAnimation
{
    /// <summary>
    /// A Label element with built-in animation support
    /// </summary>
    public class AnimatedLabel : Label
    {
        /// <summary>
        /// Handle of the most recent animation, or null once Cancel has run. A new animation
        /// replaces it, so at most one animation is tracked per label.
        /// </summary>
        private AnimationHandle currentAnimation;
        
        /// <summary>
        /// Is an animation currently playing?
        /// </summary>
        public bool IsAnimating => currentAnimation != null && !currentAnimation.IsComplete;
        
        /// <summary>
        /// Typewriter speed (seconds per character)
        /// </summary>
        public float TypewriterSpeed { get; set; } = 0.03f;
        
        /// <summary>
        /// Scramble duration
        /// </summary>
        public float ScrambleDuration { get; set; } = 1.0f;
        
        public AnimatedLabel() : base()
        {
        }
        
        public AnimatedLabel(string text) : base(text)
        {
        }
        
        /// <summary>
        /// Animate text with typewriter effect
        /// </summary>
        public AnimationHandle TypewriterText(string targetText, float? speed = null, Action onComplete = null)
        {
            // Stops any unfinished animation before a new one starts, so two animations are never
            // tracked on this label together.
            Cancel();
            // A null speed falls back to TypewriterSpeed. For example, TypewriterText("Hi") uses
            // the default 0.03 seconds per character, while TypewriterText("Hi", 0.1f) uses 0.1.
            currentAnimation = CinematicAnimator.Typewriter(this, targetText, speed ?? TypewriterSpeed, 
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Animate text with scramble reveal
        /// </summary>
        public AnimationHandle ScrambleText(string targetText, float? duration = null, Action onComplete = null)
        {
            Cancel();
            // A null duration falls back to ScrambleDuration, which defaults to 1 second.
            currentAnimation = CinematicAnimator.Scramble(this, targetText, duration ?? ScrambleDuration, 
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Apply glitch effect to text
        /// </summary>
        public AnimationHandle GlitchEffect(float intensity = 0.5f, float duration = 1f, Action onComplete = null)
        {
            Cancel();
            currentAnimation = CinematicAnimator.GlitchText(this, intensity, duration, 
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Animate as a number counter
        /// </summary>
        public AnimationHandle CountTo(int startValue, int endValue, float duration = 1f, string format = "{0}", Action onComplete = null)
        {
            Cancel();
            // Note the argument order: format comes before duration here, unlike the order in this
            // method's own parameters. The default "{0}" format shows the bare number.
            currentAnimation = CinematicAnimator.Counter(this, startValue, endValue, format, duration, 
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Matrix password cracker animation
        /// </summary>
        public AnimationHandle CrackPassword(string password, float duration = 3f, Action onComplete = null)
        {
            Cancel();
            currentAnimation = CinematicAnimator.PasswordCracker(this, password, duration, 
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Cancel current animation
        /// </summary>
        public void Cancel()
        {
            // Cancel is only forwarded to a handle that has not yet completed.
            if (currentAnimation != null && !currentAnimation.IsComplete)
            {
                currentAnimation.Cancel();
            }
            // The field is cleared in every case, so IsAnimating reads false right after Cancel.
            currentAnimation = null;
        }
        
        /// <summary>
        /// Set text immediately without animation
        /// </summary>
        public void SetTextImmediate(string newText)
        {
            // Stops the tracked animation first, so it does not keep running against the text set
            // here.
            Cancel();
            this.text = newText;
        }
        
        #region UxmlFactory for UI Builder support
        
        /// <summary>
        /// The new keyword hides Label's nested factory, so UXML that names this type builds an
        /// AnimatedLabel rather than a plain Label.
        /// </summary>
        public new class UxmlFactory : UxmlFactory<AnimatedLabel, UxmlTraits> { }
        
        public new class UxmlTraits : Label.UxmlTraits
        {
            /// <summary>
            /// The attribute defaults match the property defaults, so leaving an attribute out of
            /// UXML keeps the same value as creating the label in code.
            /// </summary>
            UxmlFloatAttributeDescription m_TypewriterSpeed = new UxmlFloatAttributeDescription
            {
                name = "typewriter-speed",
                defaultValue = 0.03f
            };
            
            UxmlFloatAttributeDescription m_ScrambleDuration = new UxmlFloatAttributeDescription
            {
                name = "scramble-duration",
                defaultValue = 1.0f
            };
            
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                // Lets Label's traits apply its own attributes, such as text, before the two added
                // ones are read.
                base.Init(ve, bag, cc);
                var element = ve as AnimatedLabel;
                element.TypewriterSpeed = m_TypewriterSpeed.GetValueFromBag(bag, cc);
                element.ScrambleDuration = m_ScrambleDuration.GetValueFromBag(bag, cc);
            }
        }
        
        #endregion
    }
}
