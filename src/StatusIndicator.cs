/*
 * Builds a horizontal row holding a small round dot and a label, and recolors both whenever
 * CurrentStatus is set. Warning, Error and Processing also start a scheduled opacity pulse on the
 * dot. UpdateAppearance always stops any earlier pulse first, so status changes do not stack
 * schedules. The element can be built from UXML, where the traits read the label and status
 * attributes, or from code through either constructor and the Set methods.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CinematicUIAnimation
{
    /// <summary>
    /// A custom visual element that displays a colored status indicator
    /// with a pulsing dot and optional label.
    /// Usage: Add to a UXML layout or instantiate from code.
    /// </summary>
    public class StatusIndicator : VisualElement
    {
        /// <summary>
        /// Status colors and behavior
        /// </summary>
        public enum Status
        {
            Inactive,   // Gray/dim
            Active,     // Green
            Warning,    // Yellow/orange
            Error,      // Red
            Processing  // Blue pulse
        }

        // --- UXML Factory and Traits ---
        public new class UxmlFactory : UxmlFactory<StatusIndicator, UxmlTraits> { }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            /// <summary>
            /// Defaults to the same text that BuildUI gives the label.
            /// </summary>
            private UxmlStringAttributeDescription m_Label = new UxmlStringAttributeDescription
            {
                name = "label", defaultValue = "Status"
            };
            private UxmlEnumAttributeDescription<Status> m_Status = new UxmlEnumAttributeDescription<Status>
            {
                name = "status", defaultValue = Status.Inactive
            };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var indicator = ve as StatusIndicator;
                indicator.LabelText = m_Label.GetValueFromBag(bag, cc);
                // Assigning through the property runs UpdateAppearance, so UXML-created indicators
                // get their colors and pulse here.
                indicator.CurrentStatus = m_Status.GetValueFromBag(bag, cc);
            }
        }

        // --- Public Properties ---
        public string LabelText
        {
            // Returns an empty string rather than null if the label does not exist.
            get => label?.text ?? "";
            set { if (label != null) label.text = value; }
        }

        public Status CurrentStatus
        {
            get => currentStatus;
            // Every assignment restarts the pulse from full opacity, even one that repeats the
            // current value.
            set
            {
                currentStatus = value;
                UpdateAppearance();
            }
        }

        // --- Private State ---
        private VisualElement dot;
        private Label label;
        private IVisualElementScheduledItem pulseSchedule;
        private Status currentStatus = Status.Inactive;

        // --- Constructor ---
        public StatusIndicator()
        {
            // This constructor calls UpdateAppearance directly because it never goes through the
            // CurrentStatus setter.
            BuildUI();
            UpdateAppearance();
        }

        public StatusIndicator(string labelText, Status status = Status.Inactive)
        {
            BuildUI();
            LabelText = labelText;
            CurrentStatus = status;
        }

        // --- UI Construction ---
        private void BuildUI()
        {
            // Container
            style.flexDirection = FlexDirection.Row;
            style.alignItems = Align.Center;

            // Status dot
            dot = new VisualElement();
            dot.name = "status-dot";
            dot.style.width = 8;
            dot.style.height = 8;
            // A radius of half the 8-pixel size turns the square into a circle.
            dot.style.borderTopLeftRadius = dot.style.borderTopRightRadius =
                dot.style.borderBottomLeftRadius = dot.style.borderBottomRightRadius = 4;
            dot.style.marginRight = 6;
            // Matches the Inactive color in UpdateAppearance.
            dot.style.backgroundColor = new Color(0.4f, 0.4f, 0.4f); // Gray default
            Add(dot);

            // Label
            label = new Label("Status");
            label.style.fontSize = 11;
            label.style.color = new Color(0.7f, 0.7f, 0.7f);
            Add(label);
        }

        // --- Appearance Updates ---
        private void UpdateAppearance()
        {
            // Guards against calls made before BuildUI has created the dot.
            if (dot == null) return;

            // Clears any pulse and restores opacity 1, so Inactive and Active end up steady.
            StopPulse();

            switch (currentStatus)
            {
                case Status.Inactive:
                    dot.style.backgroundColor = new Color(0.4f, 0.4f, 0.4f);
                    label.style.color = new Color(0.5f, 0.5f, 0.5f);
                    break;

                case Status.Active:
                    dot.style.backgroundColor = new Color(0.2f, 0.9f, 0.3f);
                    label.style.color = new Color(0.7f, 0.9f, 0.7f);
                    break;

                case Status.Warning:
                    dot.style.backgroundColor = new Color(1f, 0.7f, 0.1f);
                    label.style.color = new Color(1f, 0.85f, 0.6f);
                    StartPulse();
                    break;

                case Status.Error:
                    dot.style.backgroundColor = new Color(1f, 0.2f, 0.2f);
                    label.style.color = new Color(1f, 0.6f, 0.6f);
                    StartPulse();
                    break;

                case Status.Processing:
                    dot.style.backgroundColor = new Color(0.3f, 0.7f, 1f);
                    label.style.color = new Color(0.7f, 0.85f, 1f);
                    StartPulse();
                    break;
            }
        }

        // --- Pulse Animation (opacity oscillation) ---
        private void StartPulse()
        {
            // Keeps at most one pulse schedule alive at a time.
            if (pulseSchedule != null) return;
            var time = 0f;
            // Runs every 50 ms, and time grows by 0.1 per tick, so the sine argument advances 0.4
            // per tick. The first tick gives 0.5 + sin(0.4) × 0.5 ≈ 0.69. Opacity sweeps 0..1 over
            // about 15.7 ticks, roughly 785 ms.
            pulseSchedule = schedule.Execute(() =>
            {
                time += 0.1f;
                dot.style.opacity = 0.5f + Mathf.Sin(time * 4f) * 0.5f;
            }).Every(50);
        }

        private void StopPulse()
        {
            if (pulseSchedule != null)
            {
                // Nulling after Pause lets the next StartPulse create a fresh schedule, with time
                // starting again at 0.
                pulseSchedule.Pause();
                pulseSchedule = null;
            }
            // Keeps a pulse stopped mid-cycle from leaving the dot dim.
            if (dot != null) dot.style.opacity = 1f;
        }

        // --- Public API ---
        public void SetActive(string text = null) { if (text != null) LabelText = text; CurrentStatus = Status.Active; }
        /// <summary>
        /// A null text keeps the current label, while the status is always reassigned and its
        /// appearance reapplied.
        /// </summary>
        public void SetInactive(string text = null) { if (text != null) LabelText = text; CurrentStatus = Status.Inactive; }
        public void SetWarning(string text = null) { if (text != null) LabelText = text; CurrentStatus = Status.Warning; }
        public void SetError(string text = null) { if (text != null) LabelText = text; CurrentStatus = Status.Error; }
        public void SetProcessing(string text = null) { if (text != null) LabelText = text; CurrentStatus = Status.Processing; }
    }
}
