/*
 * Drives UI Toolkit effects by scheduling repeating callbacks on a VisualElement's own scheduler.
 * Each timed effect keeps its progress in closure variables, writes an inline style or transform
 * on every tick, and stops through an Until predicate once its AnimationHandle reports complete or
 * cancelled. Those effects take an AnimationConfig for delay, easing and the OnUpdate and
 * OnComplete callbacks, and handles from Fade, Scale, Rotate, Blink and Pulse also go into a
 * per-element table so StopAllAnimations can cancel them together. Most Create methods instead
 * build and return a new element tree whose scheduled item has no end condition, drawing on shared
 * line, packet and path helpers. AnimateCompletion and ContractObjectiveComplete chain effects
 * with AnimationSequence, and the reward methods feed a static queue that shows one rising badge
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace CinematicUIAnimation
{
    /// <summary>
    /// Core animation engine for cinematic UI transitions.
    /// Uses the built-in UnityEngine.UIElements scheduler (VisualElement.schedule).
    /// </summary>
    public static class CinematicAnimator
    {
        /// <summary>
        /// Read only when a floating reward builds its icon label; while it is null the icon label
        /// keeps whatever font it inherits.
        /// </summary>
        public static Font IconFont { get; set; }
        // Default animation settings
        public static float DefaultDuration = 0.3f;
        public static EasingType DefaultEasing = EasingType.OutCubic;

        // Track active animations per element to prevent conflicts
        private static readonly Dictionary<VisualElement, List<AnimationHandle>> activeAnimations = new Dictionary<VisualElement, List<AnimationHandle>>();
        /// <summary>
        /// One generator shared by the effects here that pick random characters, offsets, speeds,
        /// colours or statuses. The completion particles use UnityEngine.Random instead.
        /// </summary>
        private static readonly System.Random random = new System.Random();

        #region Core Animation Methods
        /// <summary>
        /// Records a handle in activeAnimations, the per-element table that StopAllAnimations
        /// empties. Only Fade (and through it FadeIn, FadeOut and the MatrixReveal fallback),
        /// Scale, Rotate, Blink and Pulse call this, so handles from every other effect are never
        /// in the table. Registering does not cancel handles already listed for the element: two
        /// Fades on one element both run, and each writes opacity on its own ticks. Entries keep a
        /// reference to the element until pruning removes them.
        /// </summary>
        private static void Register(VisualElement element, AnimationHandle handle)
        {
            // With a null element or handle nothing is recorded and the handle's Element is left
            // as it was.
            if (element == null || handle == null) return;
            handle.Element = element;
            // Finished handles are dropped on each new one too, not only on a stop, so repeated
            // effects do not keep growing the dictionary.
            PruneDeadAnimations();

            // The list is created on an element's first registration; PruneDeadAnimations deletes
            // it again once none of its handles is running.
            if (!activeAnimations.ContainsKey(element))
            {
                activeAnimations[element] = new List<AnimationHandle>();
            }
            activeAnimations[element].Add(handle);
        }

        /// <summary>
        /// Stops all managed animations on a specific element.
        /// </summary>
        public static void StopAllAnimations(VisualElement element)
        {
            if (element == null) return;

            // Calls Cancel on each handle registered for this element and drops the entry. The
            // scheduled items check IsCancelled in their Until predicates, so they end on their
            // next check. Effects that never register are not reached here and keep running.
            if (activeAnimations.TryGetValue(element, out var handles))
            {
                foreach (var handle in handles)
                {
                    handle.Cancel();
                }
                handles.Clear();
                activeAnimations.Remove(element);
            }

            // Other elements' finished handles are swept too, so a stop also clears entries whose
            // animations ended on their own.
            PruneDeadAnimations();
        }

        /// <summary>
        /// Removes handles whose IsRunning is false from every list and deletes lists left empty.
        /// The emptied keys are gathered first and removed after the loop, because removing from a
        /// Dictionary while enumerating it throws; changing the value lists in place does not touch
        /// the dictionary and is allowed.
        /// </summary>
        private static void PruneDeadAnimations()
        {
            var keysToRemove = new List<VisualElement>();
            foreach (var kvp in activeAnimations)
            {
                kvp.Value.RemoveAll(h => !h.IsRunning);
                if (kvp.Value.Count == 0)
                {
                    keysToRemove.Add(kvp.Key);
                }
            }
            foreach (var key in keysToRemove)
            {
                activeAnimations.Remove(key);
            }
        }

        /// <summary>
        /// Animates the opacity of a VisualElement
        /// </summary>
        public static AnimationHandle Fade(VisualElement element, float targetOpacity, float duration = -1, AnimationConfig config = null)
        {
            // Without a config, AnimationConfig.Default supplies delay, easing, duration and
            // callbacks. A negative duration, the default -1, means "take config.Duration", so an
            // explicit 0.5 wins over whatever the config holds.
            if (config == null) config = AnimationConfig.Default;
            if (duration < 0) duration = config.Duration;

            // The start value is sampled once here. Changes to opacity made after the call are
            // overwritten from the first tick on. An inline opacity is read first, because the
            // resolved style only catches up with it on the next style pass (FadeIn sets 0 just
            // before this call).
            float startOpacity = element.style.opacity.keyword == StyleKeyword.Undefined ? element.style.opacity.value : element.resolvedStyle.opacity;
            // elapsed and lastTick live in the closure and belong to this one animation; lastTick
            // -1 marks that no tick has run yet.
            float elapsed = 0f;
            long lastTick = -1;
            var handle = new AnimationHandle();

            Register(element, handle);

            // The item runs on the element's own scheduler, every 16 ms after the config's Delay
            // (a Delay of 0.25 waits 250 ms), until the handle is complete or cancelled.
            var scheduledItem = element.schedule.Execute(timer =>
            {
                // Progress follows the real time between ticks, not the tick count or the frame
                // length, so the effect lasts about `duration` seconds when ticks are late, come
                // every few frames, or the game's time scale is 0.
                elapsed += lastTick < 0 ? Time.deltaTime : (timer.now - lastTick) / 1000f;
                lastTick = timer.now;
                // Progress is clamped to 0..1 before easing, so a tick that overshoots still lands
                // exactly on the target: with duration 0.3, elapsed 0.33 gives t 1.
                float t = Mathf.Clamp01(elapsed / duration);
                float easedT = Easing.Evaluate(config.Easing, t);

                // Opacity is written as an inline style each tick. If easing yields 0.25 on a fade
                // from 1 to 0, the element shows 0.75.
                element.style.opacity = Mathf.Lerp(startOpacity, targetOpacity, easedT);

                config.OnUpdate?.Invoke();

                // Completion is marked in the same tick that writes the final value, and
                // OnComplete runs after that write; the Until predicate then sees IsComplete and
                // ends the item.
                if (t >= 1f)
                {
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(16) // Roughly 60fps
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            // The handle is given the item it drives; the same five registered effects do this,
            // the other effects leave their handle without one.
            handle.SetScheduledItem(scheduledItem);
            return handle;
        }

        /// <summary>
        /// Fade in an element from 0 to 1
        /// </summary>
        public static AnimationHandle FadeIn(VisualElement element, float duration = -1, AnimationConfig config = null)
        {
            // Opacity 0 and display Flex are set before Fade samples its start, so the fade always
            // runs from 0 to 1 and an element hidden by FadeOut is shown again. With a Delay, the
            // element sits fully transparent and in layout during the wait.
            element.style.opacity = 0f;
            element.style.display = DisplayStyle.Flex;
            return Fade(element, 1f, duration, config);
        }

        /// <summary>
        /// Fade out an element from current to 0
        /// </summary>
        public static AnimationHandle FadeOut(VisualElement element, float duration = -1, AnimationConfig config = null)
        {
            // A passed config is used as it is, not copied: its OnComplete is replaced by a
            // wrapper that hides the element and then calls the previous callback, so a config
            // reused for a second FadeOut wraps twice. Without a config a fresh one is built,
            // which leaves AnimationConfig.Default untouched.
            var cfg = config ?? new AnimationConfig();
            var originalComplete = cfg.OnComplete;
            cfg.OnComplete = () =>
            {
                // Display None is applied only after the last opacity write, so the element keeps
                // its layout space for the whole fade and gives it up afterwards.
                element.style.display = DisplayStyle.None;
                originalComplete?.Invoke();
            };
            return Fade(element, 0f, duration, cfg);
        }
        #endregion

        #region Text and Number Effects

        /// <summary>
        /// Type out text character by character (typewriter effect)
        /// </summary>
        public static AnimationHandle Typewriter(Label label, string text, float charDelay = 0.03f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            // charIndex is the number of characters shown; each tick shows a prefix one character
            // longer.
            int charIndex = 0;
            var handle = new AnimationHandle();

            // The label is emptied right away, before any Delay, so it stays blank until the first
            // tick.
            label.text = "";

            // charDelay is seconds per character, turned into milliseconds for the interval: 0.03
            // gives a tick every 30 ms. This handle is not registered and gets no scheduled item,
            // so only its own IsComplete or IsCancelled ends the item.
            label.schedule.Execute(() =>
            {
                // Completion comes one tick after the last character: "Hi" shows "H", then "Hi",
                // and the third tick marks complete. An empty text completes on the first tick.
                if (charIndex < text.Length)
                {
                    label.text = text.Substring(0, ++charIndex);
                    config.OnUpdate?.Invoke();
                }
                else
                {
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every((long)(charDelay * 1000))
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            return handle;
        }

        /// <summary>
        /// Scramble text with random characters before settling on final text
        /// </summary>
        public static AnimationHandle Scramble(Label label, string finalText, float duration = 1f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            // Fill characters for the positions not yet revealed.
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!@#$%^&*";
            float elapsed = 0f;
            var handle = new AnimationHandle();

            label.schedule.Execute(() =>
            {
                // Elapsed advances a fixed 0.05 s per tick, matching the 50 ms interval, so the
                // effect lasts duration only while ticks arrive on time; late ticks stretch it.
                elapsed += 0.05f;
                float progress = Mathf.Clamp01(elapsed / duration);

                // Gradually reveal characters from left to right
                int revealedCount = Mathf.FloorToInt(progress * finalText.Length);

                // revealedCount is floored, so for "HELLO" with duration 1, elapsed 0.5 reveals 2
                // characters and the other three are random. The string is rebuilt from scratch on
                // every tick.
                string result = "";
                for (int i = 0; i < finalText.Length; i++)
                {
                    if (i < revealedCount)
                    {
                        result += finalText[i];
                    }
                    else if (finalText[i] == ' ')
                    {
                        // Spaces are kept in unrevealed positions, so word breaks show through the
                        // noise.
                        result += ' ';
                    }
                    else
                    {
                        // Each hidden position draws a fresh random character on every tick, so
                        // the noise keeps changing.
                        result += chars[random.Next(chars.Length)];
                    }
                }

                label.text = result;
                config.OnUpdate?.Invoke();

                // At full progress the final text is written outright before completion is marked;
                // an empty finalText completes once elapsed reaches duration.
                if (progress >= 1f)
                {
                    label.text = finalText;
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(50)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            return handle;
        }

        /// <summary>
        /// Animate numbers counting up or down
        /// </summary>
        public static AnimationHandle Counter(Label label, float startValue, float endValue, string format = "F0", float duration = 1f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            float elapsed = 0f;
            long lastTick = -1;
            var handle = new AnimationHandle();

            label.schedule.Execute(timer =>
            {
                elapsed += lastTick < 0 ? Time.deltaTime : (timer.now - lastTick) / 1000f;
                lastTick = timer.now;
                // Counter, ProgressBar, Scale, Rotate, Blink, Pulse, Shake, Flash and
                // ScanLineSweep advance elapsed by real time between ticks, as Fade does, and
                // clamp or test it the same way.
                float t = Mathf.Clamp01(elapsed / duration);
                float easedT = Easing.Evaluate(config.Easing, t);
                // The value is interpolated as a float: from 0 to 100, an eased 0.417 gives 41.7
                // before formatting.
                float currentValue = Mathf.Lerp(startValue, endValue, easedT);

                // A format containing "{0}" is used as a composite format with the value rounded
                // to an int, so "{0} pts" shows "42 pts"; any other format is a numeric format
                // string on the float, so "F1" shows "41.7".
                if (format.Contains("{0}"))
                    label.text = string.Format(format, Mathf.RoundToInt(currentValue));
                else
                    label.text = currentValue.ToString(format);

                config.OnUpdate?.Invoke();

                if (t >= 1f)
                {
                    // The last tick writes endValue itself in the same format, so the label ends
                    // exactly on the target even when easing left the value a hair off.
                    if (format.Contains("{0}"))
                        label.text = string.Format(format, Mathf.RoundToInt(endValue));
                    else
                        label.text = endValue.ToString(format);

                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(16)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            return handle;
        }

        #endregion

        #region Progress and Transform Effects

        /// <summary>
        /// Animate a progress bar from 0 to target percentage
        /// </summary>
        public static AnimationHandle ProgressBar(VisualElement fillElement, float startPercent, float endPercent, float duration = 1f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            float elapsed = 0f;
            long lastTick = -1;
            var handle = new AnimationHandle();

            fillElement.schedule.Execute(timer =>
            {
                elapsed += lastTick < 0 ? Time.deltaTime : (timer.now - lastTick) / 1000f;
                lastTick = timer.now;
                float t = Mathf.Clamp01(elapsed / duration);
                float easedT = Easing.Evaluate(config.Easing, t);
                float currentPercent = Mathf.Lerp(startPercent, endPercent, easedT);

                // Percentages are used as given, on a 0..100 scale: from 20 to 80, an eased 0.5
                // sets the width to 50%.
                fillElement.style.width = Length.Percent(currentPercent);
                config.OnUpdate?.Invoke();

                if (t >= 1f)
                {
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(16)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            return handle;
        }

        /// <summary>
        /// Animate scale of an element
        /// </summary>
        public static AnimationHandle Scale(VisualElement element, float targetScale, float duration = 0.3f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            // Reads the inline scale and takes only x, so the start is uniform even if y differs.
            // A scale set only through a stylesheet is not read here; without an inline scale the
            // element is at its natural size, 1.
            float startScale = element.style.scale.keyword == StyleKeyword.Undefined ? element.style.scale.value.value.x : 1f; // Assuming uniform scale
            float elapsed = 0f;
            long lastTick = -1;
            var handle = new AnimationHandle();

            Register(element, handle);

            var scheduledItem = element.schedule.Execute(timer =>
            {
                elapsed += lastTick < 0 ? Time.deltaTime : (timer.now - lastTick) / 1000f;
                lastTick = timer.now;
                float t = Mathf.Clamp01(elapsed / duration);
                float easedT = Easing.Evaluate(config.Easing, t);
                float currentScale = Mathf.Lerp(startScale, targetScale, easedT);

                // Both axes get the same value each tick, so a non-uniform scale set earlier is
                // replaced by a uniform one. There is no reset at the end; the element keeps
                // targetScale.
                element.style.scale = new StyleScale(new Scale(new Vector2(currentScale, currentScale)));
                config.OnUpdate?.Invoke();

                if (t >= 1f)
                {
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(16)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            handle.SetScheduledItem(scheduledItem);
            return handle;
        }

        /// <summary>
        /// Rotate an element by degrees
        /// </summary>
        public static AnimationHandle Rotate(VisualElement element, float degrees, float duration = 1f, int iterations = 1, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            float startAngle = element.style.rotate.value.angle.value; // Degrees
            float elapsed = 0f;
            long lastTick = -1;
            var handle = new AnimationHandle();

            Register(element, handle);

            var scheduledItem = element.schedule.Execute(timer =>
            {
                elapsed += lastTick < 0 ? Time.deltaTime : (timer.now - lastTick) / 1000f;
                lastTick = timer.now;
                float t;

                // A negative iterations count loops forever: t wraps to 0 each cycle, so the angle
                // restarts from startAngle every duration. A 360-degree turn looks continuous; a
                // 90-degree one snaps back each cycle.
                if (iterations < 0) // Infinite
                {
                    t = (elapsed / duration) % 1f;
                }
                else
                {
                    // Finite mode spreads all turns over duration × iterations: 360 degrees,
                    // duration 1 and iterations 2 turn 720 degrees in 2 s, so at elapsed 0.5 t is
                    // 0.25 and the angle is start + 180.
                    t = Mathf.Clamp01(elapsed / (duration * iterations));
                }

                // totalDegrees is one cycle in loop mode and the whole sweep in finite mode, so
                // the same formula serves both.
                float totalDegrees = (iterations < 0) ? degrees : degrees * iterations;
                float currentAngle = startAngle + totalDegrees * t;

                element.style.rotate = new StyleRotate(new UnityEngine.UIElements.Rotate(Angle.Degrees(currentAngle)));
                config.OnUpdate?.Invoke();

                // Completion tests raw elapsed rather than t, and only when iterations is above 0;
                // with 0 or fewer iterations only a cancel ends the item.
                if (iterations > 0 && elapsed >= duration * iterations)
                {
                    // Resync to exact final position to prevent floating point drift
                    element.style.rotate = new StyleRotate(new UnityEngine.UIElements.Rotate(Angle.Degrees(startAngle + totalDegrees)));
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(16)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            handle.SetScheduledItem(scheduledItem);
            return handle;
        }

        #endregion

        #region Loop and React Effects

        /// <summary>
        /// Continuous blink effect (opacity toggle)
        /// </summary>
        public static AnimationHandle Blink(VisualElement element, float duration = 0.5f, int iterations = -1, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            // iterations counts whole on-off cycles: duration 0.5 with iterations 3 ends after 1.5
            // s. The default -1, or any value up to 0, leaves the blink running until it is
            // cancelled.
            float elapsed = 0f;
            long lastTick = -1;
            var handle = new AnimationHandle();

            Register(element, handle);

            var scheduledItem = element.schedule.Execute(timer =>
            {
                elapsed += lastTick < 0 ? Time.deltaTime : (timer.now - lastTick) / 1000f;
                lastTick = timer.now;

                // t is the fraction of the current cycle, so duration 0.5 makes one full on-off
                // cycle every 0.5 s.
                float t = (elapsed / duration) % 1f;

                // Use threshold for hard blink
                // First half of cycle = visible, second half = hidden
                element.style.opacity = (t < 0.5f) ? 1f : 0f;

                config.OnUpdate?.Invoke();

                // Check for completion if finite iterations
                if (iterations > 0 && elapsed >= duration * iterations)
                {
                    element.style.opacity = 1f; // Reset to visible on end
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(16)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            handle.SetScheduledItem(scheduledItem);
            return handle;
        }

        /// <summary>
        /// Subtle pulse scale effect (e.g., for buttons)
        /// </summary>
        public static AnimationHandle Pulse(VisualElement element, float scaleAmount = 1.1f, float duration = 0.3f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            float elapsed = 0f;
            long lastTick = -1;
            // halfDuration splits the pulse: with duration 0.3 the element grows to scaleAmount
            // over 0.15 s with OutQuad and shrinks back over the next 0.15 s with InQuad.
            float halfDuration = duration / 2.0f;
            var handle = new AnimationHandle();

            Register(element, handle);

            var scheduledItem = element.schedule.Execute(timer =>
            {
                elapsed += lastTick < 0 ? Time.deltaTime : (timer.now - lastTick) / 1000f;
                lastTick = timer.now;

                float currentScale;
                if (elapsed < halfDuration)
                {
                    // Scale up
                    float t = elapsed / halfDuration;
                    currentScale = Mathf.Lerp(1f, scaleAmount, Easing.Evaluate(EasingType.OutQuad, t));
                }
                else
                {
                    // Scale down
                    float t = (elapsed - halfDuration) / halfDuration;
                    currentScale = Mathf.Lerp(scaleAmount, 1f, Easing.Evaluate(EasingType.InQuad, t));
                }

                // The pulse always starts from scale 1, not the element's current scale, and
                // ignores config.Easing; only the delay and callbacks come from the config.
                element.style.scale = new StyleScale(new Scale(new Vector2(currentScale, currentScale)));
                config.OnUpdate?.Invoke();

                if (elapsed >= duration)
                {
                    // Reset to ensure no residual scale
                    element.style.scale = new StyleScale(new Scale(Vector2.one));
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(16)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            handle.SetScheduledItem(scheduledItem);
            return handle;
        }

        /// <summary>
        /// Pop up and back down (bounce) - easier method using transitions
        /// </summary>
        public static void Bounce(VisualElement element, float scale = 1.1f, float duration = 0.2f)
        {
            // Uses a USS transition instead of the ticking scheduler. The inline
            // transitionProperty and transitionDuration are replaced with scale at half the
            // duration, the scale jumps to the target so the style system eases toward it, and a
            // one-shot item sets it back to 1 after that same half, which transitions back.
            // Nothing is returned or registered, and the transition settings stay on the element
            // afterwards.
            if (element == null) return;

            // Apply transition properties
            element.style.transitionProperty = new List<StylePropertyName> { new StylePropertyName("scale") };
            element.style.transitionDuration = new List<TimeValue> { new TimeValue(duration / 2, TimeUnit.Second) };

            element.style.scale = new StyleScale(new Scale(new Vector2(scale, scale)));

            // Return to normal after delay
            element.schedule.Execute(() =>
            {
                // duration × 500 ms is half the duration in milliseconds: 0.2 s waits 100 ms, as
                // long as the grow transition takes.
                element.style.scale = new StyleScale(new Scale(new Vector2(1f, 1f)));
            }).StartingIn((long)(duration * 500)); // Half duration in ms
        }
        #endregion

        #region Complex Effects

        /// <summary>
        /// Horizontal shake effect (e.g., for wrong input)
        /// </summary>
        public static AnimationHandle Shake(VisualElement element, float intensity = 5f, float duration = 0.5f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            float elapsed = 0f;
            long lastTick = -1;
            // The translation is sampled once at the call; the last tick puts it back to that
            // value, so a move made during the shake is overwritten.
            Vector3 originalPos = element.transform.position;
            var handle = new AnimationHandle();
            element.schedule.Execute(timer =>
            {
                elapsed += lastTick < 0 ? Time.deltaTime : (timer.now - lastTick) / 1000f;
                lastTick = timer.now;
                // progress is not clamped: intensity decays linearly to 0 at duration, so
                // intensity 5 halfway through gives offsets within ±2.5 px.
                float progress = elapsed / duration;
                float currentIntensity = intensity * (1 - progress); // Decay

                // Random jitter
                float offsetX = (float)(random.NextDouble() * 2 - 1) * currentIntensity;
                // Each tick offsets both x and y by independent random amounts within
                // ±currentIntensity, measured from the sampled position rather than the previous
                // tick's.
                float offsetY = (float)(random.NextDouble() * 2 - 1) * currentIntensity;

                element.transform.position = originalPos + new Vector3(offsetX, offsetY, 0);
                config.OnUpdate?.Invoke();

                if (elapsed >= duration)
                {
                    element.transform.position = originalPos;
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(16)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);
            return handle;
        }

        /// <summary>
        /// Flash color effect (lerps from color to original background)
        /// </summary>
        public static AnimationHandle Flash(VisualElement element, Color flashColor, float duration = 0.5f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            var handle = new AnimationHandle();
            // The end colour is the background resolved at call time, sampled once; an inline
            // background set during the flash is overwritten on every tick.
            Color endColor = element.resolvedStyle.backgroundColor;

            float elapsed = 0f;
            long lastTick = -1;
            element.schedule.Execute(timer =>
            {
                elapsed += lastTick < 0 ? Time.deltaTime : (timer.now - lastTick) / 1000f;
                lastTick = timer.now;
                float t = Mathf.Clamp01(elapsed / duration);
                float easedT = Easing.Evaluate(config.Easing, t);

                // The colour moves from flashColor toward the sampled end colour; an eased 0.5
                // gives the midpoint of the two.
                element.style.backgroundColor = Color.Lerp(flashColor, endColor, easedT);
                config.OnUpdate?.Invoke();

                if (t >= 1f)
                {
                    element.style.backgroundColor = StyleKeyword.Null; // Reset to stylesheet
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(16) // ~60fps
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);
            return handle;
        }

        /// <summary>
        /// Jitters the element's translation, x scale and opacity at random for duration seconds
        /// and briefly shows red and cyan tinted overlays shifted in opposite directions. Elapsed
        /// advances a fixed 0.033 s per 33 ms tick, and intensity falls from its full value to 0.6
        /// of it at the end, so at intensity 1 the last ticks jitter with a 42% chance. The
        /// overlays are children of the element and are removed on completion, together with a
        /// reset of position, scale and opacity.
        /// </summary>
        public static AnimationHandle Glitch(VisualElement element, float intensity = 1f, float duration = 0.5f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            float elapsed = 0f;
            // The translation is sampled once; every calm tick and the finish restore it.
            Vector3 originalPos = element.transform.position;
            var handle = new AnimationHandle();
            // Both overlays cover the element edge to edge, start hidden and ignore picking, so
            // they never take pointer events from what lies under them.
            var redOverlay = new VisualElement();
            redOverlay.style.position = Position.Absolute;
            redOverlay.style.top = redOverlay.style.left = redOverlay.style.right = redOverlay.style.bottom = 0;
            redOverlay.style.backgroundColor = new Color(1f, 0f, 0f, 0.15f);
            redOverlay.style.display = DisplayStyle.None;
            redOverlay.pickingMode = PickingMode.Ignore;
            element.Add(redOverlay);

            var cyanOverlay = new VisualElement();
            cyanOverlay.style.position = Position.Absolute;
            cyanOverlay.style.top = cyanOverlay.style.left = cyanOverlay.style.right = cyanOverlay.style.bottom = 0;
            cyanOverlay.style.backgroundColor = new Color(0f, 1f, 1f, 0.15f);
            cyanOverlay.style.display = DisplayStyle.None;
            cyanOverlay.pickingMode = PickingMode.Ignore;
            element.Add(cyanOverlay);

            element.schedule.Execute(() =>
            {
                elapsed += 0.033f;
                float t = elapsed / duration;
                float currentIntensity = intensity * (1f - t * 0.4f);

                // About 70% × intensity of ticks jitter; the others restore position, scale and
                // opacity and hide both overlays.
                if (random.NextDouble() < 0.7 * currentIntensity)
                {
                    // Offsets reach ±15 px horizontally and ±8 px vertically at full intensity,
                    // scaled down as intensity decays.
                    float offsetX = (float)(random.NextDouble() * 2 - 1) * 15f * currentIntensity;
                    float offsetY = (float)(random.NextDouble() * 2 - 1) * 8f * currentIntensity;
                    element.transform.position = originalPos + new Vector3(offsetX, offsetY, 0);
                    if (random.NextDouble() < 0.5 * currentIntensity)
                    {
                        redOverlay.style.display = DisplayStyle.Flex;
                        cyanOverlay.style.display = DisplayStyle.Flex;
                        // The overlays move half the offset, red along it and cyan against it, so
                        // the colour fringes split around the jittered element.
                        redOverlay.style.translate = new StyleTranslate(new Translate(offsetX * 0.5f, offsetY * 0.5f));
                        cyanOverlay.style.translate = new StyleTranslate(new Translate(-offsetX * 0.5f, -offsetY * 0.5f));
                    }
                    if (random.NextDouble() < 0.2 * currentIntensity)
                    {
                        // Stretch changes only the x scale, by up to ±20% at full intensity; a
                        // later jitter tick without a stretch keeps the last one until a calm tick
                        // resets it.
                        float stretchX = 1f + (float)(random.NextDouble() * 2 - 1) * 0.2f * currentIntensity;
                        element.style.scale = new StyleScale(new Scale(new Vector2(stretchX, 1f)));
                    }
                    // Opacity dips to 0.4 on about 10% × intensity of jitter ticks and is 1 on the
                    // others.
                    element.style.opacity = (random.NextDouble() < 0.1 * currentIntensity) ? 0.4f : 1f;
                }
                else
                {
                    element.transform.position = originalPos;
                    element.style.scale = new StyleScale(new Scale(Vector2.one));
                    element.style.opacity = 1f;
                    redOverlay.style.display = DisplayStyle.None;
                    cyanOverlay.style.display = DisplayStyle.None;
                }

                config.OnUpdate?.Invoke();

                // On the final tick both overlays leave the element's children and the transform,
                // scale and opacity return to their resting values before completion is reported.
                if (elapsed >= duration)
                {
                    element.Remove(redOverlay);
                    element.Remove(cyanOverlay);
                    element.transform.position = originalPos;
                    element.style.scale = new StyleScale(new Scale(Vector2.one));
                    element.style.opacity = 1f;
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(33)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);
            return handle;
        }


        /// <summary>
        /// Matrix-style reveal of text within a bounding box.
        /// Creates a falling character overlay that fades out while the actual text fades in.
        /// </summary>
        public static AnimationHandle MatrixReveal(VisualElement element, float duration = 2f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;

            // Without a parent there is nowhere to put the overlay beside the element, so a plain
            // FadeIn over the same duration is returned instead.
            var parent = element.parent;
            if (parent == null)
            {
                // Fallback
                return FadeIn(element, duration, config);
            }

            // Make sure parent is positioning context
            if (parent.resolvedStyle.position != Position.Absolute && parent.resolvedStyle.position != Position.Relative)
            {
                parent.style.position = Position.Relative;
            }

            // Create an overlay inside parent exactly covering the clipping box
            VisualElement overlay = new VisualElement();
            overlay.name = "MatrixOverlay";
            overlay.style.position = Position.Absolute;
            // Overflow hidden clips the falling characters to the overlay, which is resized to the
            // element's box on every tick.
            overlay.style.overflow = Overflow.Hidden;
            overlay.style.backgroundColor = new Color(0f, 0.08f, 0f, 0.15f); // Faint green tint during reveal
            overlay.pickingMode = PickingMode.Ignore;
            parent.Add(overlay);
            // BringToFront makes the overlay the parent's last child, so it draws over the
            // element.
            overlay.BringToFront();

            // Make the real element transparent at the start of the reveal
            element.style.opacity = 0f;
            element.style.display = DisplayStyle.Flex;

            float elapsed = 0f;
            float dwellTime = 0.6f; // Glitchy lingering after text reveal
            var handle = new AnimationHandle();

            // Pool of characters for columns (ASCII, symbols, kana)
            var charPool = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789$+-*/=%\"'#&_(),.;:?!\\|{}<>[]^~あいうえおかきくけこサシスセソタチツテト".ToCharArray();

            // Columns are 12 px apart. Before the first layout the element's width is 0, so 400 px
            // is assumed: ceil(400 / 12) gives 34 columns.
            int colWidth = 12;
            float elementWidth = element.layout.width > 0 ? element.layout.width : 400;
            int numCols = Mathf.CeilToInt(elementWidth / colWidth);
            var cols = new List<MatrixColumnData>();
            for (int i = 0; i < numCols; i++)
            {
                var root = new VisualElement();
                root.style.position = Position.Absolute;
                root.style.left = i * colWidth;
                root.style.top = 0;
                root.style.bottom = 0;
                overlay.Add(root);

                // Each column falls at 250 to 650 px per second and starts up to 300 px above the
                // top, so the columns enter at different moments.
                cols.Add(new MatrixColumnData
                {
                    Root = root,
                    Speed = 250f + (float)(random.NextDouble() * 400f),
                    HeadY = -(float)(random.NextDouble() * 300f)
                });
            }

            element.schedule.Execute(() =>
            {
                // dt is a fixed 0.033 s per 33 ms tick, not measured time, so late ticks slow the
                // whole reveal.
                float dt = 0.033f;
                elapsed += dt;

                float progress = Mathf.Clamp01(elapsed / duration);

                // The overlay is repositioned from the element's layout every tick, so it follows
                // the element if layout changes or completes during the reveal.
                overlay.style.left = element.layout.x;
                overlay.style.top = element.layout.y;
                overlay.style.width = element.layout.width;
                overlay.style.height = element.layout.height;

                // increase opacity as rain picks up
                element.style.opacity = Mathf.Lerp(0f, 1f, Easing.Evaluate(EasingType.InQuad, progress));

                // For dwell time, shrink overlay opacity at the end to fade it out smoothly
                if (elapsed > duration)
                {
                    // dwellFade runs from 0 to 1 over the 0.6 s dwell: 0.3 s past duration the
                    // overlay is at half opacity.
                    float dwellFade = (elapsed - duration) / dwellTime;
                    overlay.style.opacity = 1f - dwellFade;
                }

                foreach (var col in cols)
                {
                    // oldY keeps the head position from before this tick's move, for the
                    // row-crossing test.
                    float oldY = col.HeadY;
                    col.HeadY += col.Speed * dt;

                    // Spawn a new character when head has moved down a character height (10px)
                    if (Mathf.FloorToInt(col.HeadY / 10f) > Mathf.FloorToInt(oldY / 10f))
                    {
                        // Only one character spawns per tick even when a fast head crosses several
                        // 10 px rows; at 650 px/s a tick moves about 21 px.
                        var charLabel = new Label(charPool[random.Next(charPool.Length)].ToString());
                        charLabel.style.position = Position.Absolute;
                        charLabel.style.left = 0;
                        charLabel.style.top = col.HeadY;
                        charLabel.style.fontSize = 8;
                        charLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
                        charLabel.style.color = new Color(0.9f, 1f, 0.9f, 1f); // Bright head of tracer
                        col.Root.Add(charLabel);
                    }

                    // The loop starts at childCount - 2, skipping the last child, the most recent
                    // character, which keeps its bright head colour until a newer one is added. It
                    // walks backwards so RemoveAt does not shift indices still to be visited.
                    for (int k = col.Root.childCount - 2; k >= 0; k--)
                    {
                        if (col.Root.ElementAt(k) is Label l)
                        {
                            // Alpha falls 15% per tick, and by a further 10% during the dwell.
                            // From 1 a character drops below 0.05 on its 19th fade, about 0.63 s
                            // at 33 ms ticks, and is removed. The first fade also turns it from
                            // the head colour to green.
                            float newAlpha = l.style.color.value.a * 0.85f;
                            if (elapsed > duration)
                            {
                                newAlpha *= 0.9f;
                            }

                            if (newAlpha < 0.05f)
                            {
                                col.Root.RemoveAt(k);
                            }
                            else
                            {
                                l.style.color = new Color(0f, 0.85f, 0.25f, newAlpha);
                            }
                        }
                    }
                }

                config.OnUpdate?.Invoke();

                // The end test also fires on a cancelled handle, removing the overlay and
                // reporting completion; after a cancel the element keeps whatever opacity the last
                // tick set.
                if (elapsed >= duration + dwellTime || handle.IsCancelled)
                {
                    if (overlay.parent != null) overlay.parent.Remove(overlay);
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(33) // ~30fps
            .StartingIn((long)(config.Delay * 1000))
            // Only completion stops the item: after a cancel one more tick runs, so the end branch
            // removes the overlay.
            .Until(() => handle.IsComplete);

            return handle;
        }

        /// <summary>
        /// Per-column state shared by MatrixReveal and CreateMatrixRain: Root holds the column's
        /// character labels, Speed is in pixels per simulated second, and HeadY is the head's y in
        /// pixels, negative while still above the top.
        /// </summary>
        private class MatrixColumnData
        {
            public VisualElement Root;
            public float Speed;
            public float HeadY;
        }

        #endregion

        #region Hacking & Cyber Visualization Effects

        /// <summary>
        /// Spectral waveform visualizer (tapered random bars showing voiceprint/spectral analysis).
        /// </summary>
        public static VisualElement CreateSpectralWaveform(int barCount = 15, Color color = default, float height = 30f, bool tapered = true)
        {
            // default(Color) is all zero, so that exact colour cannot be requested and is swapped
            // for the built-in teal.
            if (color == default) color = new Color(0.24f, 0.84f, 0.82f);

            var waveContainer = new VisualElement();
            waveContainer.style.flexDirection = FlexDirection.Row;
            waveContainer.style.alignItems = Align.Center;
            // alignItems Center keeps the bars vertically centred, so they grow up and down from
            // the middle line.
            waveContainer.style.height = height;

            var bars = new List<VisualElement>();
            for (int i = 0; i < barCount; i++)
            {
                var bar = new VisualElement();
                bar.style.width = 2;
                bar.style.marginRight = 1f;
                bar.style.backgroundColor = color;
                bar.style.height = 2f;
                bars.Add(bar);
                waveContainer.Add(bar);
            }

            float time = 0f;
            waveContainer.schedule.Execute(() =>
            {
                time += 0.15f;
                for (int i = 0; i < bars.Count; i++)
                {
                    // center is the bar's place across the row from 0 to 1, dividing by bars.Count
                    // - 1 so the first bar is 0 and the last is 1.
                    float center = (float)i / (bars.Count - 1);
                    float taperFactor = 1.0f;
                    if (tapered)
                    {
                        // The taper is a Gaussian around the middle: the middle bar keeps factor
                        // 1, while the end bars get exp(-0.25 / 0.08), about 0.044, and stay near
                        // the 2 px minimum.
                        taperFactor = Mathf.Exp(-Mathf.Pow(center - 0.5f, 2) / 0.08f);
                    }
                    
                    // time moves 0.15 per 50 ms tick and each bar samples Perlin noise 0.2 further
                    // along, so neighbouring bars move alike and the pattern drifts.
                    float noise = Mathf.PerlinNoise(time + i * 0.2f, 0f);
                    float h = Mathf.Lerp(2f, height, noise * taperFactor);
                    bars[i].style.height = h;
                    
                    // Peak glow when high
                    if (h > height * 0.8f)
                    {
                        bars[i].style.backgroundColor = Color.white;
                    }
                    else
                    {
                        bars[i].style.backgroundColor = color;
                    }
                }
            }).Every(50);

            return waveContainer;
        }

        /// <summary>
        /// Bars are 3 px wide with 2 px gaps and align to the bottom through FlexEnd, so they rise
        /// from the base. Every 80 ms each bar takes a height between 4 px and height from Perlin
        /// noise sampled along frame × 0.1, with a per-bar offset on both axes so the bars do not
        /// move in step.
        /// </summary>
        public static VisualElement CreateWaveform(int barCount = 10, Color color = default, float height = 20f)
        {
            if (color == default) color = new Color(0.24f, 0.84f, 0.82f);

            var waveContainer = new VisualElement();
            waveContainer.style.flexDirection = FlexDirection.Row;
            waveContainer.style.alignItems = Align.FlexEnd;
            waveContainer.style.height = height;

            var bars = new List<VisualElement>();
            for (int i = 0; i < barCount; i++)
            {
                var bar = new VisualElement();
                bar.style.width = 3;
                bar.style.marginRight = 2;
                bar.style.backgroundColor = color;
                bar.style.borderTopLeftRadius = bar.style.borderTopRightRadius = 1f;
                bar.style.height = 4;
                bars.Add(bar);
                waveContainer.Add(bar);
            }

            int frame = 0;
            waveContainer.schedule.Execute(() =>
            {
                frame++;
                for (int i = 0; i < bars.Count; i++)
                {
                    float noise = Mathf.PerlinNoise(frame * 0.1f + i * 0.3f, i * 0.5f);
                    float h = Mathf.Lerp(4, height, noise);
                    bars[i].style.height = h;
                }
            }).Every(80);

            return waveContainer;
        }

        /// <summary>
        /// Real-time scrolling pulse graph representing bio telemetry/heart rate.
        /// </summary>
        public static VisualElement CreatePulseGraph(float width = 200f, float height = 40f, Color color = default)
        {
            if (color == default) color = new Color(0.9f, 0.1f, 0.1f);

            var container = new VisualElement();
            container.style.width = width;
            container.style.height = height;
            container.style.overflow = Overflow.Hidden;
            container.style.backgroundColor = new Color(0, 0, 0, 0.2f);

            // points holds 40 y values starting flat at mid-height; the newest sample is always
            // the last.
            var points = new List<float>();
            int maxPoints = 40;
            for (int i = 0; i < maxPoints; i++) points.Add(height / 2f);

            float timer = 0;
            container.schedule.Execute(() =>
            {
                timer += 0.2f;
                // Every tick shifts the samples one place left, so the trace scrolls right to left
                // by one sample per 40 ms.
                for (int i = 0; i < points.Count - 1; i++)
                {
                    points[i] = points[i + 1];
                }

                // Pulse QRS complex
                float wave = height / 2f;
                float sineVal = Mathf.Sin(timer);
                // A beat happens only while |sin(timer)| exceeds 0.7: |sin| 0.9 gives spike 0.2,
                // so the fast sin(timer × 10) wiggle swings up to height × 0.4 × 0.2, 8% of the
                // height, around the centre.
                float spike = Mathf.Max(0f, Mathf.Abs(sineVal) - 0.7f);
                if (spike > 0f)
                {
                    wave = (height / 2f) - (Mathf.Sin(timer * 10) * height * 0.4f * spike);
                }
                points[points.Count - 1] = wave;

                // All segments are rebuilt each tick: the children are cleared and 39 new line
                // elements are added from the shifted samples.
                container.Clear();
                // dx spreads 40 samples across the width: 200 px gives about 5.13 px per step, so
                // the last sample lands on the right edge.
                float dx = width / (maxPoints - 1);
                for (int i = 0; i < points.Count - 1; i++)
                {
                    Vector2 p1 = new Vector2(i * dx, points[i]);
                    Vector2 p2 = new Vector2((i + 1) * dx, points[i + 1]);
                    var segment = CreateLineSegment(p1, p2, color, 1.5f);
                    container.Add(segment);
                }
            }).Every(40);

            return container;
        }

        /// <summary>
        /// Circular radar with rotating searchlight sweep arm.
        /// </summary>
        public static VisualElement CreateCircularRadar(float size = 80f, Color color = default)
        {
            if (color == default) color = new Color(0.24f, 0.84f, 0.82f);

            var radarContainer = new VisualElement();
            radarContainer.style.width = radarContainer.style.height = size;
            radarContainer.style.borderLeftColor = radarContainer.style.borderRightColor = 
            radarContainer.style.borderBottomColor = radarContainer.style.borderTopColor = new Color(color.r, color.g, color.b, 0.3f);
            radarContainer.style.borderLeftWidth = radarContainer.style.borderRightWidth = 
            radarContainer.style.borderBottomWidth = radarContainer.style.borderTopWidth = 1f;
            // A 50% radius on every corner of the square container turns its 1 px border into a
            // circle.
            radarContainer.style.borderTopLeftRadius = radarContainer.style.borderTopRightRadius = 
            radarContainer.style.borderBottomLeftRadius = radarContainer.style.borderBottomRightRadius = Length.Percent(50f);

            var sweep = new VisualElement();
            sweep.style.position = Position.Absolute;
            sweep.style.width = size / 2f;
            sweep.style.height = 2f;
            sweep.style.backgroundColor = color;
            sweep.style.left = size / 2f;
            sweep.style.top = size / 2f;
            // The sweep starts at the centre and spans the radius; its transform origin is the
            // left middle, so rotation pivots on the centre.
            sweep.style.transformOrigin = new TransformOrigin(Length.Percent(0f), Length.Percent(50f), 0f);
            radarContainer.Add(sweep);

            float angle = 0f;
            radarContainer.schedule.Execute(() =>
            {
                // 4 degrees per 33 ms tick is one turn every 90 ticks, about 3 s; the angle keeps
                // growing without wrapping.
                angle += 4f;
                sweep.style.rotate = new StyleRotate(new Rotate(Angle.Degrees(angle)));
            }).Every(33);

            return radarContainer;
        }

        /// <summary>
        /// Dense matrix rain scrolling panel effect.
        /// </summary>
        public static VisualElement CreateMatrixRain(float width = 200f, float height = 200f, int density = 15)
        {
            var container = new VisualElement();
            container.style.width = width;
            container.style.height = height;
            container.style.overflow = Overflow.Hidden;
            container.style.backgroundColor = Color.black;

            var cols = new List<MatrixColumnData>();
            // density is the column spacing in pixels, so a larger value means fewer columns: 200
            // px at 15 gives ceil(13.3) = 14.
            int numCols = Mathf.CeilToInt(width / density);
            var charPool = ("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789$+-*/=%\"'#&_(),.;:?!\\|{}<>[]^~あいうえおかきくけこサシスセソタチツテト").ToCharArray();

            for (int i = 0; i < numCols; i++)
            {
                var root = new VisualElement();
                root.style.position = Position.Absolute;
                root.style.left = i * density;
                root.style.top = 0f;
                container.Add(root);

                // Speeds are 150 to 450 px per second and heads start anywhere up to one panel
                // height above the top.
                cols.Add(new MatrixColumnData
                {
                    Root = root,
                    Speed = 150f + (float)(random.NextDouble() * 300f),
                    HeadY = -(float)(random.NextDouble() * height)
                });
            }

            container.schedule.Execute(() =>
            {
                // dt is a fixed 0.05 s per 50 ms tick, not measured time.
                float dt = 0.05f;
                foreach (var col in cols)
                {
                    float oldY = col.HeadY;
                    col.HeadY += col.Speed * dt;

                    // Once the head is 100 px below the bottom it wraps to -50; on that tick the
                    // row test compares a low row with a much higher old one, so nothing spawns.
                    if (col.HeadY > height + 100f)
                    {
                        col.HeadY = -50f; // Reset to top
                    }

                    // Spawn a new character when head has moved down a character height (10px)
                    if (Mathf.FloorToInt(col.HeadY / 10f) > Mathf.FloorToInt(oldY / 10f))
                    {
                        var charLabel = new Label(charPool[random.Next(charPool.Length)].ToString());
                        charLabel.style.position = Position.Absolute;
                        charLabel.style.top = col.HeadY;
                        charLabel.style.fontSize = 8f;
                        charLabel.style.color = new Color(0.8f, 1f, 0.8f, 1f);
                        col.Root.Add(charLabel);
                    }

                    // Fade out trail
                    for (int k = col.Root.childCount - 2; k >= 0; k--)
                    {
                        // As in MatrixReveal the last child is skipped so the newest character
                        // stays bright; every child of a column root is a Label here.
                        var l = col.Root[k] as Label;
                        // Each tick keeps 90% of the alpha: from 1 a character falls below 0.05 on
                        // its 29th fade, about 1.45 s, and is removed.
                        float alpha = l.style.color.value.a * 0.9f;
                        if (alpha < 0.05f)
                        {
                            col.Root.RemoveAt(k);
                        }
                        else
                        {
                            l.style.color = new Color(0f, 0.7f, 0.2f, alpha);
                        }
                    }
                }
            }).Every(50);

            return container;
        }

        /// <summary>
        /// Flickering data stream panel showing hex or binary data.
        /// </summary>
        public static VisualElement CreateDataStream(int columns = 1, Color color = default, float width = 100f, bool binary = false)
        {
            if (color == default) color = new Color(0f, 1f, 0.4f, 0.7f);

            var container = new VisualElement();
            container.style.width = width;
            container.style.overflow = Overflow.Hidden;

            var streamLabels = new List<Label>();
            // Eight lines are built, each holding 16 grouped binary digits or 8 hex byte pairs.
            int numLabels = 8;
            for (int i = 0; i < numLabels; i++)
            {
                string content = binary ? GenerateBinaryString(16) : GenerateHexString(8);
                var lbl = new Label(content);
                lbl.style.color = color;
                lbl.style.fontSize = 9f;
                lbl.style.unityFontStyleAndWeight = FontStyle.Normal;
                lbl.style.marginBottom = 2f;
                streamLabels.Add(lbl);
                container.Add(lbl);
            }

            // Every 100 ms each line independently has a 30% chance of new random content; the
            // rest keep their text.
            container.schedule.Execute(() =>
            {
                foreach (var lbl in streamLabels)
                {
                    if (random.NextDouble() < 0.3) // 30% chance to flicker each tick
                    {
                        lbl.text = binary ? GenerateBinaryString(16) : GenerateHexString(8);
                    }
                }
            }).Every(100);

            return container;
        }

        /// <summary>
        /// Builds length random hex pairs separated by single spaces, 3 × length - 1 characters
        /// long, so 8 pairs give 23. Pair i fills slots 3i and 3i+1, and slot 3i+2 holds a space
        /// except after the last pair.
        /// </summary>
        private static string GenerateHexString(int length)
        {
            var chars = new char[length * 2 + length - 1];
            for (int i = 0; i < length; i++)
            {
                chars[i * 3] = "0123456789ABCDEF"[random.Next(16)];
                chars[i * 3 + 1] = "0123456789ABCDEF"[random.Next(16)];
                if (i < length - 1) chars[i * 3 + 2] = ' ';
            }
            return new string(chars);
        }

        /// <summary>
        /// Builds length random bits with a space after each group of four except at the end. The
        /// buffer holds length + (length - 1) / 4 characters, so 16 bits give 16 + 3 = 19 and 5
        /// bits give 6.
        /// </summary>
        private static string GenerateBinaryString(int length)
        {
            var chars = new char[length + (length - 1) / 4];
            int idx = 0;
            for (int i = 0; i < length; i++)
            {
                chars[idx++] = random.Next(2) == 0 ? '0' : '1';
                if ((i + 1) % 4 == 0 && i < length - 1)
                {
                    chars[idx++] = ' ';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Password cracking decryption effect.
        /// Randomizes characters until they lock into target characters progressively.
        /// </summary>
        public static AnimationHandle PasswordCracker(Label label, string targetPassword, float duration = 3f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            const string charPool = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!@#$%&*";
            int length = targetPassword.Length;
            var lockedIn = new bool[length];
            var currentChars = new char[length];
            // Every position starts as '*', but the first tick turns all unlocked ones into random
            // characters before anything is shown.
            for (int i = 0; i < length; i++) currentChars[i] = '*';

            float elapsed = 0f;
            // Each character gets an equal slice of duration: 3 s over 6 characters locks one
            // every 0.5 s, the last at about 3 s. An empty password makes the slice infinite, but
            // the first tick completes at once because nextLockIndex already equals length.
            float lockInterval = duration / length;
            int nextLockIndex = 0;
            var handle = new AnimationHandle();

            label.schedule.Execute(() =>
            {
                elapsed += 0.05f;

                // Progressively lock in characters
                if (nextLockIndex < length && elapsed >= lockInterval * (nextLockIndex + 1))
                {
                    // At most one character locks per tick, from left to right, so slices shorter
                    // than the 0.05 s step make the locks fall behind schedule.
                    lockedIn[nextLockIndex] = true;
                    currentChars[nextLockIndex] = targetPassword[nextLockIndex];
                    nextLockIndex++;
                }

                // Randomize non-locked characters
                for (int i = 0; i < length; i++)
                {
                    if (!lockedIn[i])
                    {
                        currentChars[i] = charPool[random.Next(charPool.Length)];
                    }
                }

                label.text = new string(currentChars);
                config.OnUpdate?.Invoke();

                // The text is set to targetPassword as soon as the last character locks.
                if (nextLockIndex >= length)
                {
                    label.text = targetPassword;
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(50)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            return handle;
        }

        /// <summary>
        /// Dynamic grid of cells (representing firewall or mainframe node status).
        /// </summary>
        public static VisualElement CreateFirewallGrid(int cols = 6, int rows = 4, float cellSize = 12f)
        {
            var gridContainer = new VisualElement();
            gridContainer.style.flexDirection = FlexDirection.Column;

            var cells = new List<VisualElement>();
            // The cells sit in row containers inside a column, while the flat cells list lets each
            // tick recolour all of them without walking the tree.
            for (int r = 0; r < rows; r++)
            {
                var rowEl = new VisualElement();
                rowEl.style.flexDirection = FlexDirection.Row;
                for (int c = 0; c < cols; c++)
                {
                    var cell = new VisualElement();
                    cell.style.width = cell.style.height = cellSize;
                    cell.style.marginRight = cell.style.marginBottom = 2f;
                    cell.style.backgroundColor = new Color(0.1f, 0.6f, 0.2f);
                    cell.style.borderTopLeftRadius = cell.style.borderTopRightRadius = 
                    cell.style.borderBottomLeftRadius = cell.style.borderBottomRightRadius = 2f;
                    cells.Add(cell);
                    rowEl.Add(cell);
                }
                gridContainer.Add(rowEl);
            }

            gridContainer.schedule.Execute(() =>
            {
                foreach (var cell in cells)
                {
                    // One roll per cell per 200 ms tick: below 0.05 red, below 0.15 amber, so 5%
                    // red, 10% amber and 85% green, with no memory of the cell's previous colour.
                    float roll = (float)random.NextDouble();
                    if (roll < 0.05f)
                    {
                        cell.style.backgroundColor = new Color(1f, 0.2f, 0.1f); // Threat detected
                    }
                    else if (roll < 0.15f)
                    {
                        cell.style.backgroundColor = new Color(1f, 0.8f, 0.1f); // Probing
                    }
                    else
                    {
                        cell.style.backgroundColor = new Color(0.1f, 0.6f, 0.2f); // Secure
                    }
                }
            }).Every(200);

            return gridContainer;
        }

        /// <summary>
        /// Three concentric encryption wheels rotating in opposite directions and varied speeds.
        /// </summary>
        public static VisualElement CreateEncryptionWheel(float size = 60f, Color color = default)
        {
            if (color == default) color = new Color(0.3f, 0.8f, 1f);

            var wheelContainer = new VisualElement();
            wheelContainer.style.width = wheelContainer.style.height = size;
            wheelContainer.style.justifyContent = Justify.Center;
            wheelContainer.style.alignItems = Align.Center;

            var rings = new List<VisualElement>();
            // speeds are added to each ring's angle per 33 ms tick; the middle ring's negative
            // value turns it the other way. The rings sit at 100%, 70% and 40% of size.
            float[] speeds = { 2f, -3f, 1.5f };
            float[] sizes = { size, size * 0.7f, size * 0.4f };

            for (int i = 0; i < 3; i++)
            {
                var ring = new VisualElement();
                ring.style.position = Position.Absolute;
                ring.style.width = ring.style.height = sizes[i];
                ring.style.borderTopWidth = ring.style.borderRightWidth = 
                ring.style.borderBottomWidth = ring.style.borderLeftWidth = 2f;
                // Only the top and right borders are in full colour and the other two are faint,
                // so the rotation shows on an otherwise round ring.
                ring.style.borderTopColor = ring.style.borderRightColor = color;
                ring.style.borderBottomColor = ring.style.borderLeftColor = new Color(color.r, color.g, color.b, 0.2f);
                ring.style.borderTopLeftRadius = ring.style.borderTopRightRadius = 
                ring.style.borderBottomLeftRadius = ring.style.borderBottomRightRadius = Length.Percent(50f);
                rings.Add(ring);
                wheelContainer.Add(ring);
            }

            float[] angles = new float[3];
            wheelContainer.schedule.Execute(() =>
            {
                for (int i = 0; i < rings.Count; i++)
                {
                    angles[i] += speeds[i];
                    rings[i].style.rotate = new StyleRotate(new Rotate((Angle)angles[i]));
                }
            }).Every(33);

            return wheelContainer;
        }

        /// <summary>
        /// Scrolling log of network port activity/status results.
        /// </summary>
        public static VisualElement CreatePortScanner(float width = 150f, int visiblePorts = 6)
        {
            var scannerContainer = new VisualElement();
            scannerContainer.style.width = width;
            scannerContainer.style.overflow = Overflow.Hidden;

            var portLabels = new List<Label>();
            // Port numbers count up from 1 and wrap back to 1 after 65535.
            int currentPort = 1;
            for (int i = 0; i < visiblePorts; i++)
            {
                var label = new Label();
                label.style.fontSize = 9f;
                label.style.marginBottom = 1f;
                portLabels.Add(label);
                scannerContainer.Add(label);
            }

            string[] statuses = { "OPEN", "CLOSED", "FILTERED", "TIMEOUT" };
            Color[] statusColors = { 
                new Color(0.2f, 1f, 0.3f), 
                new Color(0.5f, 0.5f, 0.5f), 
                new Color(1f, 0.8f, 0.2f), 
                new Color(1f, 0.3f, 0.2f) 
            };

            scannerContainer.schedule.Execute(() =>
            {
                // Move logs down
                for (int i = 0; i < portLabels.Count - 1; i++)
                {
                    // Each line takes the text and colour of the line after it, so index 0 holds
                    // the oldest entry and the new scan always appears at the bottom; the upper
                    // lines stay empty until visiblePorts ticks have passed.
                    portLabels[i].text = portLabels[i + 1].text;
                    portLabels[i].style.color = portLabels[i + 1].style.color.value;
                }

                // Spawn fresh port scan line
                int statusIdx = random.Next(statuses.Length);
                // The override makes CLOSED come out 70% of the time, 60% forced plus a quarter of
                // the remaining 40%; each other status gets 10%.
                if (random.NextDouble() < 0.6) statusIdx = 1; // Mostly closed ports

                int port = currentPort++;
                if (currentPort > 65535) currentPort = 1;

                // PadLeft(5) right-aligns the port in five characters, so port 80 shows as ":   80
                // CLOSED".
                string portStr = port.ToString().PadLeft(5);
                portLabels[portLabels.Count - 1].text = $":{portStr} {statuses[statusIdx]}";
                portLabels[portLabels.Count - 1].style.color = statusColors[statusIdx];
            }).Every(80);

            return scannerContainer;
        }

        /// <summary>
        /// Real-time interference/jitter typewriter on text.
        /// </summary>
        public static AnimationHandle GlitchText(Label label, float intensity = 0.5f, float duration = 1f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            // Text and colour are sampled at the call and restored on calm ticks and at the end,
            // so a change made to the label during the effect is overwritten.
            string originalText = label.text;
            Color originalColor = label.resolvedStyle.color;
            float elapsed = 0f;
            var handle = new AnimationHandle();

            label.schedule.Execute(() =>
            {
                // Elapsed advances a fixed 0.03 s per 30 ms tick, not measured time.
                elapsed += 0.03f;
                float progress = elapsed / duration;
                // Intensity drops linearly to half its value by the end, and the same number is
                // the chance of a glitch tick: intensity 0.5 starts at 50% and ends at 25%.
                float currentIntensity = intensity * (1f - progress * 0.5f);

                // An empty text has no character to replace, so it always shows the original.
                if (originalText.Length > 0 && random.NextDouble() < currentIntensity)
                {
                    var chars = originalText.ToCharArray();
                    // At least one character is replaced on each glitch tick.
                    int charsToGlitch = Mathf.Max(1, (int)(chars.Length * currentIntensity * 0.3f));
                    var noiseChars = "█▓▒░╔╗╚╝║═▄▀■□●○";
                    // charsToGlitch is 30% of the length times intensity, at least 1: 20
                    // characters at intensity 0.5 replace 3. Positions are drawn with repeats
                    // allowed, so fewer distinct characters may change.
                    for (int i = 0; i < charsToGlitch; i++)
                    {
                        int idx = random.Next(chars.Length);
                        chars[idx] = noiseChars[random.Next(noiseChars.Length)];
                    }
                    label.text = new string(chars);

                    // Shift color slightly
                    float r = originalColor.r + (float)(random.NextDouble() - 0.5) * currentIntensity;
                    float g = originalColor.g + (float)(random.NextDouble() - 0.5) * currentIntensity;
                    float b = originalColor.b + (float)(random.NextDouble() - 0.5) * currentIntensity;
                    // Each channel moves by up to ±intensity/2 from the original colour; the
                    // three-channel Color constructor sets alpha to 1.
                    label.style.color = new Color(r, g, b);
                }
                else
                {
                    label.text = originalText;
                    label.style.color = originalColor;
                }

                config.OnUpdate?.Invoke();

                if (progress >= 1f)
                {
                    label.text = originalText;
                    label.style.color = originalColor;
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(30)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            return handle;
        }

        /// <summary>
        /// Creates a horizontal line that sweeps from top to bottom of its parent container (like a scanner).
        /// </summary>
        public static VisualElement CreateScanLine(VisualElement parent, Color color = default, float scanSpeed = 2f, float lineHeight = 2f)
        {
            if (color == default) color = new Color(0.24f, 0.84f, 0.82f, 0.6f);

            var scanLine = new VisualElement();
            scanLine.style.position = Position.Absolute;
            scanLine.style.left = 0;
            scanLine.style.right = 0;
            scanLine.style.height = lineHeight;
            scanLine.style.backgroundColor = color;
            scanLine.style.top = 0;
            scanLine.style.borderTopWidth = 1f;
            scanLine.style.borderBottomWidth = 1f;
            scanLine.style.borderTopColor = scanLine.style.borderBottomColor = new Color(color.r, color.g, color.b, color.a * 0.5f);
            // The line is absolutely placed in parent and spans its width through left and right
            // 0; the ticking item is scheduled on parent, not on the line.
            parent.Add(scanLine);

            float yPos = 0f;
            parent.schedule.Execute(() =>
            {
                // Height is read every tick, so the sweep follows a resized parent; before layout
                // it is 0 and 100 px is assumed.
                float parentHeight = parent.resolvedStyle.height;
                if (parentHeight <= 0) parentHeight = 100f; // Fallback
                // scanSpeed is pixels per 16 ms tick, not per second: 2 px over a 100 px parent
                // wraps after 51 ticks, about 0.8 s, and restarts just above the top at
                // -lineHeight.
                yPos += scanSpeed;
                if (yPos > parentHeight)
                {
                    yPos = -lineHeight;
                }
                scanLine.style.top = yPos;
            }).Every(16);

            return scanLine;
        }

        /// <summary>
        /// A temporary one-shot scan effect that sweeps down across the element.
        /// </summary>
        public static AnimationHandle ScanLineSweep(VisualElement container, Color color = default, float duration = 1f, AnimationConfig config = null)
        {
            if (config == null) config = AnimationConfig.Default;
            if (color == default) color = new Color(0.24f, 0.84f, 0.82f, 0.8f);

            var scanLine = new VisualElement();
            scanLine.style.position = Position.Absolute;
            scanLine.style.left = 0;
            scanLine.style.right = 0;
            scanLine.style.height = 3f;
            scanLine.style.backgroundColor = color;
            scanLine.style.top = 0;
            // The line is added to the container and taken out again on the final tick.
            container.Add(scanLine);

            float elapsed = 0f;
            long lastTick = -1;
            var handle = new AnimationHandle();

            container.schedule.Execute(timer =>
            {
                elapsed += lastTick < 0 ? Time.deltaTime : (timer.now - lastTick) / 1000f;
                lastTick = timer.now;
                float t = Mathf.Clamp01(elapsed / duration);

                float parentHeight = container.resolvedStyle.height;
                if (parentHeight <= 0) parentHeight = 100f;

                // Position follows linear t, not config.Easing: halfway through, the line sits at
                // half the height and at 75% opacity.
                scanLine.style.top = t * parentHeight;
                scanLine.style.opacity = 1f - t * 0.5f;

                config.OnUpdate?.Invoke();

                if (t >= 1f)
                {
                    container.Remove(scanLine);
                    handle.MarkComplete();
                    config.OnComplete?.Invoke();
                }
            })
            .Every(16)
            .StartingIn((long)(config.Delay * 1000))
            .Until(() => handle.IsComplete || handle.IsCancelled);

            return handle;
        }
        #endregion

        #region Network Visualization Effects

        /// <summary>
        /// Network topology map with backbone spine structure.
        /// Single Gateway on the left with connections branching top/bottom.
        /// </summary>
        public static VisualElement CreateNetworkMap(
            List<NetworkNode> nodes,
            float width = 600f,
            float height = 300f,
            NetworkMapConfig config = null)
        {
            if (config == null) config = new NetworkMapConfig();

            var container = new VisualElement();
            // Relative positioning makes this container the origin for the absolutely placed
            // lines, nodes and packets.
            container.style.position = Position.Relative;
            container.style.width = width;
            container.style.height = height;

            // Build node lookup
            var nodeById = new Dictionary<string, NetworkNode>();
            foreach (var node in nodes)
            {
                nodeById[node.Id] = node;
            }

            // Calculate backbone layout: single Gateway
            var positions = new Dictionary<string, Vector2>();
            // The backbone runs along the vertical middle: the gateway sits at y = height / 2 and
            // clients above or below it.
            float centerY = height / 2f;
            // positions receives a point for the first Gateway and for every non-gateway node,
            // keyed by Id.
            CalculateNetworkLayout(nodes, positions, config, centerY);

            // Draw Gateway spine (horizontal line from Gateway to the rightmost node)
            var gatewayNode = nodes.FirstOrDefault(n => n.Type == NetworkNodeType.Gateway);
            if (gatewayNode != null && positions.ContainsKey(gatewayNode.Id))
            {
                // The rightmost x of any node, so the spine runs from the gateway to the last
                // client column.
                float spineEndX = positions.Max(kvp => kvp.Value.x);
                // Connect Gateway to the right edge (horizontal tail going right)
                var spine = CreateLineSegment(
                    positions[gatewayNode.Id],
                    new Vector2(spineEndX, centerY),
                    config.LineColor,
                    config.LineThickness);
                container.Add(spine);
            }

            // Draw client connections from Gateway to each client
            var connectionPaths = new List<List<Vector2>>();
            // Each client path has three points: the gateway, the backbone point in line with the
            // client, then the client. The same lists later guide the packets.
            foreach (var node in nodes)
            {
                if (node.Type != NetworkNodeType.Gateway && gatewayNode != null &&
                    positions.ContainsKey(gatewayNode.Id) && positions.ContainsKey(node.Id))
                {
                    var gatewayPos = positions[gatewayNode.Id];
                    var nodePos = positions[node.Id];

                    // Path from Gateway tail: horizontal right to client X, then vertical to client Y
                    var path = new List<Vector2> {
                        gatewayPos,
                        new Vector2(nodePos.x, centerY),
                        nodePos
                    };
                    connectionPaths.Add(path);

                    // Draw vertical branch from the backbone to the client
                    if (Mathf.Abs(nodePos.y - centerY) > 1f)
                    {
                        var vertLine = CreateLineSegment(
                            new Vector2(nodePos.x, centerY),
                            nodePos,
                            config.LineColor,
                            config.LineThickness);
                        container.Add(vertLine);
                    }
                }
            }

            // Draw nodes on top of lines
            foreach (var node in nodes)
            {
                // Nodes are added after all lines so they draw over them. Subtracting half
                // NodeSize centres the icon box, which sits at the top of the node element, on the
                // point.
                var pos = positions[node.Id];
                var nodeElement = CreateNetworkNodeElement(node, config);
                nodeElement.style.left = pos.x - config.NodeSize / 2f;
                nodeElement.style.top = pos.y - config.NodeSize / 2f;
                container.Add(nodeElement);
            }

            // Animate packets traveling along paths
            if (config.AnimatePackets && connectionPaths.Count > 0)
            {
                // With AnimatePackets false or no client paths the map is static and no item is
                // scheduled.
                var activePackets = new List<MapPacketData>();
                // spawnTimer starts at 0.5 so the first packet comes early: with PacketInterval 2
                // it spawns after about 94 ticks, then every 125 ticks.
                float spawnTimer = 0.5f;

                container.schedule.Execute(() =>
                {
                    // Time advances a fixed 0.016 per 16 ms tick, so PacketSpeed is pixels per
                    // simulated second: 120 moves about 1.92 px a tick.
                    float dt = 0.016f;
                    spawnTimer += dt;

                    // Spawn new packets
                    if (spawnTimer >= config.PacketInterval && connectionPaths.Count > 0)
                    {
                        spawnTimer = 0f;
                        var pathIdx = random.Next(connectionPaths.Count);
                        var path = connectionPaths[pathIdx];

                        // Randomly choose direction (client to gateway or gateway to client)
                        bool reverse = random.NextDouble() > 0.5;

                        var packet = CreatePacketElement(config.PacketColor, 6f);
                        container.Add(packet);
                        // A reversed path is a new copy, so the stored path keeps its order for
                        // later packets.
                        activePackets.Add(new MapPacketData
                        {
                            Element = packet,
                            Path = reverse ? new List<Vector2>(path.AsEnumerable().Reverse()) : path,
                            CurrentSegment = 0,
                            SegmentProgress = 0f,
                            Speed = config.PacketSpeed
                        });
                    }

                    // Update active packets
                    for (int i = activePackets.Count - 1; i >= 0; i--)
                    {
                        var packet = activePackets[i];
                        // A packet past its last segment is removed on the tick after it arrives;
                        // walking the list backwards keeps RemoveAt from skipping entries.
                        if (packet.CurrentSegment >= packet.Path.Count - 1)
                        {
                            container.Remove(packet.Element);
                            activePackets.RemoveAt(i);
                            continue;
                        }

                        var start = packet.Path[packet.CurrentSegment];
                        var end = packet.Path[packet.CurrentSegment + 1];
                        float segmentLen = Vector2.Distance(start, end);

                        // Progress is a fraction of the current segment, so the speed stays
                        // constant in pixels; segments shorter than 1 px count as 1 px to avoid
                        // dividing by zero. Progress beyond 1 is dropped when the segment
                        // advances, so each corner loses part of a step.
                        packet.SegmentProgress += (packet.Speed * dt) / Mathf.Max(segmentLen, 1f);

                        if (packet.SegmentProgress >= 1f)
                        {
                            packet.CurrentSegment++;
                            packet.SegmentProgress = 0f;
                        }

                        if (packet.CurrentSegment < packet.Path.Count - 1)
                        {
                            start = packet.Path[packet.CurrentSegment];
                            end = packet.Path[packet.CurrentSegment + 1];
                            var pos = Vector2.Lerp(start, end, packet.SegmentProgress);
                            packet.Element.style.left = pos.x - 3f;
                            packet.Element.style.top = pos.y - 3f;
                        }
                    }
                }).Every(16);
            }

            return container;
        }

        /// <summary>
        /// Places the first Gateway at x = 50 on the backbone and every other node in columns to
        /// its right, two per column, the first of each pair above the backbone and the second
        /// below. Clients are ordered by NetworkNodeType with a stable sort, so nodes of one type
        /// keep their list order. With HorizontalSpacing 150 the gateway sits at 50, clients 0 and
        /// 1 at 200, clients 2 and 3 at 350; without a gateway the first column is at 50.
        /// </summary>
        private static void CalculateNetworkLayout(
            List<NetworkNode> nodes,
            Dictionary<string, Vector2> positions,
            NetworkMapConfig config,
            float backboneY)
        {
            float columnX = 50f; // Start from left edge

            // Place Gateway at the left (tail start)
            var gateway = nodes.FirstOrDefault(n => n.Type == NetworkNodeType.Gateway);
            if (gateway != null)
            {
                positions[gateway.Id] = new Vector2(columnX, backboneY);
                columnX += config.HorizontalSpacing; // Gateway is NOT part of the loop
            }

            // Place clients along the horizontal tail
            var clients = nodes.Where(n => n.Type != NetworkNodeType.Gateway).OrderBy(n => n.Type).ToList();

            for (int i = 0; i < clients.Count; i++)
            {
                int pairIdx = i / 2;
                float x = columnX + pairIdx * config.HorizontalSpacing;

                // Alternate between top and bottom
                float y;
                if (i % 2 == 0)
                {
                    y = backboneY - config.VerticalSpacing; // Top
                }
                else
                {
                    y = backboneY + config.VerticalSpacing; // Bottom
                }

                positions[clients[i].Id] = new Vector2(x, y);
            }
        }

        /// <summary>
        /// Builds one node: a rounded NodeSize square holding the type's glyph, then the caption
        /// below it, capped at twice NodeSize wide and cut with an ellipsis. The outer element is
        /// NodeSize wide but taller than the square, which is why callers offset by half NodeSize
        /// to centre the square rather than the whole element.
        /// </summary>
        private static VisualElement CreateNetworkNodeElement(NetworkNode node, NetworkMapConfig config)
        {
            var icon = GetNodeIcon(node.Type);
            var container = new VisualElement();
            container.style.position = Position.Absolute;
            container.style.width = config.NodeSize;
            container.style.alignItems = Align.Center;

            var iconBox = new VisualElement();
            iconBox.style.width = iconBox.style.height = config.NodeSize;
            iconBox.style.backgroundColor = config.NodeColor;
            iconBox.style.borderTopLeftRadius = iconBox.style.borderTopRightRadius =
            iconBox.style.borderBottomLeftRadius = iconBox.style.borderBottomRightRadius = 6f;
            iconBox.style.borderTopWidth = iconBox.style.borderRightWidth =
            iconBox.style.borderBottomWidth = iconBox.style.borderLeftWidth = 2f;
            iconBox.style.borderTopColor = iconBox.style.borderRightColor =
            iconBox.style.borderBottomColor = iconBox.style.borderLeftColor = config.NodeBorderColor;
            iconBox.style.alignItems = Align.Center;
            iconBox.style.justifyContent = Justify.Center;

            var iconLabel = new Label(icon);
            iconLabel.style.fontSize = 16f;
            iconLabel.style.color = config.NodeBorderColor;
            iconLabel.style.unityTextAlign = TextAnchor.MiddleCenter;
            iconBox.Add(iconLabel);
            container.Add(iconBox);

            var label = new Label(node.Label);
            label.style.fontSize = 10f;
            label.style.color = config.LabelColor;
            label.style.marginTop = 4f;
            label.style.unityTextAlign = TextAnchor.MiddleCenter;
            label.style.maxWidth = config.NodeSize * 2;
            label.style.overflow = Overflow.Hidden;
            label.style.textOverflow = TextOverflow.Ellipsis;
            container.Add(label);

            return container;
        }

        /// <summary>
        /// Any type without its own case gets the fallback glyph.
        /// </summary>
        private static string GetNodeIcon(NetworkNodeType type)
        {
            return type switch
            {
                NetworkNodeType.Gateway => "◎",
                NetworkNodeType.Server => "▣",
                NetworkNodeType.Workstation => "▢",
                NetworkNodeType.Database => "⬡",
                NetworkNodeType.Firewall => "◈",
                _ => "●"
            };
        }

        /// <summary>
        /// Per-packet state for CreateNetworkMap: the point list it follows, the index of its
        /// current segment, its fraction along that segment, and its speed in pixels per simulated
        /// second.
        /// </summary>
        private class MapPacketData
        {
            public VisualElement Element;
            public List<Vector2> Path;
            public int CurrentSegment;
            public float SegmentProgress;
            public float Speed;
        }

        /// <summary>
        /// Per-packet state for CreateNetworkMesh. Beyond the path fields it carries the pause
        /// flag, a countdown in simulated seconds, the pause length and whether pausing is on, the
        /// last two copied from the config at spawn.
        /// </summary>
        private class MeshPacketData
        {
            public VisualElement Element;
            public List<Vector2> Path;
            public int CurrentSegment;
            public float SegmentProgress;
            public float Speed;
            public Color Color;
            public bool IsDwelling;
            public float DwellTimer;
            public float DwellTime;
            public bool EnableDwell;
        }

        /// <summary>
        /// Per-packet state for CreateNetworkTrace, where Progress is a distance in pixels along
        /// the whole path rather than a segment fraction, and LastNodeIndex is the last interior
        /// point the packet stopped at, so it never stops there twice.
        /// </summary>
        private class LinearPacketData
        {
            public VisualElement Element;
            public float Progress;
            public bool IsForward;
            public float Speed;
            public Color Color;
            public bool IsDwelling;
            public float DwellTimer;
            public int LastNodeIndex;
        }

        private class PacketData
        {
            public VisualElement Element;
            public float Progress;
            public bool IsForward;
            public bool IsRequest;
            public float Speed;
        }

        /// <summary>
        /// Creates a skip-loop style network mesh with populated nodes and struck-through paths.
        /// Uses a backbone-and-branches topology where a central trunk connects to various nodes,
        /// and large data packets travel back and forth along these non-uniform paths.
        /// </summary>
        public static VisualElement CreateNetworkMesh(
            int nodeCount = 6,
            float width = 300f,
            float height = 100f,
            NetworkTraceConfig config = null)
        {
            if (config == null) config = new NetworkTraceConfig();

            var container = new VisualElement();
            container.style.position = Position.Absolute;
            container.style.width = width;
            container.style.height = height;

            // Backbone horizontal trunk
            var points = new List<Vector2>();
            float centerY = height / 2f;
            // The gateway sits three node widths from the left edge and the last client the same
            // distance from the right, with the space between split evenly: width 300 and NodeSize
            // 8 give startX 24 and spacing (300 - 48) / 5 = 50.4 for 6 nodes.
            float startX = config.NodeSize * 3f; // Gateway offset from edge
            float spacingX = (width - 2 * startX) / (nodeCount - 1);

            points.Add(new Vector2(startX, centerY));

            for (int i = 1; i < nodeCount; i++)
            {
                float x = startX + i * spacingX;
                // Clients alternate a third of the height off the backbone, odd indices above and
                // even ones below; only the gateway sits on it.
                float yOffset = (i % 2 == 1 ? -1 : 1) * (height / 3f);
                points.Add(new Vector2(x, centerY + yOffset));
            }

            // Draw backbone trunk
            var trunk = CreateLineSegment(points[0], new Vector2(points.Max(p => p.x), centerY), config.LineColor, config.LineThickness);
            container.Add(trunk);

            // Build individual paths from Gateway to client
            var connectionPaths = new List<List<Vector2>>();
            // connectionPaths[i - 1] is the path to client i, an offset the spawn code relies on.
            for (int i = 1; i < nodeCount; i++)
            {
                var gatewayPos = points[0];
                var clientPos = points[i];
                var path = new List<Vector2>
                {
                    gatewayPos,
                    new Vector2(clientPos.x, centerY),
                    clientPos
                };
                connectionPaths.Add(path);

                // Draw connection line
                if (Mathf.Abs(clientPos.y - centerY) > 1f)
                {
                    var branch = CreateLineSegment(new Vector2(clientPos.x, centerY), clientPos, config.LineColor, config.LineThickness);
                    container.Add(branch);
                }
            }

            // Draw nodes
            var nodes = new List<VisualElement>();
            // Every point, the gateway included, becomes a round node centred on it, added after
            // the lines so it draws on top.
            foreach (var p in points)
            {
                var node = new VisualElement();
                node.style.position = Position.Absolute;
                node.style.width = node.style.height = config.NodeSize;
                node.style.left = p.x - config.NodeSize / 2f;
                node.style.top = p.y - config.NodeSize / 2f;
                node.style.backgroundColor = config.NodeColor;
                node.style.borderTopLeftRadius = node.style.borderTopRightRadius =
                node.style.borderBottomLeftRadius = node.style.borderBottomRightRadius = config.NodeSize / 2f;
                nodes.Add(node);
                container.Add(node);
            }

            // Packets
            var activePackets = new List<MeshPacketData>();
            // burstTimer starts at 0.5, so with the default 1.5 s interval the first burst comes
            // after about 1 s of ticks and the rest every 1.5 s.
            float burstTimer = 0.5f;

            container.schedule.Execute(() =>
            {
                float dt = 0.016f;
                burstTimer += dt;

                // Spawn bursts
                if (burstTimer >= config.BurstInterval)
                {
                    burstTimer = 0f;

                    for (int i = 0; i < config.PacketsPerBurst; i++)
                    {
                        // Next(1, nodeCount) yields a client index from 1 to nodeCount - 1, so the
                        // gateway is never a target.
                        int pathIdx = random.Next(1, nodeCount);
                        var path = connectionPaths[pathIdx - 1];
                        // Half the packets run client to gateway in ResponseColor on a reversed
                        // copy of the path; the rest run gateway to client in RequestColor.
                        bool isResponse = random.NextDouble() < 0.5;

                        var packetPath = isResponse ? new List<Vector2>(path.AsEnumerable().Reverse()) : path;

                        // Speed is jittered to 80 to 120% of PacketSpeed per packet, so a burst
                        // spreads out along its path.
                        var packet = new MeshPacketData
                        {
                            Element = CreatePacketElement(isResponse ? config.ResponseColor : config.RequestColor, config.PacketSize),
                            Path = packetPath,
                            CurrentSegment = 0,
                            SegmentProgress = 0f,
                            Speed = config.PacketSpeed * (0.8f + (float)random.NextDouble() * 0.4f),
                            Color = isResponse ? config.ResponseColor : config.RequestColor,
                            DwellTime = config.NodeDwellTime,
                            EnableDwell = config.EnableNodeDwell
                        };

                        container.Add(packet.Element);
                        activePackets.Add(packet);
                    }
                }

                // Update active packets
                for (int i = activePackets.Count - 1; i >= 0; i--)
                {
                    var packet = activePackets[i];

                    // Handle dwell time at nodes
                    if (packet.IsDwelling)
                    {
                        // A dwelling packet only counts down; it stays where the last move put it,
                        // on the path point it reached.
                        packet.DwellTimer -= dt;
                        if (packet.DwellTimer <= 0f)
                        {
                            packet.IsDwelling = false;
                        }
                        continue;
                    }

                    // Check if packet reached end
                    if (packet.CurrentSegment >= packet.Path.Count - 1)
                    {
                        container.Remove(packet.Element);
                        activePackets.RemoveAt(i);
                        continue;
                    }

                    var start = packet.Path[packet.CurrentSegment];
                    var end = packet.Path[packet.CurrentSegment + 1];
                    float segmentLen = Vector2.Distance(start, end);

                    packet.SegmentProgress += (packet.Speed * dt) / Mathf.Max(segmentLen, 1f);

                    // Move to next segment
                    if (packet.SegmentProgress >= 1f)
                    {
                        packet.CurrentSegment++;
                        packet.SegmentProgress = 0f;
                        // A packet that reaches an interior point of its path pauses there.
                        if (packet.EnableDwell && packet.CurrentSegment < packet.Path.Count - 1)
                        {
                            packet.IsDwelling = true;
                            packet.DwellTimer = packet.DwellTime;
                        }
                    }

                    // Right after a corner the position comes from the new segment at fraction 0,
                    // which puts the packet exactly on the point where it then dwells.
                    if (packet.CurrentSegment < packet.Path.Count - 1)
                    {
                        start = packet.Path[packet.CurrentSegment];
                        end = packet.Path[packet.CurrentSegment + 1];
                        var pos = Vector2.Lerp(start, end, packet.SegmentProgress);
                        packet.Element.style.left = pos.x - config.PacketSize / 2f;
                        packet.Element.style.top = pos.y - config.PacketSize / 2f;
                    }
                }
            }).Every(16); // ~60fps

            return container;
        }

        /// <summary>
        /// Settings read by CreateNetworkMap and its helpers. Sizes and spacing are pixels;
        /// PacketSpeed is pixels per simulated second and PacketInterval is seconds counted at
        /// 0.016 per 16 ms tick.
        /// </summary>
        public class NetworkMapConfig
        {
            public Color LineColor { get; set; } = new Color(0.3f, 0.5f, 0.6f, 0.6f);
            public Color NodeColor { get; set; } = new Color(0.2f, 0.5f, 0.7f, 1f);
            public Color NodeBorderColor { get; set; } = new Color(0.3f, 0.6f, 0.8f, 1f);
            public Color LabelColor { get; set; } = new Color(0.6f, 0.7f, 0.8f, 1f);
            public Color PacketColor { get; set; } = new Color(0.4f, 1f, 0.6f, 1f);
            public float NodeSize { get; set; } = 40f;
            public float LineThickness { get; set; } = 2f;
            public float PacketSpeed { get; set; } = 120f;
            public float PacketInterval { get; set; } = 2f;
            public bool AnimatePackets { get; set; } = true;
            public float HorizontalSpacing { get; set; } = 150f;
            public float VerticalSpacing { get; set; } = 80f;
        }

        /// <summary>
        /// Settings for CreateNetworkMesh and CreateNetworkTrace. Bidirectional and ShowNodePulse
        /// are read only by CreateNetworkTrace, while the mesh picks a direction per packet at
        /// random. PacketsPerBurst counts per direction in the trace, so a bidirectional burst
        /// there adds twice as many packets.
        /// </summary>
        public class NetworkTraceConfig
        {
            public Color LineColor { get; set; } = new Color(0.24f, 0.84f, 0.82f, 0.4f);
            public Color RequestColor { get; set; } = new Color(0.4f, 1f, 0.4f, 1f);
            public Color ResponseColor { get; set; } = new Color(1f, 0.6f, 0.2f, 1f);
            public Color NodeColor { get; set; } = new Color(0.24f, 0.84f, 0.82f, 1f);
            public float PacketSpeed { get; set; } = 100f;
            public float BurstInterval { get; set; } = 1.5f;
            public int PacketsPerBurst { get; set; } = 2;
            public bool Bidirectional { get; set; } = true;
            public bool ShowNodePulse { get; set; } = true;
            public float LineThickness { get; set; } = 2f;
            public float NodeSize { get; set; } = 8f;
            public float PacketSize { get; set; } = 6f;
            public float NodeDwellTime { get; set; } = 0.15f;  // Brief pause at nodes
            public bool EnableNodeDwell { get; set; } = true;
        }

        /// <summary>
        /// Id keys the layout positions, so two nodes with the same Id are both drawn at the point
        /// assigned last. Type picks the glyph and layout order, and Label is the caption.
        /// </summary>
        public class NetworkNode
        {
            public string Id { get; set; }
            public string Label { get; set; }
            public NetworkNodeType Type { get; set; }
            public List<string> ConnectedTo { get; set; } = new List<string>();
        }

        /// <summary>
        /// Declaration order is also the client layout order, since CalculateNetworkLayout sorts
        /// clients by this value: Server first, then Workstation, Database and Firewall.
        /// </summary>
        public enum NetworkNodeType
        {
            Gateway,
            Server,
            Workstation,
            Database,
            Firewall
        }

        /// <summary>
        /// Advanced bidirectional network animation with aggressive throughput.
        /// Packets travel Gateway to Client (request) and Client to Gateway (response).
        /// Large throughput visualization with many fast-moving packets.
        /// </summary>
        public static VisualElement CreateNetworkTrace(
            List<Vector2> pathPoints,
            NetworkTraceConfig config = null)
        {
            if (config == null) config = new NetworkTraceConfig();

            // The container fills its parent through zero insets, so pathPoints are in the
            // parent's coordinates.
            var container = new VisualElement();
            container.style.position = Position.Absolute;
            container.style.right = 0;
            container.style.bottom = 0;
            container.style.left = 0;
            container.style.top = 0;

            // Calculate total path length and segment lengths
            float totalLength = 0f;
            var segmentLengths = new List<float>();
            // nodeDistances holds the distance along the path at each point: for (0,0), (100,0),
            // (100,50) the lengths are 100 and 50, the distances 0, 100 and 150, and totalLength
            // 150.
            var nodeDistances = new List<float> { 0f }; // Distance at each node
            for (int i = 0; i < pathPoints.Count - 1; i++)
            {
                float len = Vector2.Distance(pathPoints[i], pathPoints[i + 1]);
                segmentLengths.Add(len);
                totalLength += len;
                nodeDistances.Add(totalLength);
            }

            // Draw line segments
            for (int i = 0; i < pathPoints.Count - 1; i++)
            {
                var segment = CreateLineSegment(pathPoints[i], pathPoints[i + 1], config.LineColor, config.LineThickness);
                container.Add(segment);
            }

            // Draw node circles
            var nodes = new List<VisualElement>();
            foreach (var point in pathPoints)
            {
                var node = new VisualElement();
                node.style.position = Position.Absolute;
                node.style.height = node.style.width = config.NodeSize;
                node.style.left = point.x - config.NodeSize / 2;
                node.style.top = point.y - config.NodeSize / 2;
                node.style.backgroundColor = config.NodeColor;
                node.style.borderTopLeftRadius = node.style.borderTopRightRadius =
                node.style.borderBottomLeftRadius = node.style.borderBottomRightRadius = config.NodeSize / 2;
                nodes.Add(node);
                container.Add(node);
            }

            // Packet tracking
            var activePackets = new List<LinearPacketData>();
            // burstTimer starts at 0, so the first burst comes after one full BurstInterval of
            // ticks.
            float burstTimer = 0f;

            container.schedule.Execute(() =>
            {
                float dt = 0.016f;
                burstTimer += dt;

                // Spawn burst of packets
                if (burstTimer >= config.BurstInterval)
                {
                    burstTimer = 0f;

                    // Forward packets (Gateway to Client)
                    for (int i = 0; i < config.PacketsPerBurst; i++)
                    {
                        var packet = CreatePacketElement(config.RequestColor, config.PacketSize);
                        container.Add(packet);
                        // Forward packets start at 0, -15, -30 and so on, hidden until they reach
                        // the path, so a burst enters as a short train. LastNodeIndex -1 leaves
                        // every interior point still able to stop them.
                        activePackets.Add(new LinearPacketData
                        {
                            Element = packet,
                            Progress = -i * 15f, // Stagger
                            IsForward = true,
                            Speed = config.PacketSpeed * (0.8f + (float)random.NextDouble() * 0.4f),
                            Color = config.RequestColor,
                            IsDwelling = false,
                            DwellTimer = 0f,
                            LastNodeIndex = -1
                        });
                    }

                    // Backward packets (Client to Gateway) - bidirectional
                    if (config.Bidirectional)
                    {
                        for (int i = 0; i < config.PacketsPerBurst; i++)
                        {
                            var packet = CreatePacketElement(config.ResponseColor, config.PacketSize);
                            container.Add(packet);
                            // Backward packets start at the end and beyond it in 15 px steps,
                            // mirroring the forward stagger; LastNodeIndex equal to the point
                            // count plays the same role as -1 going forward.
                            activePackets.Add(new LinearPacketData
                            {
                                Element = packet,
                                Progress = totalLength + i * 15f, // Start from end
                                IsForward = false,
                                Speed = config.PacketSpeed * (0.8f + (float)random.NextDouble() * 0.4f),
                                Color = config.ResponseColor,
                                IsDwelling = false,
                                DwellTimer = 0f,
                                LastNodeIndex = pathPoints.Count
                            });
                        }
                    }
                }

                // Update all packets (iterate backwards for safe removal)
                for (int i = activePackets.Count - 1; i >= 0; i--)
                {
                    var packet = activePackets[i];

                    // Handle dwell time at nodes
                    if (packet.IsDwelling)
                    {
                        packet.DwellTimer -= dt;
                        if (packet.DwellTimer <= 0f)
                        {
                            packet.IsDwelling = false;
                        }
                        continue;
                    }

                    // Update position based on direction
                    if (packet.IsForward)
                    {
                        packet.Progress += packet.Speed * dt;
                    }
                    else
                    {
                        packet.Progress -= packet.Speed * dt;
                    }

                    // Check node crossings for dwell
                    if (config.EnableNodeDwell)
                    {
                        // Only interior points are checked, n from 1 to Count - 2; the end points
                        // belong to the arrival test. A forward packet stops at node n once its
                        // distance passes nodeDistances[n] and it has not stopped there yet, snaps
                        // onto the node and breaks out, so at most one node is handled per tick.
                        for (int n = 1; n < nodeDistances.Count - 1; n++)
                        {
                            bool crossedForward = packet.IsForward && packet.LastNodeIndex < n && packet.Progress >= nodeDistances[n];
                            bool crossedBack = !packet.IsForward && packet.LastNodeIndex > n && packet.Progress <= nodeDistances[n];

                            if (crossedForward || crossedBack)
                            {
                                packet.LastNodeIndex = n;
                                packet.IsDwelling = true;
                                // The pause is randomised to 50 to 150% of NodeDwellTime: 0.15
                                // gives 0.075 to 0.225 s.
                                packet.DwellTimer = config.NodeDwellTime * (0.5f + (float)random.NextDouble());
                                packet.Progress = nodeDistances[n]; // Snap to node

                                if (config.ShowNodePulse)
                                {
                                    PulseNode(nodes[n], packet.Color, config.NodeColor);
                                }
                                break;
                            }
                        }
                    }

                    // Check if packet reached end
                    if ((packet.IsForward && packet.Progress >= totalLength) ||
                        (!packet.IsForward && packet.Progress <= 0f))
                    {
                        // Arrival pulses the far end node, the last for a forward packet and the
                        // first for a backward one, before the packet element is removed.
                        if (config.ShowNodePulse)
                        {
                            int endNodeIndex = packet.IsForward ? nodes.Count - 1 : 0;
                            PulseNode(nodes[endNodeIndex], packet.Color, config.NodeColor);
                        }
                        container.Remove(packet.Element);
                        activePackets.RemoveAt(i);
                        continue;
                    }

                    // Calculate current position
                    float distance = Mathf.Clamp(packet.Progress, 0f, totalLength);
                    var pos = GetPositionAlongPath(pathPoints, segmentLengths, distance);
                    packet.Element.style.left = pos.x - config.PacketSize / 2f;
                    packet.Element.style.top = pos.y - config.PacketSize / 2f;
                    packet.Element.style.display = (packet.Progress >= 0f && packet.Progress <= totalLength) ? DisplayStyle.Flex : DisplayStyle.None;
                }
            }).Every(16); // ~60fps

            return container;
        }

        /// <summary>
        /// A round dot with radius half its size and a 2 px border in the same colour at 40% alpha.
        /// It is absolute, so callers place it with left and top at the centre minus half the size.
        /// </summary>
        private static VisualElement CreatePacketElement(Color color, float size)
        {
            var packet = new VisualElement();
            packet.style.position = Position.Absolute;
            packet.style.width = packet.style.height = size;
            packet.style.backgroundColor = color;
            packet.style.borderTopLeftRadius = packet.style.borderTopRightRadius =
            packet.style.borderBottomLeftRadius = packet.style.borderBottomRightRadius = size / 2f;
            packet.style.borderTopWidth = packet.style.borderRightWidth =
            packet.style.borderBottomWidth = packet.style.borderLeftWidth = 2f;
            packet.style.borderTopColor = packet.style.borderRightColor =
            packet.style.borderBottomColor = packet.style.borderLeftColor = new Color(color.r, color.g, color.b, 0.4f);
            return packet;
        }

        /// <summary>
        /// Flashes the node in pulseColor at 1.5× scale, then after 150 ms restores originalColor
        /// and the scale. The node's colour is passed in, not read, because a pulse still running
        /// would give its own colour.
        /// </summary>
        private static void PulseNode(VisualElement node, Color pulseColor, Color originalColor)
        {
            node.style.backgroundColor = pulseColor;
            node.style.scale = new StyleScale(new UnityEngine.UIElements.Scale(new Vector2(1.5f, 1.5f)));

            node.schedule.Execute(() =>
            {
                node.style.backgroundColor = originalColor;
                node.style.scale = new StyleScale(new UnityEngine.UIElements.Scale(Vector2.one));
            }).ExecuteLater(150);
        }

        /// <summary>
        /// Creates a packet traveling along a "skip-loop" style path.
        /// Lines are struck through with packets moving continuously in a loop.
        /// </summary>
        public static VisualElement CreatePacketTrace(
            List<Vector2> pathPoints,
            Color lineColor = default,
            Color packetColor = default,
            float packetSpeed = 100f,
            int packetCount = 3)
        {
            if (lineColor == default) lineColor = new Color(0.24f, 0.84f, 0.82f, 0.4f);
            if (packetColor == default) packetColor = new Color(0.24f, 0.84f, 0.82f, 1f);

            var container = new VisualElement();
            container.style.position = Position.Absolute;
            container.style.right = 0;
            container.style.bottom = 0;
            container.style.left = 0;
            container.style.top = 0;

            // Calculate total path length
            float totalLength = 0f;
            var segmentLengths = new List<float>();
            for (int i = 0; i < pathPoints.Count - 1; i++)
            {
                float len = Vector2.Distance(pathPoints[i], pathPoints[i + 1]);
                segmentLengths.Add(len);
                totalLength += len;
            }

            // Draw line segments connecting points
            for (int i = 0; i < pathPoints.Count - 1; i++)
            {
                var segment = CreateLineSegment(pathPoints[i], pathPoints[i + 1], lineColor, 2f);
                container.Add(segment);
            }

            // Draw node circles
            foreach (var point in pathPoints)
            {
                // Node dots are 6 px, offset by 3 to centre them, while packets are 8 px and
                // offset by 4.
                var node = new VisualElement();
                node.style.position = Position.Absolute;
                node.style.height = node.style.width = 6;
                node.style.left = point.x - 3;
                node.style.top = point.y - 3;
                node.style.backgroundColor = packetColor;
                node.style.borderTopLeftRadius = node.style.borderTopRightRadius =
                node.style.borderBottomLeftRadius = node.style.borderBottomRightRadius = 3f;
                container.Add(node);
            }

            // Create packets
            var packets = new List<VisualElement>();
            var packetProgress = new List<float>();

            for (int i = 0; i < packetCount; i++)
            {
                var packet = CreatePacketElement(packetColor, 8f);
                packets.Add(packet);
                // Packets start evenly spaced along the path: 3 packets on a 300 px path start at
                // 0, 100 and 200.
                packetProgress.Add(i * (totalLength / packetCount)); // Stagger packets
                container.Add(packet);
            }

            // Animate packets continuously
            container.schedule.Execute(() =>
            {
                for (int i = 0; i < packets.Count; i++)
                {
                    // Speed is pixels per simulated second at 0.016 s per tick; past the end a
                    // packet wraps by subtracting totalLength, so the spacing survives the wrap.
                    packetProgress[i] += packetSpeed * 0.016f; // ~16ms per frame at 60fps
                    if (packetProgress[i] > totalLength)
                    {
                        packetProgress[i] -= totalLength; // Loop back
                    }

                    var pos = GetPositionAlongPath(pathPoints, segmentLengths, packetProgress[i]);
                    packets[i].style.left = pos.x - 4;
                    packets[i].style.top = pos.y - 4;
                }
            }).Every(16); // ~60fps

            return container;
        }

        /// <summary>
        /// Draws a line as a thin rectangle: width is the distance between the points, height the
        /// thickness, and it is rotated about its left middle by the direction angle. Because top
        /// is start.y minus half the thickness, the pivot lies exactly on start and the far end
        /// lands on end. For (0,0) to (30,40) the width is 50 and the angle about 53.13 degrees.
        /// </summary>
        private static VisualElement CreateLineSegment(Vector2 start, Vector2 end, Color color, float thickness)
        {
            var line = new VisualElement();
            line.style.position = Position.Absolute;
            line.style.backgroundColor = color;

            // Calculate line position and size
            float dx = end.x - start.x;
            float dy = end.y - start.y;
            float length = Mathf.Sqrt(dx * dx + dy * dy);
            float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;

            line.style.width = length;
            line.style.height = thickness;
            line.style.left = start.x;
            line.style.top = start.y - thickness / 2f;
            line.style.transformOrigin = new TransformOrigin(0, Length.Percent(50f));
            line.style.rotate = new StyleRotate(new UnityEngine.UIElements.Rotate(Angle.Degrees(angle)));

            return line;
        }

        /// <summary>
        /// Walks the segments until the accumulated length reaches distance and interpolates inside
        /// that segment: with lengths 100 and 50, distance 120 lands 20/50 = 0.4 along the second.
        /// A distance past the total returns the last point, and Vector2.Lerp clamps its fraction,
        /// so a negative distance gives the first point.
        /// </summary>
        private static Vector2 GetPositionAlongPath(List<Vector2> points, List<float> segmentLengths, float distance)
        {
            float accumulatedLength = 0f;

            for (int i = 0; i < segmentLengths.Count; i++)
            {
                if (accumulatedLength + segmentLengths[i] >= distance)
                {
                    // Position is within this segment
                    float segmentProgress = (distance - accumulatedLength) / segmentLengths[i];
                    return Vector2.Lerp(points[i], points[i + 1], segmentProgress);
                }
                accumulatedLength += segmentLengths[i];
            }

            // If we've gone beyond, return the last point
            return points[points.Count - 1];
        }
        #endregion

        #region Completion Animations

        /// <summary>
        /// Plays three steps in order: a cyan flash with a slight pulse, a faint glow overlay
        /// fading in over the element, then a dissolve in which the element shrinks and fades while
        /// twelve particles fly from its centre. onComplete is handed to the sequence's OnComplete.
        /// </summary>
        public static void AnimateCompletion(VisualElement element, Vector2? flowTarget = null, Action onComplete = null)
        {
            if (element == null) return;
            Color flashColor = new Color(0f, 1f, 1f, 1f);
            Sequence()
                .Then(finish =>
                {
                    // The step ends when the 0.4 s flash completes; the pulse runs alongside with
                    // no callback of its own.
                    Flash(element, flashColor, 0.4f, new AnimationConfig { OnComplete = finish });
                    Pulse(element, 1.02f, 0.4f, null);
                })
                .Then(finish =>
                {
                    // The glow overlay covers the element as a child and starts at opacity 0; it
                    // stays a child, so it shrinks and fades with the element in the next step.
                    var glowOverlay = new VisualElement();
                    glowOverlay.style.position = Position.Absolute;
                    glowOverlay.style.top = glowOverlay.style.left = glowOverlay.style.right = glowOverlay.style.bottom = 0;
                    glowOverlay.style.backgroundColor = new Color(0f, 1f, 1f, 0.1f);
                    glowOverlay.style.opacity = 0f;
                    element.Add(glowOverlay);

                    FadeIn(glowOverlay, 0.3f, new AnimationConfig { OnComplete = finish });
                })
                .Then(finish =>
                {
                    float dissolveDuration = 0.8f;
                    // Scale and FadeOut run together over the same 0.8 s, and FadeOut sets display
                    // None at its end.
                    Scale(element, 0.05f, dissolveDuration, new AnimationConfig { Easing = EasingType.InBack });
                    FadeOut(element, dissolveDuration);
                    var visualTree = element.panel?.visualTree;
                    // Without a panel there is no tree for particles, so the step finishes at once
                    // while the shrink and fade still run.
                    if (visualTree == null)
                    {
                        finish();
                        return;
                    }

                    // Particles start at the element's worldBound centre and are added to the
                    // panel's root tree, outside the shrinking element.
                    Vector2 spawnPos = element.worldBound.center;
                    for (int i = 0; i < 12; i++)
                    {
                        var packet = new VisualElement();
                        packet.style.position = Position.Absolute;
                        packet.style.width = packet.style.height = 4;
                        packet.style.backgroundColor = new Color(0f, 1f, 0.8f, 1f);
                        packet.style.left = spawnPos.x;
                        packet.style.top = spawnPos.y;
                        visualTree.Add(packet);

                        float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                        float distance = UnityEngine.Random.Range(50f, 150f);
                        // Each particle gets a control point 50 to 150 px from the centre in a
                        // random direction; the target is flowTarget, or 200 px above the centre
                        // when none is given.
                        Vector2 midPoint = spawnPos + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * distance;
                        Vector2 finalTarget = flowTarget ?? (spawnPos + new Vector2(0f, -200f));

                        float elapsed = 0f;
                        packet.schedule.Execute(() =>
                        {
                            // Elapsed advances 0.02 per 20 ms tick, so each flight lasts 1 s,
                            // outliving the 0.8 s step, while opacity falls linearly to 0.
                            elapsed += 0.02f;
                            float t = Mathf.Clamp01(elapsed / 1.0f);
                            Vector2 p1 = Vector2.Lerp(spawnPos, midPoint, t);
                            Vector2 p2 = Vector2.Lerp(midPoint, finalTarget, t);
                            // Lerping the two lerps traces a quadratic Bézier bent toward
                            // midPoint: at t 0.5 the particle sits at 0.25 spawn + 0.5 mid + 0.25
                            // target.
                            Vector2 pos = Vector2.Lerp(p1, p2, t);

                            packet.style.left = pos.x;
                            packet.style.top = pos.y;
                            packet.style.opacity = 1f - t;

                            if (t >= 1f && packet.parent != null)
                            {
                                packet.parent.Remove(packet);
                            }
                        }).Every(20).Until(() => elapsed >= 1f);
                    }

                    // The step finishes 800 ms after it starts, matching the dissolve, instead of
                    // waiting on a handle.
                    element.schedule.Execute(() =>
                    {
                        finish();
                    }).ExecuteLater((long)(dissolveDuration * 1000));
                })
                .OnComplete(() => onComplete?.Invoke())
                .Play();
        }

        /// <summary>
        /// Runs AnimateCompletion with the same arguments.
        /// </summary>
        public static void ContractComplete(VisualElement element, Vector2? flowTarget = null, Action onComplete = null)
        {
            AnimateCompletion(element, flowTarget, onComplete);
        }

        /// <summary>
        /// Flashes and pulses the element, then sweeps a translucent 40 px bar across it once. The
        /// bar is created up front just outside the left edge and removed when the sweep ends; no
        /// callback reports the end.
        /// </summary>
        public static void ContractObjectiveComplete(VisualElement element)
        {
            if (element == null) return;
            var scanline = new VisualElement();
            scanline.style.position = Position.Absolute;
            scanline.style.height = Length.Percent(100);
            scanline.style.width = 40;
            scanline.style.backgroundColor = new Color(0f, 1f, 1f, 0.15f);
            scanline.style.left = -40;
            element.Add(scanline);
            scanline.BringToFront();

            Sequence()
                .Then(finish =>
                {
                    // Here the pulse carries the step's finish and the flash runs unattended; both
                    // last 0.3 s.
                    Flash(element, new Color(0f, 1f, 0.5f, 0.3f), 0.3f, null);
                    Pulse(element, 1.05f, 0.3f, new AnimationConfig { OnComplete = finish });
                })
                .Then(finish =>
                {
                    float duration = 0.5f;
                    float elapsed = 0f;
                    element.schedule.Execute(() =>
                    {
                        elapsed += 0.02f;
                        float t = Mathf.Clamp01(elapsed / duration);
                        // left moves from -20% to 100% of the element's width over 0.5 s, so t 0.5
                        // puts the bar at 40%; it enters from outside and leaves past the right
                        // edge.
                        scanline.style.left = Length.Percent(t * 120f - 20f);
                        if (t >= 1f)
                        {
                            if (scanline.parent != null) scanline.parent.Remove(scanline);
                            finish();
                        }
                    }).Every(20).Until(() => elapsed >= duration);
                })
                .Play();
        }

        #endregion

        #region Floating Rewards Feedback

        public static void FinancialRewardReceived(int amount, Vector2? pos = null)
        {
            // N0 formats the amount with the current culture's group separators and no decimals,
            // so 12345 shows as "+$12,345" under an English culture.
            QueueFloatingReward($"+${amount:N0}", new Color(1f, 0.84f, 0f), "\uF155", pos);
        }

        public static void ReputationRewardReceived(int amount, Vector2? pos = null)
        {
            QueueFloatingReward($"+{amount} REP", new Color(0f, 0.85f, 1f), "\uF005", pos);
        }

        public static void XPrewardReceived(int amount, Vector2? pos = null)
        {
            QueueFloatingReward($"+{amount} XP", new Color(0.7f, 1f, 0.2f), "\uF3BF", pos);
        }

        /// <summary>
        /// rewardQueue and isPlayingReward are shared by every reward call: the queue holds pending
        /// badges and the flag marks a running chain, so a new call starts playback only when idle.
        /// </summary>
        private static Queue<FloatingRewardData> rewardQueue = new Queue<FloatingRewardData>();
        private static bool isPlayingReward = false;

        private struct FloatingRewardData
        {
            public string Text;
            public Color Color;
            public string Icon;
            public Vector2? Pos;
        }

        private static void QueueFloatingReward(string text, Color color, string icon, Vector2? pos)
        {
            rewardQueue.Enqueue(new FloatingRewardData { Text = text, Color = color, Icon = icon, Pos = pos });
            // While a chain runs the new badge just waits; the chain picks it up when the current
            // badge passes 40% of its flight.
            if (!isPlayingReward)
            {
                PlayNextReward();
            }
        }

        private static void PlayNextReward()
        {
            // An empty queue ends the chain and clears the flag, so the next enqueue starts
            // playback again.
            if (rewardQueue.Count == 0)
            {
                isPlayingReward = false;
                return;
            }

            isPlayingReward = true;
            var data = rewardQueue.Dequeue();
            
            // Accelerate queue speed if there's a large backlog
            int queueSize = rewardQueue.Count;
            // Badges speed up with the backlog left after this dequeue: with 4 still waiting
            // speedMult is 3, so this badge lasts 2.5 / 3, about 0.83 s, and rises 450 px.
            float speedMult = 1.0f + (queueSize * 0.5f);

            SpawnFloatingReward(data.Text, data.Color, data.Icon, data.Pos, speedMult, () => {
                PlayNextReward();
            });
        }

        private static void SpawnFloatingReward(string text, Color color, string icon, Vector2? pos, float speedMultiplier = 1.0f, Action onNext = null)
        {
            // The first UIDocument found supplies the root. Without one the badge is skipped and
            // the next starts at once, so a missing document drains the whole queue in one chain
            // of calls.
            var uiDoc = UnityEngine.Object.FindFirstObjectByType<UnityEngine.UIElements.UIDocument>();
            if (uiDoc == null || uiDoc.rootVisualElement == null)
            {
                onNext?.Invoke();
                return;
            }

            var root = uiDoc.rootVisualElement;

            var container = new VisualElement();
            container.style.position = Position.Absolute;
            container.style.flexDirection = FlexDirection.Row;
            container.style.alignItems = Align.Center;
            container.style.paddingLeft = 16;
            container.style.paddingRight = 16;
            container.style.paddingTop = 8;
            container.style.paddingBottom = 8;
            container.style.backgroundColor = new Color(0f, 0f, 0f, 0.9f);
            container.style.borderTopWidth = container.style.borderRightWidth = container.style.borderBottomWidth = container.style.borderLeftWidth = 2f;
            container.style.borderTopColor = container.style.borderRightColor = container.style.borderBottomColor = color;
            container.style.borderTopLeftRadius = container.style.borderTopRightRadius = container.style.borderBottomLeftRadius = container.style.borderBottomRightRadius = 8f;
            // This second assignment sets all four borders to the colour at 80% alpha, replacing
            // the full-colour top, right and bottom set above.
            container.style.borderTopColor = container.style.borderRightColor = container.style.borderBottomColor = container.style.borderLeftColor = new Color(color.r, color.g, color.b, 0.8f);

            // Without a position the badge starts centred horizontally and 70% down the screen;
            // its left edge is then shifted 75 px left of that point.
            Vector2 startPos = pos ?? new Vector2(Screen.width / 2f, Screen.height * 0.7f);
            container.style.left = startPos.x - 75f;
            container.style.top = startPos.y;
            container.style.opacity = 0f;
            root.Add(container);
            container.BringToFront();

            if (!string.IsNullOrEmpty(icon))
            {
                var iconLabel = new Label(icon);
                if (IconFont != null) iconLabel.style.unityFont = IconFont;
                iconLabel.style.color = color;
                iconLabel.style.fontSize = 28f;
                iconLabel.style.marginRight = 10f;
                container.Add(iconLabel);
            }

            var textLabel = new Label(text);
            textLabel.style.color = Color.white;
            textLabel.style.fontSize = 24f;
            textLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
            container.Add(textLabel);

            float elapsed = 0f;
            // elapsed advances 0.016 per 16 ms tick regardless of real time; duration shrinks with
            // speedMultiplier while the rise grows with it.
            float duration = 2.5f / speedMultiplier;
            bool nextTriggered = false;

            container.schedule.Execute(() =>
            {
                elapsed += 0.016f;
                float t = Mathf.Clamp01(elapsed / duration);
                float easing = Easing.Evaluate(EasingType.OutCubic, t);
                float offsetY = easing * (150f * speedMultiplier);

                container.style.top = startPos.y - offsetY;
                
                // Fade in first 0.2f, fade out last 0.2f
                if (t < 0.2f)
                {
                    // Opacity ramps over the first and last fifth of progress: t 0.1 gives 0.5 on
                    // the way in and t 0.9 gives 0.5 on the way out.
                    container.style.opacity = t / 0.2f;
                }
                else if (t > 0.8f)
                {
                    container.style.opacity = 1f - ((t - 0.8f) / 0.2f);
                }
                else
                {
                    container.style.opacity = 1f;
                }

                // Trigger next floating text at about 0.4 progress
                if (t >= 0.4f && !nextTriggered)
                {
                    // nextTriggered makes onNext fire once; starting the next badge at 40% lets
                    // badges overlap while keeping their order.
                    nextTriggered = true;
                    onNext?.Invoke();
                }

                if (t >= 1f)
                {
                    if (container.parent != null)
                    {
                        container.parent.Remove(container);
                        if (!nextTriggered)
                        {
                            nextTriggered = true;
                            onNext?.Invoke();
                        }
                    }
                }
            }).Every(16).Until(() => elapsed >= duration);
        }

        #endregion

        #region Utility

        /// <summary>
        /// Create a sequence of animations that run one after another
        /// </summary>
        public static AnimationSequence Sequence()
        {
            // Each call returns a new AnimationSequence, so sequences share no state with each
            // other.
            return new AnimationSequence();
        }

        #endregion
    }
}
