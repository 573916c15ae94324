using System.Collections.Generic;
using Xunit;

// The stand-in's scheduler and CinematicAnimator's registries are static, so tests run one at a
// time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CinematicUIAnimation.Tests
{
    public class CoreTests
    {
        [Fact]
        public void SequenceRunsEachStepWhenThePreviousFinishes()
        {
            var log = new List<string>();
            System.Action finishFirst = null;
            CinematicAnimator.Sequence()
                .Then(finish => { log.Add("first"); finishFirst = finish; })
                .Then(finish => { log.Add("second"); finish(); })
                .OnComplete(() => log.Add("done"))
                .Play();
            Assert.Equal(new[] { "first" }, log);

            finishFirst();
            Assert.Equal(new[] { "first", "second", "done" }, log);

            // Without OnComplete the sequence just ends.
            var ran = false;
            CinematicAnimator.Sequence().Then(finish => { ran = true; finish(); }).Play();
            Assert.True(ran);
        }
    }
}
