// A stand-in for Unity's UI Toolkit styles, not the engine: inline style values that keep what was
// last set. There is no stylesheet and no layout engine, so the resolved style is read from them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Null, the default, marks a property that was never set or was cleared; Undefined marks one
    /// that holds a value.
    /// </summary>
    public enum StyleKeyword
    {
        /// <summary>
        /// Unity also has the keywords Auto, None and Initial, which this stub lacks.
        /// </summary>
        Null,
        Undefined
    }

    public enum LengthUnit
    {
        Pixel,
        Percent
    }

    public enum TimeUnit
    {
        /// <summary>
        /// Unity's TimeUnit also has Millisecond; this stub knows seconds only.
        /// </summary>
        Second
    }

    public enum DisplayStyle
    {
        Flex,
        None
    }

    /// <summary>Relative comes first, so an unset position reads as Relative.</summary>
    public enum Position
    {
        Relative,
        Absolute
    }

    public enum Overflow
    {
        Visible,
        Hidden
    }

    public enum TextOverflow
    {
        Clip,
        Ellipsis
    }

    public enum FlexDirection
    {
        /// <summary>
        /// Unity also has ColumnReverse and RowReverse; Column stays first, so an unset direction
        /// reads as Column in both.
        /// </summary>
        Column,
        Row
    }

    public enum Align
    {
        /// <summary>
        /// Unity's Align starts with Auto and FlexStart and ends with Stretch, so an unset value
        /// reads as Center in this stub but as Auto in Unity.
        /// </summary>
        Center,
        FlexEnd
    }

    public enum Justify
    {
        /// <summary>
        /// Unity's Justify has FlexStart first and adds FlexEnd and the Space values, so an unset
        /// value reads as Center here but as FlexStart in Unity.
        /// </summary>
        Center
    }

    public enum PickingMode
    {
        Position,
        Ignore
    }

    /// <summary>A length in pixels, or a percentage of the parent's.</summary>
    public record struct Length(float value, LengthUnit unit = LengthUnit.Pixel)
    {
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float pixels) => new Length(pixels);
    }

    /// <summary>An angle in degrees.</summary>
    public record struct Angle(float value)
    {
        public static Angle Degrees(float value) => new Angle(value);
        public static explicit operator Angle(float degrees) => new Angle(degrees);
    }

    public record struct Rotate(Angle angle);

    public record struct Scale(Vector3 value)
    {
        public Scale(Vector2 value) : this(new Vector3(value.x, value.y, 1f)) { }
    }

    public record struct Translate(Length x, Length y);

    public record struct TransformOrigin(Length x, Length y, float z = 0f);

    public record struct TimeValue(float value, TimeUnit unit);

    public record struct StylePropertyName(string name);

    public record struct StyleFloat(float value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public static implicit operator StyleFloat(float value) => new StyleFloat(value);
    }

    public record struct StyleLength(Length value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public static implicit operator StyleLength(float pixels) => new StyleLength(pixels);
        public static implicit operator StyleLength(Length value) => new StyleLength(value);
    }

    public record struct StyleColor(Color value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public static implicit operator StyleColor(Color value) => new StyleColor(value);
        public static implicit operator StyleColor(StyleKeyword keyword) => new StyleColor(default, keyword);
    }

    public record struct StyleEnum<T>(T value, StyleKeyword keyword = StyleKeyword.Undefined) where T : struct
    {
        public static implicit operator StyleEnum<T>(T value) => new StyleEnum<T>(value);
    }

    public record struct StyleScale(Scale value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public static implicit operator StyleScale(Scale value) => new StyleScale(value);
    }

    public record struct StyleRotate(Rotate value, StyleKeyword keyword = StyleKeyword.Undefined);

    public record struct StyleTranslate(Translate value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public static implicit operator StyleTranslate(Translate value) => new StyleTranslate(value);
    }

    public record struct StyleTransformOrigin(TransformOrigin value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public static implicit operator StyleTransformOrigin(TransformOrigin value) => new StyleTransformOrigin(value);
    }

    public record struct StyleFont(Font value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public static implicit operator StyleFont(Font value) => new StyleFont(value);
    }

    public record struct StyleList<T>(List<T> value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public static implicit operator StyleList<T>(List<T> value) => new StyleList<T>(value);
    }

    /// <summary>
    /// An element's inline style. Each property keeps the last value set; one never set reads as
    /// its default, with keyword Null.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<Align> alignItems { get => Get<StyleEnum<Align>>(); set => Set(value); }
        StyleColor backgroundColor { get => Get<StyleColor>(); set => Set(value); }
        StyleColor borderBottomColor { get => Get<StyleColor>(); set => Set(value); }
        StyleLength borderBottomLeftRadius { get => Get<StyleLength>(); set => Set(value); }
        StyleLength borderBottomRightRadius { get => Get<StyleLength>(); set => Set(value); }
        StyleFloat borderBottomWidth { get => Get<StyleFloat>(); set => Set(value); }
        StyleColor borderLeftColor { get => Get<StyleColor>(); set => Set(value); }
        StyleFloat borderLeftWidth { get => Get<StyleFloat>(); set => Set(value); }
        StyleColor borderRightColor { get => Get<StyleColor>(); set => Set(value); }
        StyleFloat borderRightWidth { get => Get<StyleFloat>(); set => Set(value); }
        StyleColor borderTopColor { get => Get<StyleColor>(); set => Set(value); }
        StyleLength borderTopLeftRadius { get => Get<StyleLength>(); set => Set(value); }
        StyleLength borderTopRightRadius { get => Get<StyleLength>(); set => Set(value); }
        StyleFloat borderTopWidth { get => Get<StyleFloat>(); set => Set(value); }
        StyleLength bottom { get => Get<StyleLength>(); set => Set(value); }
        StyleColor color { get => Get<StyleColor>(); set => Set(value); }
        StyleEnum<DisplayStyle> display { get => Get<StyleEnum<DisplayStyle>>(); set => Set(value); }
        StyleEnum<FlexDirection> flexDirection { get => Get<StyleEnum<FlexDirection>>(); set => Set(value); }
        StyleLength fontSize { get => Get<StyleLength>(); set => Set(value); }
        StyleLength height { get => Get<StyleLength>(); set => Set(value); }
        StyleEnum<Justify> justifyContent { get => Get<StyleEnum<Justify>>(); set => Set(value); }
        StyleLength left { get => Get<StyleLength>(); set => Set(value); }
        StyleLength marginBottom { get => Get<StyleLength>(); set => Set(value); }
        StyleLength marginRight { get => Get<StyleLength>(); set => Set(value); }
        StyleLength marginTop { get => Get<StyleLength>(); set => Set(value); }
        StyleLength maxWidth { get => Get<StyleLength>(); set => Set(value); }
        StyleFloat opacity { get => Get<StyleFloat>(); set => Set(value); }
        StyleEnum<Overflow> overflow { get => Get<StyleEnum<Overflow>>(); set => Set(value); }
        StyleLength paddingBottom { get => Get<StyleLength>(); set => Set(value); }
        StyleLength paddingLeft { get => Get<StyleLength>(); set => Set(value); }
        StyleLength paddingRight { get => Get<StyleLength>(); set => Set(value); }
        StyleLength paddingTop { get => Get<StyleLength>(); set => Set(value); }
        StyleEnum<Position> position { get => Get<StyleEnum<Position>>(); set => Set(value); }
        StyleLength right { get => Get<StyleLength>(); set => Set(value); }
        StyleRotate rotate { get => Get<StyleRotate>(); set => Set(value); }
        StyleScale scale { get => Get<StyleScale>(); set => Set(value); }
        StyleEnum<TextOverflow> textOverflow { get => Get<StyleEnum<TextOverflow>>(); set => Set(value); }
        StyleLength top { get => Get<StyleLength>(); set => Set(value); }
        StyleTransformOrigin transformOrigin { get => Get<StyleTransformOrigin>(); set => Set(value); }
        /// <summary>
        /// This stub only stores the transition settings, so a later change to a listed property
        /// takes effect at once, unlike Unity, which animates that change over the given duration.
        /// </summary>
        StyleList<TimeValue> transitionDuration { get => Get<StyleList<TimeValue>>(); set => Set(value); }
        StyleList<StylePropertyName> transitionProperty { get => Get<StyleList<StylePropertyName>>(); set => Set(value); }
        StyleTranslate translate { get => Get<StyleTranslate>(); set => Set(value); }
        StyleFont unityFont { get => Get<StyleFont>(); set => Set(value); }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get => Get<StyleEnum<FontStyle>>(); set => Set(value); }
        StyleEnum<TextAnchor> unityTextAlign { get => Get<StyleEnum<TextAnchor>>(); set => Set(value); }
        StyleLength width { get => Get<StyleLength>(); set => Set(value); }

        /// <summary>The values set so far, by property name.</summary>
        internal Dictionary<string, object> Values { get; }

        private T Get<T>([CallerMemberName] string property = null) =>
            Values.TryGetValue(property, out var value) ? (T)value : default;

        private void Set<T>(T value, [CallerMemberName] string property = null)
        {
            // A value whose keyword is Null equals default(T), so storing it clears the property.
            Values[property] = value;
        }
    }

    /// <summary>The style values that src/ reads back; the inline value where one is set.</summary>
    public interface IResolvedStyle
    {
        float opacity { get; }
        Color backgroundColor { get; }
        Color color { get; }
        float height { get; }
        Position position { get; }
    }

    internal class InlineStyle : IStyle
    {
        Dictionary<string, object> IStyle.Values { get; } = new Dictionary<string, object>();
    }
}
