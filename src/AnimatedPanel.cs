/*
 * A UI Toolkit VisualElement that runs one visual animation at a time through CinematicAnimator.
 * Fades, pulse, shake, glitch, matrix reveal and scan sweep all go through the same pattern: call
 * Cancel, start the animation, then store the returned AnimationHandle. Show and Hide pair the
 * fades with the display style. Hide waits for the fade-out's completion callback before removing
 * the element from layout. When AutoFadeIn is set, attaching the panel starts from zero opacity
 * and fades in. A nested UxmlTraits/UxmlFactory pair exposes the fade duration, pulse scale and
 * auto-fade flag to UXML.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CinematicUIAnimation
{
    /// <summary>
    /// A VisualElement with built-in animation support
    /// </summary>
    public class AnimatedPanel : VisualElement
    {
        /// <summary>
        /// Handle of the most recent animation, or null after Cancel. Each starter method
        /// overwrites it.
        /// </summary>
        private AnimationHandle currentAnimation;
        
        /// <summary>
        /// Should the panel auto-fade in on attach?
        /// </summary>
        public bool AutoFadeIn { get; set; } = false;
        
        /// <summary>
        /// Is an animation currently playing?
        /// </summary>
        public bool IsAnimating => currentAnimation != null && !currentAnimation.IsComplete;
        
        /// <summary>
        /// Fade duration
        /// </summary>
        public float FadeDuration { get; set; } = 0.3f;
        
        /// <summary>
        /// Pulse scale factor
        /// </summary>
        public float PulseScale { get; set; } = 1.1f;
        
        public AnimatedPanel() : base()
        {
            // The handler is registered in the constructor, but it reads AutoFadeIn only when the
            // panel is attached. A value set later, for example by UxmlTraits.Init, still takes
            // effect if it is set before attaching. AttachToPanelEvent fires on each attach, so a
            // panel that is re-attached fades in again.
            RegisterCallback<AttachToPanelEvent>(OnAttached);
        }
        
        private void OnAttached(AttachToPanelEvent evt)
        {
            if (AutoFadeIn)
            {
                // Forces the panel to be invisible before the fade, so the fade-in starts from
                // zero rather than from whatever opacity was left over.
                style.opacity = 0f;
                FadeIn();
            }
        }
        
        /// <summary>
        /// Fade in the panel
        /// </summary>
        public AnimationHandle FadeIn(float? duration = null, Action onComplete = null)
        {
            Cancel();
            // A null duration falls back to FadeDuration, which defaults to 0.3 seconds. FadeOut
            // and FadeTo use the same fallback.
            currentAnimation = CinematicAnimator.FadeIn(this, duration ?? FadeDuration,
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Fade out the panel
        /// </summary>
        public AnimationHandle FadeOut(float? duration = null, Action onComplete = null)
        {
            Cancel();
            currentAnimation = CinematicAnimator.FadeOut(this, duration ?? FadeDuration,
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Fade to specific opacity
        /// </summary>
        public AnimationHandle FadeTo(float targetOpacity, float? duration = null, Action onComplete = null)
        {
            Cancel();
            currentAnimation = CinematicAnimator.Fade(this, targetOpacity, duration ?? FadeDuration,
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Pulse the panel scale
        /// </summary>
        public AnimationHandle Pulse(float? scale = null, float duration = 0.3f, Action onComplete = null)
        {
            Cancel();
            // Only the scale falls back to a property (PulseScale, default 1.1). The duration has
            // its own fixed default of 0.3 and ignores FadeDuration.
            currentAnimation = CinematicAnimator.Pulse(this, scale ?? PulseScale, duration,
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Shake the panel (for errors/warnings)
        /// </summary>
        public AnimationHandle Shake(float intensity = 5f, float duration = 0.3f, Action onComplete = null)
        {
            Cancel();
            currentAnimation = CinematicAnimator.Shake(this, intensity, duration,
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Apply glitch effect
        /// </summary>
        public AnimationHandle Glitch(float intensity = 1f, float duration = 0.5f, Action onComplete = null)
        {
            Cancel();
            currentAnimation = CinematicAnimator.Glitch(this, intensity, duration,
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Matrix reveal animation
        /// </summary>
        public AnimationHandle MatrixReveal(float duration = 2f, Action onComplete = null)
        {
            Cancel();
            currentAnimation = CinematicAnimator.MatrixReveal(this, duration,
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Scan line sweep
        /// </summary>
        public AnimationHandle ScanReveal(float duration = 0.5f, Action onComplete = null)
        {
            Cancel();
            // Passes default(Color), whose four components are all zero, as the sweep colour
            // argument.
            currentAnimation = CinematicAnimator.ScanLineSweep(this, default(Color), duration,
                new AnimationConfig { OnComplete = onComplete });
            return currentAnimation;
        }
        
        /// <summary>
        /// Show with fade
        /// </summary>
        public AnimationHandle Show(Action onComplete = null)
        {
            // Display is restored before fading, because an element with display None is not laid
            // out or drawn, so the fade would not be seen.
            style.display = DisplayStyle.Flex;
            return FadeIn(onComplete: onComplete);
        }
        
        /// <summary>
        /// Hide with fade and then set display none
        /// </summary>
        public AnimationHandle Hide(Action onComplete = null)
        {
            // The caller's callback is wrapped so that display becomes None only when the fade-out
            // completes, and only after that is the caller's onComplete invoked.
            return FadeOut(onComplete: () =>
            {
                style.display = DisplayStyle.None;
                onComplete?.Invoke();
            });
        }
        
        /// <summary>
        /// Show with Matrix-style reveal
        /// </summary>
        public AnimationHandle ShowWithMatrixReveal(float duration = 2f, Action onComplete = null)
        {
            // Makes the panel part of the layout but fully transparent, so the matrix reveal
            // starts from a hidden state.
            style.display = DisplayStyle.Flex;
            style.opacity = 0f;
            return MatrixReveal(duration, onComplete);
        }
        
        /// <summary>
        /// Cancel current animation
        /// </summary>
        public void Cancel()
        {
            // Only an unfinished handle is cancelled. The field is then cleared either way.
            if (currentAnimation != null && !currentAnimation.IsComplete)
            {
                currentAnimation.Cancel();
            }
            currentAnimation = null;
        }
        
        /// <summary>
        /// Reset all transform properties
        /// </summary>
        public void ResetTransform()
        {
            // Cancels first so a running animation does not keep changing these styles after they
            // are reset. Display is left as it was.
            Cancel();
            style.opacity = 1f;
            style.translate = new Translate(0, 0);
            style.scale = new Scale(Vector3.one);
        }
        
        #region UxmlFactory for UI Builder support
        
        /// <summary>
        /// Hides VisualElement's nested factory so UXML builds an AnimatedPanel.
        /// </summary>
        public new class UxmlFactory : UxmlFactory<AnimatedPanel, UxmlTraits> { }
        
        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            /// <summary>
            /// Each attribute default matches its property default: 0.3, 1.1 and false.
            /// </summary>
            UxmlFloatAttributeDescription m_FadeDuration = new UxmlFloatAttributeDescription
            {
                name = "fade-duration",
                defaultValue = 0.3f
            };
            
            UxmlFloatAttributeDescription m_PulseScale = new UxmlFloatAttributeDescription
            {
                name = "pulse-scale",
                defaultValue = 1.1f
            };
            
            UxmlBoolAttributeDescription m_AutoFadeIn = new UxmlBoolAttributeDescription
            {
                name = "auto-fade-in",
                defaultValue = false
            };
            
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                // Base traits apply the standard VisualElement attributes before the three
                // panel-specific values are copied onto the element.
                base.Init(ve, bag, cc);
                var element = ve as AnimatedPanel;
                element.FadeDuration = m_FadeDuration.GetValueFromBag(bag, cc);
                element.PulseScale = m_PulseScale.GetValueFromBag(bag, cc);
                element.AutoFadeIn = m_AutoFadeIn.GetValueFromBag(bag, cc);
            }
        }
        
        #endregion
    }
}
