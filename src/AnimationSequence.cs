using System;
using System.Collections.Generic;

namespace CinematicUIAnimation
{
    /// <summary>
    /// Runs steps one after another. Each step is handed a finish callback, and the next step
    /// starts only when that is called, so a step may wait for an animation of any length.
    /// </summary>
    public class AnimationSequence
    {
        private readonly List<Action<Action>> steps = new List<Action<Action>>();
        private Action onComplete;

        /// <summary>Appends a step; it calls the action it is handed once it is done.</summary>
        public AnimationSequence Then(Action<Action> step) { steps.Add(step); return this; }

        /// <summary>Runs after the last step has called its finish callback.</summary>
        public AnimationSequence OnComplete(Action callback) { onComplete = callback; return this; }

        /// <summary>Starts the first step.</summary>
        public void Play()
        {
            RunStep(0);
        }

        private void RunStep(int index)
        {
            if (index >= steps.Count)
            {
                // A sequence without an OnComplete callback just ends here.
                onComplete?.Invoke();
                return;
            }
            steps[index](() => RunStep(index + 1));
        }
    }
}
