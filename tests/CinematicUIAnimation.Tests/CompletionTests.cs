/*
 * Drives CinematicAnimator's contract-completion, objective-completion and reward-popup effects
 * through simulated time and checks each visible stage. Every test class here derives from
 * DocumentTest, so xUnit builds a fresh UIDocument for each test and disposes it afterwards. The
 * reward popups attach to whichever document is live, which is why the last test destroys its own
 * document and then creates another.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace CinematicUIAnimation.Tests
{
    /// <summary>
    /// Gives each test a document of its own and ends it afterwards, because reward popups go to
    /// the first live document.
    /// </summary>
    public abstract class DocumentTest : IDisposable
    {
        protected readonly UIDocument document = new UIDocument();

        /// <summary>
        /// Reads the text of every child in order. Each child must be a Label, or the cast throws,
        /// so it suits only popups built entirely from labels.
        /// </summary>
        protected static string[] Texts(VisualElement element) => Enumerable.Range(0, element.childCount).Select(i => ((Label)element[i]).text).ToArray();

        public void Dispose() => UnityEngine.Object.DestroyImmediate(document);
    }

    public class CompletionTests : DocumentTest
    {
        [Fact]
        public void ContractCompleteFlashesGlowsThenDissolvesWithParticles()
        {
            var root = document.rootVisualElement;
            var card = new VisualElement();
            card.style.left = 100;
            card.style.top = 50;
            root.Add(card);
            var done = false;
            CinematicAnimator.ContractComplete(card, new Vector2(0f, 0f), () => done = true);

            // Three 16 ms ticks in, the card should already be flashing green and growing past its
            // normal scale.
            PlayerLoop.Run(0.048f);
            Assert.True(card.style.backgroundColor.value.g > 0.5f);
            Assert.True(card.style.scale.value.value.x > 1f);
            PlayerLoop.Run(0.452f);
            // By 0.5 s the effect has added a glow as the card's first child, and that glow is
            // caught partway through its fade.
            var glow = card[0];
            Assert.InRange(glow.resolvedStyle.opacity, 0.01f, 0.99f);

            PlayerLoop.Run(0.4f);
            // At 0.9 s the root holds the card plus twelve particles. Index 1 is the first
            // particle, kept so the test can check where it ends up.
            Assert.Equal(13, root.childCount);
            var particle = root[1];
            Assert.False(done);

            // By 1.9 s the callback has run and the card is hidden, faded out and shrunk to 0.05;
            // at 0.9 s it had not yet run.
            PlayerLoop.Run(1f);
            Assert.True(done);
            Assert.Equal(DisplayStyle.None, card.style.display.value);
            Assert.Equal(0f, card.resolvedStyle.opacity);
            Assert.Equal(0.05f, card.style.scale.value.value.x, 4);
            PlayerLoop.Run(1f);
            // One more second removes every particle. The kept particle's last inline position is
            // (0, 0), the same point passed to ContractComplete.
            Assert.Equal(1, root.childCount);
            Assert.Equal(0f, particle.style.left.value.value);
            Assert.Equal(0f, particle.style.top.value.value);
        }

        [Fact]
        public void ObjectiveCompleteSweepsABandAcross()
        {
            var card = new VisualElement();
            // The card is not attached to any document; the band is still inserted as its first
            // child and starts left of the card.
            CinematicAnimator.ContractObjectiveComplete(card);
            var band = card[0];
            Assert.Equal(-40f, band.style.left.value.value);
            PlayerLoop.Run(0.5f);
            Assert.Equal(LengthUnit.Percent, band.style.left.value.unit);
            Assert.InRange(band.style.left.value.value, -19f, 99f);
            // By 1.5 s the band has reached 100% and has been taken off the card.
            PlayerLoop.Run(1f);
            Assert.Equal(0, card.childCount);
            Assert.Equal(Length.Percent(100f), band.style.left.value);
        }

        [Fact]
        public void RewardPopupsRiseFadeAndFollowOneAnother()
        {
            var root = document.rootVisualElement;
            // Three rewards are queued back to back. Only the first is shown at once; the other
            // two wait their turn.
            CinematicAnimator.FinancialRewardReceived(1000);
            CinematicAnimator.ReputationRewardReceived(5);
            CinematicAnimator.XPrewardReceived(10);
            var first = root[0];
            Assert.Equal(new[] { "\uF155", "+$1,000" }, Texts(first));
            Assert.Equal(0f, first.resolvedStyle.opacity);
            PlayerLoop.Run(0.6f);
            Assert.Equal(1f, first.resolvedStyle.opacity);
            // The popup's top has moved up from 756 (1080 × 0.7), the starting point the final
            // assertions measure from.
            Assert.True(first.style.top.value.value < 1080 * 0.7f);
            Assert.Equal(1, root.childCount);

            // At 1.1 s the second popup has appeared, and the third follows by 2.1 s.
            PlayerLoop.Run(0.5f);
            var second = root[1];
            Assert.Equal(new[] { "\uF005", "+5 REP" }, Texts(second));
            PlayerLoop.Run(1f);
            var third = root[2];
            Assert.Equal(new[] { "\uF3BF", "+10 XP" }, Texts(third));

            PlayerLoop.Run(3f);
            Assert.Equal(0, root.childCount);
            Assert.True(first.resolvedStyle.opacity < 0.1f);
            // The second popup started with one reward waiting, so it ran 1.5 times as fast and
            // rose 1.5 times as far as the last.
            Assert.Equal(1080 * 0.7f - 225f, second.style.top.value.value, 1);
            // Nothing was queued behind the third popup, so it rose the base 150 and ends at 606;
            // the second popup, at 225, ends at 531.
            Assert.Equal(1080 * 0.7f - 150f, third.style.top.value.value, 1);
        }

        [Fact]
        public void RewardsWithoutADocumentStillDrainTheQueue()
        {
            // With the document gone, the first two rewards have nowhere to appear, and they must
            // not hold up the queue.
            UnityEngine.Object.DestroyImmediate(document);
            CinematicAnimator.XPrewardReceived(1);
            CinematicAnimator.XPrewardReceived(2);
            var later = new UIDocument();
            CinematicAnimator.XPrewardReceived(3);
            // Only the third reward reaches the new document, as its first child, so the earlier
            // two were dropped rather than held back.
            Assert.Equal(new[] { "\uF3BF", "+3 XP" }, Texts(later.rootVisualElement[0]));
            PlayerLoop.Run(3f);
            // This document is not the test's own, so Dispose would not destroy it; it is
            // destroyed here instead.
            UnityEngine.Object.DestroyImmediate(later);
        }
    }
}
