/*
 * Exercises the reusable controls AnimatedLabel, AnimatedPanel and StatusIndicator, along with
 * their UXML factories. Each control keeps one effect of its own running at a time. Starting
 * another effect, setting text directly, calling Cancel or calling ResetTransform ends the current
 * one, and the tests check both the cancelled handle and the state left behind. The panel test
 * adds the panel to the DocumentTest root, because auto-fade starts when the panel joins it and
 * the matrix overlay is placed beside the panel there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace CinematicUIAnimation.Tests
{
    public class ControlTests : DocumentTest
    {
        [Fact]
        public void AnimatedLabelRunsOneEffectAtATime()
        {
            var label = new AnimatedLabel();
            // ScrambleText, called right after, cancels the typing, so only the scramble writes
            // the final text.
            var typing = label.TypewriterText("hello", 0.01f);
            Assert.True(label.IsAnimating);
            label.ScrambleText("WORLD", 0.2f);
            Assert.True(typing.IsCancelled);
            PlayerLoop.Run(0.5f);
            Assert.Equal("WORLD", label.text);
            Assert.False(label.IsAnimating);

            // Each of these effects is given more run time than its own duration, so none of them
            // is cut short.
            label.CountTo(0, 5, 0.1f);
            PlayerLoop.Run(0.2f);
            Assert.Equal("5", label.text);
            label.CrackPassword("PW", 0.2f);
            PlayerLoop.Run(0.5f);
            Assert.Equal("PW", label.text);
            // GlitchEffect must put back the text it found, which here is PW.
            label.GlitchEffect(1f, 0.1f);
            PlayerLoop.Run(0.3f);
            Assert.Equal("PW", label.text);

            label.TypewriterText("abc");
            // Setting text directly stops the typewriter; otherwise its later ticks would
            // overwrite now.
            label.SetTextImmediate("now");
            PlayerLoop.Run(0.2f);
            Assert.Equal("now", label.text);
            label.TypewriterText("abc");
            // The typewriter blanks the label as it starts, and Cancel stops it before any tick
            // adds a character, so the text stays empty.
            label.Cancel();
            Assert.False(label.IsAnimating);
            PlayerLoop.Run(0.2f);
            Assert.Equal("", label.text);
        }

        [Fact]
        public void AnimatedPanelRunsOneEffectAtATime()
        {
            var root = document.rootVisualElement;
            var panel = new AnimatedPanel { AutoFadeIn = true, FadeDuration = 0.1f };
            // AutoFadeIn starts a fade from opacity 0 as soon as the panel joins the root.
            root.Add(panel);
            Assert.True(panel.IsAnimating);
            Assert.Equal(0f, panel.resolvedStyle.opacity);
            PlayerLoop.Run(0.2f);
            Assert.Equal(1f, panel.resolvedStyle.opacity);

            var pulse = panel.Pulse(1.5f, 1f);
            // Shake replaces the one-second pulse while it is still running, and the pulse's
            // handle then reports cancelled.
            panel.Shake(3f, 0.1f);
            Assert.True(pulse.IsCancelled);
            panel.Glitch(1f, 0.1f);
            // Glitch adds two overlay children, the same red and cyan pair that
            // CinematicAnimator.Glitch creates.
            Assert.Equal(2, panel.childCount);
            PlayerLoop.Run(0.3f);
            // By now the 0.1 s glitch has removed its overlays, so the single child is the scan
            // line; that line goes too once the reveal ends.
            panel.ScanReveal(0.1f);
            Assert.Equal(1, panel.childCount);
            PlayerLoop.Run(0.2f);
            Assert.Equal(0, panel.childCount);
            panel.FadeTo(0.5f);
            PlayerLoop.Run(0.2f);
            Assert.Equal(0.5f, panel.resolvedStyle.opacity, 4);

            panel.MatrixReveal(0.1f);
            // The matrix reveal puts its overlay beside the panel in the root, not inside the
            // panel.
            Assert.Equal(2, root.childCount);
            PlayerLoop.Run(1.5f);
            Assert.Equal(1, root.childCount);
            Assert.Equal(1f, panel.resolvedStyle.opacity);
            panel.MatrixReveal(0.3f);
            PlayerLoop.Run(0.1f);
            // FadeTo cuts the 0.3 s reveal short, and the root must not be left holding its
            // overlay.
            panel.FadeTo(1f);
            PlayerLoop.Run(0.1f);
            Assert.Equal(1, root.childCount);

            var hiddenFirst = false;
            // The callback runs after display is set to None, which is exactly what hiddenFirst
            // records.
            panel.Hide(() => hiddenFirst = panel.style.display.value == DisplayStyle.None);
            PlayerLoop.Run(0.2f);
            Assert.True(hiddenFirst);
            // Show turns display back on at once and then fades the panel in.
            panel.Show();
            Assert.Equal(DisplayStyle.Flex, panel.style.display.value);
            PlayerLoop.Run(0.2f);
            Assert.Equal(1f, panel.resolvedStyle.opacity);
            panel.FadeOut();
            PlayerLoop.Run(0.2f);
            Assert.Equal(DisplayStyle.None, panel.style.display.value);
            panel.ShowWithMatrixReveal(0.1f);
            Assert.Equal(DisplayStyle.Flex, panel.style.display.value);
            PlayerLoop.Run(1.5f);
            Assert.Equal(1f, panel.resolvedStyle.opacity);

            panel.style.translate = new Translate(5f, 5f);
            // ResetTransform cancels this pulse and also clears the translate set just above,
            // along with any scale.
            panel.Pulse();
            panel.ResetTransform();
            Assert.False(panel.IsAnimating);
            Assert.Equal(new Translate(0f, 0f), panel.style.translate.value);
            Assert.Equal(Vector3.one, panel.style.scale.value.value);
        }

        [Fact]
        public void StatusIndicatorColoursAndPulsesEachStatus()
        {
            // The indicator starts Active with the text Link; its dot is child 0 and its label is
            // child 1.
            var indicator = new StatusIndicator("Link", StatusIndicator.Status.Active);
            var dot = indicator[0];
            var label = (Label)indicator[1];
            // Each row holds the call, the expected dot and label colours, and whether the dot's
            // opacity should dip. Warning, error and processing pulse, while inactive and active
            // hold at 1.
            var statuses = new (Action set, Color dot, Color label, bool pulses)[]
            {
                (() => indicator.SetInactive(), new Color(0.4f, 0.4f, 0.4f), new Color(0.5f, 0.5f, 0.5f), false),
                (() => indicator.SetActive("Online"), new Color(0.2f, 0.9f, 0.3f), new Color(0.7f, 0.9f, 0.7f), false),
                (() => indicator.SetWarning(), new Color(1f, 0.7f, 0.1f), new Color(1f, 0.85f, 0.6f), true),
                (() => indicator.SetError("Down"), new Color(1f, 0.2f, 0.2f), new Color(1f, 0.6f, 0.6f), true),
                (() => indicator.SetProcessing(), new Color(0.3f, 0.7f, 1f), new Color(0.7f, 0.85f, 1f), true),
            };
            var texts = new List<string>();
            foreach (var status in statuses)
            {
                status.set();
                texts.Add(indicator.LabelText);
                Assert.Equal(status.dot, dot.style.backgroundColor.value);
                Assert.Equal(status.label, label.style.color.value);
                var opacities = new List<float>();
                // Twenty 16 ms ticks, about 0.32 s, is long enough for a pulsing dot to pass below
                // 0.9.
                for (int i = 0; i < 20; i++)
                {
                    PlayerLoop.Run(0.016f);
                    opacities.Add(dot.resolvedStyle.opacity);
                }
                if (status.pulses) Assert.Contains(opacities, opacity => opacity < 0.9f);
                else Assert.All(opacities, opacity => Assert.Equal(1f, opacity));
            }
            // A call without a label keeps the previous text: SetInactive keeps Link, SetWarning
            // keeps Online and SetProcessing keeps Down.
            Assert.Equal(new[] { "Link", "Online", "Online", "Down", "Down" }, texts);
        }

        [Fact]
        public void UxmlFactoriesApplyAttributesOrDefaults()
        {
            // An empty bag shows the defaults each factory falls back to.
            var none = new UxmlAttributeBag();
            // Attribute strings are parsed into floats, bools and enum values; the second argument
            // is a default creation context.
            var label = new AnimatedLabel.UxmlFactory().Create(new UxmlAttributeBag { ["typewriter-speed"] = "0.1", ["scramble-duration"] = "2.5", ["text"] = "hi" }, default);
            Assert.Equal((0.1f, 2.5f, "hi"), (label.TypewriterSpeed, label.ScrambleDuration, label.text));
            var plainLabel = new AnimatedLabel.UxmlFactory().Create(none, default);
            Assert.Equal((0.03f, 1f), (plainLabel.TypewriterSpeed, plainLabel.ScrambleDuration));

            var panel = new AnimatedPanel.UxmlFactory().Create(new UxmlAttributeBag { ["fade-duration"] = "0.5", ["pulse-scale"] = "1.3", ["auto-fade-in"] = "true" }, default);
            Assert.Equal((0.5f, 1.3f, true), (panel.FadeDuration, panel.PulseScale, panel.AutoFadeIn));
            var plainPanel = new AnimatedPanel.UxmlFactory().Create(none, default);
            Assert.Equal((0.3f, 1.1f, false), (plainPanel.FadeDuration, plainPanel.PulseScale, plainPanel.AutoFadeIn));

            var indicator = new StatusIndicator.UxmlFactory().Create(new UxmlAttributeBag { ["label"] = "Core", ["status"] = "Error" }, default);
            Assert.Equal(("Core", StatusIndicator.Status.Error), (indicator.LabelText, indicator.CurrentStatus));
            var plainIndicator = new StatusIndicator.UxmlFactory().Create(none, default);
            // Without attributes, an indicator reads Status and starts as Inactive.
            Assert.Equal(("Status", StatusIndicator.Status.Inactive), (plainIndicator.LabelText, plainIndicator.CurrentStatus));
        }
    }
}
