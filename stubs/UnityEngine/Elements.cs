// A stand-in for Unity's UI Toolkit elements, not the engine: an element tree with inline styles,
// panels with attach events, documents, and one scheduler that the frame loop drives. Nothing is
// drawn or laid out; the tree and its inline styles are the screen.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    /// <summary>Sent to each element that has just joined a panel.</summary>
    public class AttachToPanelEvent
    {
    }

    public interface IPanel
    {
        VisualElement visualTree { get; }
    }

    public interface ITransform
    {
        Vector3 position { get; set; }
    }

    public class VisualElement : IResolvedStyle
    {
        private readonly List<VisualElement> children = new List<VisualElement>();
        private readonly List<Delegate> callbacks = new List<Delegate>();

        public string name { get; set; }
        public IStyle style { get; } = new InlineStyle();
        public IResolvedStyle resolvedStyle => this;
        public IVisualElementScheduler schedule => Scheduler.Instance;
        public ITransform transform { get; } = new ElementTransform();
        public PickingMode pickingMode { get; set; }
        public VisualElement parent { get; private set; }
        public IPanel panel { get; internal set; }
        public int childCount => children.Count;
        public VisualElement this[int index] => children[index];

        /// <summary>The inline left, top, width and height in pixels; 0 where unset or not pixels.</summary>
        public Rect layout => new Rect(Pixels(style.left), Pixels(style.top), Pixels(style.width), Pixels(style.height));

        /// <summary>The layout, moved by the layout positions of every ancestor.</summary>
        public Rect worldBound
        {
            get
            {
                var bound = layout;
                for (var ancestor = parent; ancestor != null; ancestor = ancestor.parent)
                {
                    bound.x += ancestor.layout.x;
                    bound.y += ancestor.layout.y;
                }
                return bound;
            }
        }

        float IResolvedStyle.opacity => style.opacity.keyword == StyleKeyword.Null ? 1f : style.opacity.value;
        Color IResolvedStyle.backgroundColor => style.backgroundColor.value;
        Color IResolvedStyle.color => style.color.keyword == StyleKeyword.Null ? Color.black : style.color.value;
        float IResolvedStyle.height => Pixels(style.height);
        Position IResolvedStyle.position => style.position.value;

        public VisualElement ElementAt(int index) => children[index];

        /// <summary>
        /// Takes the child from any former parent and appends it. When this element is in a
        /// panel, the child's subtree joins it and each element that joined gets its attach
        /// callbacks.
        /// </summary>
        public void Add(VisualElement child)
        {
            child.parent?.Remove(child);
            children.Add(child);
            child.parent = this;
            var joined = new List<VisualElement>();
            child.SetPanel(panel, joined);
            foreach (var element in joined)
            {
                element.Send(new AttachToPanelEvent());
            }
        }

        public void Remove(VisualElement child)
        {
            if (!children.Remove(child)) throw new ArgumentException("The element is not a child of this element.");
            child.parent = null;
            child.SetPanel(null, new List<VisualElement>());
        }

        public void RemoveAt(int index) => Remove(children[index]);

        public void Clear()
        {
            foreach (var child in children.ToList()) Remove(child);
        }

        /// <summary>Moves this element last among its siblings, where it draws on top.</summary>
        public void BringToFront()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Add(this);
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback)
        {
            callbacks.Add(callback);
        }

        private void Send<TEventType>(TEventType evt)
        {
            foreach (var callback in callbacks.OfType<EventCallback<TEventType>>().ToList()) callback(evt);
        }

        private void SetPanel(IPanel newPanel, List<VisualElement> joined)
        {
            if (newPanel != null && newPanel != panel) joined.Add(this);
            panel = newPanel;
            foreach (var child in children) child.SetPanel(newPanel, joined);
        }

        private static float Pixels(StyleLength length) => length.value.unit == LengthUnit.Pixel ? length.value.value : 0f;

        private class ElementTransform : ITransform
        {
            public Vector3 position { get; set; }
        }

        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }

        /// <summary>Applies the name attribute.</summary>
        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits
        {
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                if (bag.TryGetAttributeValue("name", out var value)) ve.name = value;
            }
        }
    }

    public class Label : VisualElement
    {
        public string text { get; set; } = "";

        public Label()
        {
        }

        public Label(string text)
        {
            this.text = text;
        }

        /// <summary>Applies the text attribute, after the inherited ones.</summary>
        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                if (bag.TryGetAttributeValue("text", out var value)) ((Label)ve).text = value;
            }
        }
    }

    /// <summary>A panel: the root of a tree that is on screen.</summary>
    internal class Panel : IPanel
    {
        public VisualElement visualTree { get; } = new VisualElement();

        public Panel()
        {
            visualTree.panel = this;
        }
    }

    /// <summary>A document with a panel of its own, whose root is rootVisualElement.</summary>
    public class UIDocument : Object
    {
        public VisualElement rootVisualElement { get; } = new Panel().visualTree;
    }

    /// <summary>What a scheduled item is told when it runs.</summary>
    public struct TimerState
    {
        /// <summary>The scheduler's clock in milliseconds at this run.</summary>
        public long now { get; internal set; }
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);

        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        /// <summary>Repeats the item once intervalMs have passed since its last run.</summary>
        IVisualElementScheduledItem Every(long intervalMs);

        /// <summary>Its first run comes no sooner than delayMs from now.</summary>
        IVisualElementScheduledItem StartingIn(long delayMs);

        /// <summary>Runs it once, delayMs from now.</summary>
        IVisualElementScheduledItem ExecuteLater(long delayMs);

        /// <summary>Checked before each run; once true the item is dropped without running.</summary>
        IVisualElementScheduledItem Until(Func<bool> stopCondition);

        /// <summary>Drops the item.</summary>
        void Pause();
    }

    /// <summary>
    /// The one scheduler that serves every element. Each frame runs the items that are due, in
    /// the order they were scheduled.
    /// </summary>
    internal class Scheduler : IVisualElementScheduler
    {
        internal static readonly Scheduler Instance = new Scheduler();

        private readonly List<Item> items = new List<Item>();

        /// <summary>The virtual clock in whole milliseconds.</summary>
        internal long Now { get; private set; }

        public IVisualElementScheduledItem Execute(Action timerUpdateEvent) => Execute(_ => timerUpdateEvent());

        public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent)
        {
            var item = new Item(this, timerUpdateEvent);
            items.Add(item);
            return item;
        }

        internal void RunFrame(int frameMilliseconds)
        {
            Now += frameMilliseconds;
            // The list is copied first, so items scheduled while this frame runs wait for a later
            // one.
            foreach (var item in items.ToList())
            {
                if (!item.Dropped && item.Due <= Now) item.Run();
            }
            items.RemoveAll(item => item.Dropped);
        }

        private class Item : IVisualElementScheduledItem
        {
            private readonly Scheduler scheduler;
            private readonly Action<TimerState> action;
            // Negative means the item runs once.
            private long interval = -1;
            private Func<bool> until;

            internal long Due;
            internal bool Dropped;

            internal Item(Scheduler scheduler, Action<TimerState> action)
            {
                this.scheduler = scheduler;
                this.action = action;
                Due = scheduler.Now;
            }

            public IVisualElementScheduledItem Every(long intervalMs) { interval = intervalMs; return this; }
            public IVisualElementScheduledItem StartingIn(long delayMs) { Due = scheduler.Now + delayMs; return this; }
            public IVisualElementScheduledItem ExecuteLater(long delayMs) { interval = -1; Due = scheduler.Now + delayMs; return this; }
            public IVisualElementScheduledItem Until(Func<bool> stopCondition) { until = stopCondition; return this; }
            public void Pause() { Dropped = true; }

            internal void Run()
            {
                if (until != null && until())
                {
                    Dropped = true;
                    return;
                }
                // The next run is settled before the action, so the action may pause its own item.
                if (interval < 0) Dropped = true;
                else Due = scheduler.Now + interval;
                action(new TimerState { now = scheduler.Now });
            }
        }
    }
}
