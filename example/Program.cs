using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CinematicUIAnimation.Example
{
    /// <summary>
    /// Does the engine's part for the library: a document, a panel made as a layout file would
    /// make it, and the frame loop. There is no renderer, so it prints the elements' state.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var document = new UIDocument();
            var root = document.rootVisualElement;

            var attributes = new UxmlAttributeBag { ["auto-fade-in"] = "true", ["fade-duration"] = "0.5" };
            var panel = new AnimatedPanel.UxmlFactory().Create(attributes, new CreationContext());
            root.Add(panel);

            var label = new AnimatedLabel();
            panel.Add(label);
            label.TypewriterText("Uplink established.");

            var status = new StatusIndicator("Decrypting", StatusIndicator.Status.Processing);
            panel.Add(status);

            CinematicAnimator.XPrewardReceived(10);

            var time = 0f;
            foreach (var seconds in new[] { 0.1f, 0.4f, 0.5f, 2f })
            {
                PlayerLoop.Run(seconds);
                time += seconds;
                // The popup is the root's child after the panel: an icon label, then its text.
                var popup = root.childCount > 1 ? ((Label)root[1][1]).text : "(gone)";
                Console.WriteLine($"{time:0.00} s: panel opacity {panel.resolvedStyle.opacity:0.00} | label \"{label.text}\" | " +
                    $"{status.LabelText} dot opacity {status[0].resolvedStyle.opacity:0.00} | popup {popup}");
            }
        }
    }
}
