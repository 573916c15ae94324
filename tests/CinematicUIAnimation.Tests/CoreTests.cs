/*
 * Checks the shared machinery behind every effect: easing curves; AnimationConfig delay, duration,
 * easing and callbacks; cancellation through AnimationHandle; AnimationGroup completion;
 * per-element stopping; and step sequences. Time moves only when PlayerLoop.Run is called, in 16
 * ms ticks. Delays and durations are therefore checked by counting ticks; for example, 0.192 s is
 * twelve ticks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The stand-in's scheduler and CinematicAnimator's registries are static, so tests run one at a
// time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CinematicUIAnimation.Tests
{
    public class CoreTests
    {
        [Fact]
        public void EasingRunsFromZeroToOneAndFallsBackToLinear()
        {
            foreach (EasingType type in Enum.GetValues(typeof(EasingType)))
            {
                // Every enum value must start at exactly 0 and end at 1, to four decimal places.
                Assert.Equal(0f, Easing.Evaluate(type, 0f), 4);
                Assert.Equal(1f, Easing.Evaluate(type, 1f), 4);
            }
            // Past the midpoint, InOutQuad is 1 - (-2t + 2)² / 2; at 0.75 that gives 1 - 0.25 / 2
            // = 0.875.
            Assert.Equal(0.875f, Easing.Evaluate(EasingType.InOutQuad, 0.75f), 4);
            // OutBack overshoots, passing 1 before it settles.
            Assert.True(Easing.Evaluate(EasingType.OutBack, 0.7f) > 1f);
            // An undefined value, here 99, falls back to linear and returns t unchanged.
            Assert.Equal(0.3f, Easing.Evaluate((EasingType)99, 0.3f));
        }

        [Fact]
        public void ConfigShapesAFade()
        {
            // Default hands out a new instance on each read, so changes made through one instance
            // stay with that caller.
            Assert.NotSame(AnimationConfig.Default, AnimationConfig.Default);
            var element = new VisualElement();
            int updates = 0, completions = 0;
            var config = AnimationConfig.Default.WithDuration(0.4f).WithEasing(EasingType.Linear)
                .WithDelay(0.5f).WithCallback(() => completions++);
            config.OnUpdate = () => updates++;
            // The fade starts from the element's current opacity of 1 and runs to 0.
            CinematicAnimator.Fade(element, 0f, config: config);

            // 0.496 s is 31 ticks, still short of the 0.5 s delay, so there is no update yet and
            // opacity is untouched.
            PlayerLoop.Run(0.496f);
            Assert.Equal(1f, element.resolvedStyle.opacity);
            Assert.Equal(0, updates);

            // Thirteen ticks into a linear 0.4 s fade: about half way.
            PlayerLoop.Run(0.208f);
            Assert.Equal(13, updates);
            Assert.InRange(element.resolvedStyle.opacity, 0.45f, 0.5f);
            // At 0.848 s in total, the 0.4 s fade is only about 0.35 s along, so OnComplete must
            // not have run yet.
            PlayerLoop.Run(0.144f);
            Assert.Equal(0, completions);

            // Once the fade ends, opacity sits at the target and OnComplete has run exactly once.
            PlayerLoop.Run(0.2f);
            Assert.Equal(0f, element.resolvedStyle.opacity);
            Assert.Equal(1, completions);
        }

        [Fact]
        public void EveryTimedEffectWaitsForItsDelay()
        {
            var element = new VisualElement();
            var label = new Label("TEXT");
            // The element is given a parent, since MatrixReveal places its overlay beside the
            // element.
            new VisualElement().Add(element);
            var starts = new List<Func<AnimationConfig, AnimationHandle>>
            {
                c => CinematicAnimator.Fade(element, 0.5f, 1f, c),
                c => CinematicAnimator.Typewriter(label, "TEXT", 0.01f, c),
                c => CinematicAnimator.Scramble(label, "TEXT", 1f, c),
                c => CinematicAnimator.Counter(label, 0f, 9f, "F0", 1f, c),
                c => CinematicAnimator.ProgressBar(element, 0f, 50f, 1f, c),
                c => CinematicAnimator.Scale(element, 2f, 1f, c),
                c => CinematicAnimator.Rotate(element, 90f, 1f, 1, c),
                c => CinematicAnimator.Blink(element, 0.5f, 2, c),
                c => CinematicAnimator.Pulse(element, 1.2f, 1f, c),
                c => CinematicAnimator.Shake(element, 5f, 1f, c),
                c => CinematicAnimator.Flash(element, Color.white, 1f, c),
                c => CinematicAnimator.Glitch(element, 1f, 1f, c),
                c => CinematicAnimator.MatrixReveal(element, 1f, c),
                c => CinematicAnimator.PasswordCracker(label, "TEXT", 1f, c),
                c => CinematicAnimator.GlitchText(label, 0.5f, 1f, c),
                c => CinematicAnimator.ScanLineSweep(element, Color.white, 1f, c),
            };
            var updates = new int[starts.Count];
            for (int i = 0; i < starts.Count; i++)
            {
                // A for loop's variable is shared by every lambda that captures it, so the index
                // is copied to give each effect its own counter.
                int index = i;
                // Each effect gets a fresh config with a 0.2 s delay and its own update counter.
                starts[i](new AnimationConfig { Delay = 0.2f, OnUpdate = () => updates[index]++ });
            }

            // Twelve ticks, 0.192 s, fall just short of the delay, so no effect may have updated
            // yet; a few ticks later, every one must have.
            PlayerLoop.Run(0.192f);
            Assert.All(updates, count => Assert.Equal(0, count));
            PlayerLoop.Run(0.1f);
            Assert.All(updates, count => Assert.True(count > 0));
        }

        [Fact]
        public void CancelStopsARunningEffectAndNotAFinishedOne()
        {
            var element = new VisualElement();
            var running = CinematicAnimator.Fade(element, 0f, 1f);
            PlayerLoop.Run(0.1f);
            // Cancelling partway through the fade freezes opacity where it stands.
            running.Cancel();
            var opacity = element.resolvedStyle.opacity;
            PlayerLoop.Run(0.5f);
            Assert.Equal(opacity, element.resolvedStyle.opacity);
            Assert.True(running.IsCancelled);
            Assert.False(running.IsRunning);

            var finished = CinematicAnimator.Fade(element, 1f, 0.05f);
            PlayerLoop.Run(0.1f);
            // The 0.05 s fade ended within the 0.1 s run, so Cancel leaves it complete and not
            // cancelled.
            finished.Cancel();
            Assert.True(finished.IsComplete);
            Assert.False(finished.IsCancelled);
        }

        [Fact]
        public void GroupReportsCompletionOnceAfterEveryHandleEnds()
        {
            var element = new VisualElement();
            var group = new AnimationGroup();
            group.Add(CinematicAnimator.Fade(element, 0f, 0.1f));
            group.Add(CinematicAnimator.Scale(element, 2f, 0.5f));
            int fired = 0;
            // The test calls CheckCompletion itself at chosen points, so it decides when the group
            // is asked.
            group.OnAllComplete(() => fired++);

            PlayerLoop.Run(0.2f);
            // At 0.2 s the 0.5 s scale is still running, so nothing fires yet.
            group.CheckCompletion();
            Assert.Equal(0, fired);
            PlayerLoop.Run(0.4f);
            group.CheckCompletion();
            // A second call must not fire the callback again.
            group.CheckCompletion();
            Assert.Equal(1, fired);

            // Cancelled handles count as ended too.
            var handles = new[] { CinematicAnimator.Fade(element, 1f, 1f), CinematicAnimator.Rotate(element, 90f, 1f) };
            // OnAllComplete returns the group, so it can be chained straight from construction.
            var cancelled = new AnimationGroup().OnAllComplete(() => fired++);
            foreach (var handle in handles) cancelled.Add(handle);
            // CancelAll cancels every handle added, without waiting for any time to pass.
            cancelled.CancelAll();
            cancelled.CheckCompletion();
            Assert.All(handles, handle => Assert.True(handle.IsCancelled));
            Assert.Equal(2, fired);
        }

        [Fact]
        public void StopAllAnimationsStopsOnlyThatElement()
        {
            var one = new VisualElement();
            var other = new VisualElement();
            var handles = new[]
            {
                CinematicAnimator.Fade(one, 0f, 1f),
                CinematicAnimator.Scale(one, 2f, 1f),
                CinematicAnimator.Rotate(one, 90f, 1f),
                CinematicAnimator.Blink(one, 0.2f),
                CinematicAnimator.Pulse(one, 1.2f, 1f),
            };
            var kept = CinematicAnimator.Fade(other, 0f, 1f);
            PlayerLoop.Run(0.1f);

            // This stops all five effects on one, including the blink and the pulse, and leaves
            // the fade on other alone.
            CinematicAnimator.StopAllAnimations(one);
            // Scale is captured after stopping; if either the scale or the pulse kept running, the
            // next 0.1 s would change it.
            var scale = one.style.scale;
            var opacity = other.resolvedStyle.opacity;
            PlayerLoop.Run(0.1f);
            Assert.All(handles, handle => Assert.True(handle.IsCancelled));
            Assert.Equal(scale, one.style.scale);
            Assert.True(kept.IsRunning);
            Assert.True(other.resolvedStyle.opacity < opacity);
        }

        [Fact]
        public void SequenceRunsEachStepWhenThePreviousFinishes()
        {
            var log = new List<string>();
            Action finishFirst = null;
            // Each step receives a finish action, and the next step starts only when that action
            // is called.
            CinematicAnimator.Sequence()
                .Then(finish => { log.Add("first"); finishFirst = finish; })
                .Then(finish => { log.Add("second"); finish(); })
                .OnComplete(() => log.Add("done"))
                .Play();
            // Play runs the first step at once, while the second waits for finishFirst.
            Assert.Equal(new[] { "first" }, log);

            // The second step calls finish inside its own body, so the rest of the chain,
            // OnComplete included, runs before finishFirst returns.
            finishFirst();
            Assert.Equal(new[] { "first", "second", "done" }, log);

            // Without OnComplete the sequence just ends.
            var ran = false;
            CinematicAnimator.Sequence().Then(finish => { ran = true; finish(); }).Play();
            Assert.True(ran);
        }
    }
}
