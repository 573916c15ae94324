using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace CinematicUIAnimation
{
    /// <summary>
    /// Handle to control an active animation.
    /// </summary>
    public class AnimationHandle
    {
        private IVisualElementScheduledItem scheduledItem;
        private bool isCancelled;
        private bool isComplete;

        /// <summary>Whether the animation has finished.</summary>
        public bool IsComplete => isComplete;

        /// <summary>Whether the animation was cancelled.</summary>
        public bool IsCancelled => isCancelled;

        /// <summary>Whether the animation is still running.</summary>
        public bool IsRunning => !isComplete && !isCancelled;

        /// <summary>The visual element being animated.</summary>
        public VisualElement Element { get; set; }

        public AnimationHandle(IVisualElementScheduledItem item = null) { scheduledItem = item; }
        public void SetScheduledItem(IVisualElementScheduledItem item) { scheduledItem = item; }

        /// <summary>Cancel the animation immediately.</summary>
        public void Cancel()
        {
            // Cancel does nothing once complete or already cancelled, so repeated calls are
            // harmless.
            if (IsRunning)
            {
                isCancelled = true;
                // The scheduled item may be null, as when the handle was built with null and never
                // given one.
                scheduledItem?.Pause();
            }
        }

        /// <summary>
        /// Only sets the flag; it does not pause the scheduled item.
        /// </summary>
        public void MarkComplete() { isComplete = true; }
    }

    /// <summary>
    /// Group multiple animation handles for batch control.
    /// </summary>
    public class AnimationGroup
    {
        private List<AnimationHandle> handles = new List<AnimationHandle>();
        private Action onAllComplete;

        public void Add(AnimationHandle handle) { handles.Add(handle); }

        /// <summary>Cancel all animations in this group.</summary>
        public void CancelAll()
        {
            foreach (var handle in handles)
                handle.Cancel();
        }

        public AnimationGroup OnAllComplete(Action callback) { onAllComplete = callback; return this; }

        /// <summary>
        /// Must be called by whoever drives the animations; nothing here triggers it automatically.
        /// </summary>
        public void CheckCompletion()
        {
            var allComplete = true;
            foreach (var handle in handles)
            {
                // Cancelled handles count as finished, so a group fires its callback after a
                // cancel too.
                if (handle.IsRunning) { allComplete = false; break; }
            }
            if (allComplete && onAllComplete != null)
            {
                // The callback is cleared after firing so it runs at most once per registration;
                // an empty group fires on the first check.
                onAllComplete();
                onAllComplete = null;
            }
        }
    }
}
