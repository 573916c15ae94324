/*
 * Runs each CinematicAnimator effect on a bare VisualElement or Label and checks its course,
 * through values recorded by OnUpdate, and its end state. Time advances in 16 ms ticks through
 * PlayerLoop.Run, and several run lengths are chosen to land just before or after a boundary; for
 * example, 0.064 s is four ticks. Effects that move, scale, recolour or retext an element are
 * expected to put those values back. Fades, Scale and ProgressBar leave their target in place,
 * Flash clears the background, and overlay effects remove the children they add.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace CinematicUIAnimation.Tests
{
    public class EffectTests
    {
        [Fact]
        public void FadesReachTheirTargetAndSetDisplay()
        {
            var element = new VisualElement();
            element.style.display = DisplayStyle.None;
            // FadeIn turns display on and drops opacity to 0 before the first tick.
            CinematicAnimator.FadeIn(element, 0.2f);
            Assert.Equal(0f, element.resolvedStyle.opacity);
            Assert.Equal(DisplayStyle.Flex, element.style.display.value);
            PlayerLoop.Run(0.3f);
            Assert.Equal(1f, element.resolvedStyle.opacity);

            CinematicAnimator.Fade(element, 0.4f, 0.2f);
            PlayerLoop.Run(0.3f);
            Assert.Equal(0.4f, element.resolvedStyle.opacity, 4);

            var displayAtCallback = DisplayStyle.Flex;
            // The callback records display as it stands when OnComplete runs, and it must already
            // be None.
            CinematicAnimator.FadeOut(element, 0.2f, new AnimationConfig { OnComplete = () => displayAtCallback = element.style.display.value });
            PlayerLoop.Run(0.3f);
            Assert.Equal(0f, element.resolvedStyle.opacity);
            Assert.Equal(DisplayStyle.None, displayAtCallback);

            // At 120 frames a second the 16 ms ticks come every other frame; the fade still takes
            // its own length.
            CinematicAnimator.Fade(element, 1f, 0.2f);
            PlayerLoop.Run(0.25f, 8);
            Assert.Equal(1f, element.resolvedStyle.opacity);
        }

        [Fact]
        public void TypewriterAddsOneCharacterPerInterval()
        {
            var label = new Label("old");
            var texts = new List<string>();
            int completions = 0;
            // OnUpdate fires only when a character is added, not on every tick, which is why 35
            // ticks produce just three entries.
            CinematicAnimator.Typewriter(label, "abc", 0.05f, new AnimationConfig { OnUpdate = () => texts.Add(label.text), OnComplete = () => completions++ });
            // The old text is cleared as soon as the effect starts.
            Assert.Equal("", label.text);
            // Four ticks, 0.064 s, is the first tick past the 0.05 s interval, so exactly one
            // character shows.
            PlayerLoop.Run(0.064f);
            Assert.Equal("a", label.text);
            PlayerLoop.Run(0.5f);
            Assert.Equal(new[] { "a", "ab", "abc" }, texts);
            Assert.Equal(1, completions);

            var emptyDone = false;
            // An empty string gives nothing to type, yet the effect still completes on its first
            // tick.
            CinematicAnimator.Typewriter(new Label(), "", 1f, new AnimationConfig { OnComplete = () => emptyDone = true });
            PlayerLoop.Run(0.016f);
            Assert.True(emptyDone);
        }

        [Fact]
        public void ScrambleKeepsLengthAndSpacesAndEndsOnTheText()
        {
            var label = new Label();
            var texts = new List<string>();
            // On every update, the length must stay five and the space must stay in third place.
            CinematicAnimator.Scramble(label, "AB CD", 0.5f, new AnimationConfig { OnUpdate = () => texts.Add(label.text) });
            PlayerLoop.Run(1f);
            // Half a second is about 31 ticks, and more than five updates shows the text is
            // reshuffled on many of them.
            Assert.True(texts.Count > 5);
            Assert.All(texts, text => Assert.Matches("^.. ..$", text));
            Assert.Equal("AB CD", label.text);
        }

        [Fact]
        public void CounterFormatsWholeNumbersOrANumericFormat()
        {
            var label = new Label();
            var values = new List<int>();
            // A format containing {0} is filled with whole numbers, so each update's first word
            // parses as an int.
            CinematicAnimator.Counter(label, 0f, 10f, "{0} pts", 0.3f, new AnimationConfig { OnUpdate = () => values.Add(int.Parse(label.text.Split(' ')[0])) });
            PlayerLoop.Run(0.5f);
            // The recorded values must never go down.
            Assert.Equal(values.OrderBy(v => v), values);
            Assert.True(values[0] < 10);
            Assert.Equal("10 pts", label.text);

            var numeric = new Label();
            // F1 is a numeric format string, so the value shows with one decimal place.
            CinematicAnimator.Counter(numeric, 0f, 2.5f, "F1", 0.2f);
            PlayerLoop.Run(0.1f);
            Assert.Matches(@"^\d\.\d$", numeric.text);
            PlayerLoop.Run(0.2f);
            Assert.Equal("2.5", numeric.text);
        }

        [Fact]
        public void ProgressBarWidensInPercent()
        {
            var fill = new VisualElement();
            var widths = new List<Length>();
            CinematicAnimator.ProgressBar(fill, 20f, 80f, 0.2f, new AnimationConfig { OnUpdate = () => widths.Add(fill.style.width.value) });
            PlayerLoop.Run(0.3f);
            Assert.All(widths, width => Assert.Equal(LengthUnit.Percent, width.unit));
            // The first update has already moved past 20 but has not gone beyond the midpoint of
            // 50.
            Assert.InRange(widths[0].value, 20.01f, 50f);
            Assert.Equal(Length.Percent(80f), fill.style.width.value);
        }

        [Fact]
        public void ScaleGoesUniformlyToTheTarget()
        {
            var element = new VisualElement();
            element.style.scale = new Scale(Vector2.one);
            CinematicAnimator.Scale(element, 2f, 0.2f);
            PlayerLoop.Run(0.1f);
            var halfway = element.style.scale.value.value;
            // Halfway through, x lies strictly between start and target, and y matches it.
            Assert.InRange(halfway.x, 1.01f, 1.99f);
            Assert.Equal(halfway.x, halfway.y);
            PlayerLoop.Run(0.2f);
            Assert.Equal(2f, element.style.scale.value.value.x);

            // Without an inline scale the element starts at its natural size and shrinks.
            var plain = new VisualElement();
            CinematicAnimator.Scale(plain, 0.5f, 0.2f);
            PlayerLoop.Run(0.1f);
            Assert.InRange(plain.style.scale.value.value.x, 0.51f, 0.99f);
        }

        [Fact]
        public void RotateEndsAfterItsTurnsOrKeepsTurning()
        {
            var element = new VisualElement();
            element.style.rotate = new StyleRotate(new Rotate(Angle.Degrees(10f)));
            // Two turns of 90 degrees each are added to the starting 10: 10 + 2 × 90 = 190.
            var finite = CinematicAnimator.Rotate(element, 90f, 0.1f, 2);
            PlayerLoop.Run(0.3f);
            Assert.True(finite.IsComplete);
            Assert.Equal(190f, element.style.rotate.value.angle.value);

            var spinner = new VisualElement();
            // A turn count of -1 never completes.
            var endless = CinematicAnimator.Rotate(spinner, 90f, 0.1f, -1);
            PlayerLoop.Run(0.5f);
            var angle = spinner.style.rotate.value.angle.value;
            PlayerLoop.Run(0.032f);
            Assert.True(endless.IsRunning);
            Assert.NotEqual(angle, spinner.style.rotate.value.angle.value);
            // After several turns, the angle is expected to stay within one turn's range, 0 to 90.
            Assert.InRange(spinner.style.rotate.value.angle.value, 0f, 90f);
        }

        [Fact]
        public void BlinkShowsTheFirstHalfOfEachCycleAndEndsVisible()
        {
            var element = new VisualElement();
            // There are two 0.2 s cycles: the element is visible for the first 0.1 s of each and
            // hidden for the second.
            var handle = CinematicAnimator.Blink(element, 0.2f, 2);
            PlayerLoop.Run(0.064f);
            Assert.Equal(1f, element.resolvedStyle.opacity);
            // At 0.128 s the first cycle is in its hidden half.
            PlayerLoop.Run(0.064f);
            Assert.Equal(0f, element.resolvedStyle.opacity);
            // At 0.368 s the second cycle is 0.168 s in, so the element is hidden again.
            PlayerLoop.Run(0.24f);
            Assert.Equal(0f, element.resolvedStyle.opacity);
            // By 0.468 s both cycles, 0.4 s in all, are done and the element is visible again.
            PlayerLoop.Run(0.1f);
            Assert.True(handle.IsComplete);
            Assert.Equal(1f, element.resolvedStyle.opacity);
        }

        [Fact]
        public void PulsePeaksAtHalfTimeAndEndsAtOne()
        {
            var element = new VisualElement();
            var handle = CinematicAnimator.Pulse(element, 1.5f, 0.2f);
            // 0.096 s is six ticks, just short of the 0.1 s midpoint where the pulse peaks at 1.5.
            PlayerLoop.Run(0.096f);
            Assert.InRange(element.style.scale.value.value.x, 1.45f, 1.5f);
            PlayerLoop.Run(0.2f);
            Assert.True(handle.IsComplete);
            Assert.Equal(Vector3.one, element.style.scale.value.value);
        }

        [Fact]
        public void BounceScalesWithATransitionAndReturnsAfterHalfTheDuration()
        {
            var element = new VisualElement();
            CinematicAnimator.Bounce(element, 1.2f, 0.2f);
            // Bounce sets the scale at once and leaves the motion to a style transition lasting
            // half the duration, 0.1 s.
            Assert.Equal(1.2f, element.style.scale.value.value.x);
            Assert.Equal("scale", element.style.transitionProperty.value.Single().name);
            Assert.Equal(0.1f, element.style.transitionDuration.value.Single().value);
            // At 0.08 s, five ticks, the scale is still raised; by 0.112 s, past the 0.1 s half,
            // it has been set back to 1.
            PlayerLoop.Run(0.08f);
            Assert.Equal(1.2f, element.style.scale.value.value.x);
            PlayerLoop.Run(0.032f);
            Assert.Equal(1f, element.style.scale.value.value.x);
        }

        [Fact]
        public void ShakeJittersAndReturnsToTheOriginalPosition()
        {
            var element = new VisualElement();
            var start = new Vector3(5f, 5f, 0f);
            element.transform.position = start;
            var positions = new List<Vector3>();
            CinematicAnimator.Shake(element, 4f, 0.2f, new AnimationConfig { OnUpdate = () => positions.Add(element.transform.position) });
            PlayerLoop.Run(0.3f);
            Assert.Contains(positions, position => position != start);
            // An intensity of 4 around a start x of 5 keeps x between 1 and 9.
            Assert.All(positions, position => Assert.InRange(position.x, 1f, 9f));
            Assert.Equal(start, element.transform.position);
        }

        [Fact]
        public void FlashFadesFromItsColourAndClearsTheBackground()
        {
            var element = new VisualElement();
            element.style.backgroundColor = Color.black;
            var reds = new List<float>();
            CinematicAnimator.Flash(element, Color.white, 0.2f, new AnimationConfig { OnUpdate = () => reds.Add(element.style.backgroundColor.value.r) });
            PlayerLoop.Run(0.3f);
            // The first update is already close to white, and from then on red only falls.
            Assert.True(reds[0] > 0.7f);
            Assert.Equal(reds.OrderByDescending(r => r), reds);
            // At the end, the inline background is reset to the Null keyword rather than returned
            // to black.
            Assert.Equal(StyleKeyword.Null, element.style.backgroundColor.keyword);
        }

        [Fact]
        public void GlitchAddsOverlaysAndRestoresTheElement()
        {
            var element = new VisualElement();
            var start = new Vector3(1f, 2f, 0f);
            element.transform.position = start;
            CinematicAnimator.Glitch(element, 1f, 0.2f);
            // Two translucent overlays are added at once, red first and then cyan, each at alpha
            // 0.15.
            Assert.Equal(new Color(1f, 0f, 0f, 0.15f), element[0].style.backgroundColor.value);
            Assert.Equal(new Color(0f, 1f, 1f, 0.15f), element[1].style.backgroundColor.value);
            // Once the glitch ends, the overlays are gone and position, scale and opacity are all
            // back.
            PlayerLoop.Run(0.5f);
            Assert.Equal(0, element.childCount);
            Assert.Equal(start, element.transform.position);
            Assert.Equal(Vector3.one, element.style.scale.value.value);
            Assert.Equal(1f, element.resolvedStyle.opacity);
        }

        [Fact]
        public void MatrixRevealRainsOverTheElementThenRemovesTheOverlay()
        {
            var parent = new VisualElement();
            var element = new VisualElement();
            element.style.width = 60;
            parent.Add(element);
            // The overlay is inserted into the parent right after the element; with a width of 60,
            // the test expects five columns.
            var handle = CinematicAnimator.MatrixReveal(element, 0.3f);
            var overlay = parent[1];
            Assert.Equal("MatrixOverlay", overlay.name);
            Assert.Equal(5, overlay.childCount);
            // The element itself stays hidden until the reveal ends.
            Assert.Equal(0f, element.resolvedStyle.opacity);
            PlayerLoop.Run(0.2f);
            // By 0.2 s, at least one column has started dropping Label characters.
            Assert.Contains(Enumerable.Range(0, 5), i => overlay[i].childCount > 0 && overlay[i][0] is Label);
            // 1.7 s in all is enough for the reveal to complete and remove the overlay.
            PlayerLoop.Run(1.5f);
            Assert.True(handle.IsComplete);
            Assert.Equal(1, parent.childCount);
            Assert.Equal(1f, element.resolvedStyle.opacity);

            var alone = new VisualElement();
            // This element has no parent; the reveal still hides it and then shows it again.
            CinematicAnimator.MatrixReveal(alone, 0.1f);
            Assert.Equal(0f, alone.resolvedStyle.opacity);
            PlayerLoop.Run(0.2f);
            Assert.Equal(1f, alone.resolvedStyle.opacity);
        }

        [Fact]
        public void PasswordCrackerLocksInLeftToRight()
        {
            var label = new Label();
            var texts = new List<string>();
            // Four characters are locked one at a time from the left over 0.4 s.
            CinematicAnimator.PasswordCracker(label, "KEY9", 0.4f, new AnimationConfig { OnUpdate = () => texts.Add(label.text) });
            PlayerLoop.Run(1f);
            Assert.True(texts.Count >= 8);
            // From the third update the K is fixed, and from the seventh the KEY prefix is fixed
            // too.
            Assert.All(texts.Skip(2), text => Assert.StartsWith("K", text));
            Assert.All(texts.Skip(6), text => Assert.StartsWith("KEY", text));
            // The last character still changes during the first six updates, so it must not be
            // locked early.
            Assert.True(texts.Take(6).Select(text => text[3]).Distinct().Count() > 1);
            Assert.Equal("KEY9", label.text);
        }

        [Fact]
        public void GlitchTextUsesBlockCharactersAndRestoresTextAndColour()
        {
            // These are the only characters a glitched position may show.
            const string noise = "█▓▒░╔╗╚╝║═▄▀■□●○";
            var label = new Label("SIGNAL");
            label.style.color = Color.white;
            var texts = new List<string>();
            CinematicAnimator.GlitchText(label, 1f, 0.3f, new AnimationConfig { OnUpdate = () => texts.Add(label.text) });
            PlayerLoop.Run(0.6f);
            Assert.Contains(texts, text => text != "SIGNAL");
            // Indexing SIGNAL by position also requires every update to keep six characters; a
            // longer text would throw.
            Assert.All(texts, text => Assert.All(text.Where((c, i) => c != "SIGNAL"[i]), c => Assert.Contains(c, noise)));
            Assert.Equal("SIGNAL", label.text);
            // The colour set before the effect is put back.
            Assert.Equal(Color.white, label.style.color.value);

            var empty = new Label();
            var done = false;
            // An empty label gives nothing to glitch, yet the effect must still complete and leave
            // the label empty.
            CinematicAnimator.GlitchText(empty, 1f, 0.1f, new AnimationConfig { OnComplete = () => done = true });
            PlayerLoop.Run(0.3f);
            Assert.True(done);
            Assert.Equal("", empty.text);
        }

        [Fact]
        public void ScanLineSweepMovesDownAndIsRemoved()
        {
            var box = new VisualElement();
            box.style.height = 200;
            var tops = new List<float>();
            var done = false;
            // Each update records the top of the line, which is the box's first child.
            CinematicAnimator.ScanLineSweep(box, Color.white, 0.2f, new AnimationConfig { OnUpdate = () => tops.Add(box[0].style.top.value.value), OnComplete = () => done = true });
            Assert.Equal(1, box.childCount);
            PlayerLoop.Run(0.3f);
            // The line only ever moves down and finishes at 200, the box's height.
            Assert.Equal(tops.OrderBy(top => top), tops);
            Assert.Equal(200f, tops.Last());
            // By the end, the line has been removed and the completion callback has run.
            Assert.Equal(0, box.childCount);
            Assert.True(done);
        }
    }
}
