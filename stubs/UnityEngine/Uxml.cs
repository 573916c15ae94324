// A stand-in for Unity's UXML creation, not the engine: what the engine does when it loads a
// layout file, making an element through its factory and applying the file's attributes.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public interface IUxmlAttributes
    {
        bool TryGetAttributeValue(string attributeName, out string value);
    }

    public struct CreationContext
    {
    }

    /// <summary>HOST: the attributes of one element in a layout file, by name.</summary>
    public class UxmlAttributeBag : Dictionary<string, string>, IUxmlAttributes
    {
        public bool TryGetAttributeValue(string attributeName, out string value) => TryGetValue(attributeName, out value);
    }

    /// <summary>Applies a layout file's attributes to an element that was just made.</summary>
    public class UxmlTraits
    {
        public virtual void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
        }
    }

    public class UxmlFactory<TCreatedType, TTraits>
        where TCreatedType : VisualElement, new()
        where TTraits : UxmlTraits, new()
    {
        /// <summary>HOST: makes a new element and runs the traits' Init on it.</summary>
        public TCreatedType Create(IUxmlAttributes bag, CreationContext cc)
        {
            var element = new TCreatedType();
            new TTraits().Init(element, bag, cc);
            return element;
        }
    }

    /// <summary>One attribute: the bag's value parsed, or defaultValue when the bag lacks it.</summary>
    public abstract class TypedUxmlAttributeDescription<T>
    {
        public string name { get; set; }
        public T defaultValue { get; set; }

        public T GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            bag.TryGetAttributeValue(name, out var text) ? Parse(text) : defaultValue;

        protected abstract T Parse(string text);
    }

    public class UxmlFloatAttributeDescription : TypedUxmlAttributeDescription<float>
    {
        protected override float Parse(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    }

    public class UxmlBoolAttributeDescription : TypedUxmlAttributeDescription<bool>
    {
        protected override bool Parse(string text) => bool.Parse(text);
    }

    public class UxmlStringAttributeDescription : TypedUxmlAttributeDescription<string>
    {
        protected override string Parse(string text) => text;
    }

    public class UxmlEnumAttributeDescription<T> : TypedUxmlAttributeDescription<T> where T : struct, Enum
    {
        protected override T Parse(string text) => Enum.Parse<T>(text);
    }
}
