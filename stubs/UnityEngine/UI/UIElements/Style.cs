// Stand-in for Unity's UI Toolkit inline styles (IStyle, IResolvedStyle, Style* values, Length, style enums): values held as set, nothing is resolved from style sheets.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }
    public enum AngleUnit { Degree, Gradian, Radian, Turn }
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum Wrap { NoWrap, Wrap, WrapReverse }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum Overflow { Visible, Hidden }
    public enum WhiteSpace { Normal, NoWrap, Pre, PreWrap }

    public struct Length : IEquatable<Length>
    {
        public Length(float value) : this(value, LengthUnit.Pixel) { }
        public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; }
        public float value { get; set; }
        public LengthUnit unit { get; set; }
        public static Length Percent(float value) => new(value, LengthUnit.Percent);
        public static implicit operator Length(float value) => new(value);
        public static bool operator ==(Length a, Length b) => a.Equals(b);
        public static bool operator !=(Length a, Length b) => !a.Equals(b);
        public bool Equals(Length other) => value == other.value && unit == other.unit;
        public override bool Equals(object obj) => obj is Length l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(value, unit);
        public override string ToString() => unit == LengthUnit.Percent ? $"{value}%" : $"{value}px";
    }

    public struct Angle
    {
        public Angle(float value, AngleUnit unit = AngleUnit.Degree) { this.value = value; this.unit = unit; }
        public float value { get; set; }
        public AngleUnit unit { get; set; }
        public static Angle Degrees(float value) => new(value);
        public static implicit operator Angle(float value) => new(value);
    }

    public struct Translate
    {
        public Translate(Length x, Length y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public Length x { get; set; }
        public Length y { get; set; }
        public float z { get; set; }
    }

    public struct Scale
    {
        public Scale(Vector2 scale) { value = new Vector3(scale.x, scale.y, 1); }
        public Scale(Vector3 scale) { value = scale; }
        public Vector3 value { get; set; }
    }

    public struct Rotate
    {
        public Rotate(Angle angle) { this.angle = angle; }
        public Angle angle { get; set; }
    }

    public struct Background
    {
        public Texture2D texture { get; set; }
        public Sprite sprite { get; set; }
        public static Background FromTexture2D(Texture2D t) => new() { texture = t };
        public static Background FromSprite(Sprite s) => new() { sprite = s };
    }

    public struct StylePropertyName : IEquatable<StylePropertyName>
    {
        private readonly string name;
        public StylePropertyName(string name) { this.name = name; }
        public static implicit operator StylePropertyName(string name) => new(name);
        public bool Equals(StylePropertyName other) => name == other.name;
        public override bool Equals(object obj) => obj is StylePropertyName n && Equals(n);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name;
    }

    public struct StyleLength
    {
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword k) { value = default; keyword = k; }
        public Length value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleLength(float v) => new(v);
        public static implicit operator StyleLength(Length v) => new(v);
        public static implicit operator StyleLength(StyleKeyword k) => new(k);
        public static bool operator ==(StyleLength a, StyleLength b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleLength a, StyleLength b) => !(a == b);
        public override bool Equals(object obj) => obj is StyleLength l && this == l;
        public override int GetHashCode() => HashCode.Combine(value, keyword);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleFloat
    {
        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword k) { value = 0; keyword = k; }
        public float value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleFloat(float v) => new(v);
        public static implicit operator StyleFloat(StyleKeyword k) => new(k);
    }

    public struct StyleColor
    {
        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword k) { value = Color.clear; keyword = k; }
        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleColor(Color v) => new(v);
        public static implicit operator StyleColor(StyleKeyword k) => new(k);
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword k) { value = default; keyword = k; }
        public T value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleEnum<T>(T v) => new(v);
        public static implicit operator StyleEnum<T>(StyleKeyword k) => new(k);
    }

    public struct StyleBackground
    {
        public StyleBackground(Background v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
        public StyleBackground(Sprite v) : this(Background.FromSprite(v)) { }
        public StyleBackground(StyleKeyword k) { value = default; keyword = k; }
        public Background value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleBackground(Background v) => new(v);
        public static implicit operator StyleBackground(Texture2D v) => new(v);
        public static implicit operator StyleBackground(Sprite v) => new(v);
        public static implicit operator StyleBackground(StyleKeyword k) => new(k);
    }

    public struct StyleTranslate
    {
        public StyleTranslate(Translate v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleTranslate(StyleKeyword k) { value = default; keyword = k; }
        public Translate value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleTranslate(Translate v) => new(v);
        public static implicit operator StyleTranslate(StyleKeyword k) => new(k);
    }

    public struct StyleScale
    {
        public StyleScale(Scale v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleScale(StyleKeyword k) { value = default; keyword = k; }
        public Scale value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleScale(Scale v) => new(v);
        public static implicit operator StyleScale(Vector2 v) => new(new Scale(v));
        public static implicit operator StyleScale(StyleKeyword k) => new(k);
    }

    public struct StyleRotate
    {
        public StyleRotate(Rotate v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleRotate(StyleKeyword k) { value = default; keyword = k; }
        public Rotate value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleRotate(Rotate v) => new(v);
        public static implicit operator StyleRotate(StyleKeyword k) => new(k);
    }

    public interface IStyle
    {
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength maxHeight { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
        StyleLength fontSize { get; set; }
        StyleFloat opacity { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleColor color { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleEnum<ScaleMode> unityBackgroundScaleMode { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleTranslate translate { get; set; }
        StyleScale scale { get; set; }
        StyleRotate rotate { get; set; }
    }

    public interface IResolvedStyle
    {
        float left { get; }
        float top { get; }
        float width { get; }
        float height { get; }
        float paddingRight { get; }
        float borderTopLeftRadius { get; }
        float borderTopRightRadius { get; }
        float borderBottomLeftRadius { get; }
        float borderBottomRightRadius { get; }
        float opacity { get; }
        Color color { get; }
        Color backgroundColor { get; }
        DisplayStyle display { get; }
        Visibility visibility { get; }
    }

    // The element's inline style; read as resolved style, set values win, geometry comes from layout.
    internal sealed class InlineStyle : IStyle, IResolvedStyle
    {
        private readonly VisualElement owner;
        public InlineStyle(VisualElement owner) { this.owner = owner; }

        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleLength right { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleLength width { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleLength minWidth { get; set; } = StyleKeyword.Null;
        public StyleLength maxWidth { get; set; } = StyleKeyword.Null;
        public StyleLength maxHeight { get; set; } = StyleKeyword.Null;
        public StyleLength marginLeft { get; set; } = StyleKeyword.Null;
        public StyleLength marginTop { get; set; } = StyleKeyword.Null;
        public StyleLength marginRight { get; set; } = StyleKeyword.Null;
        public StyleLength marginBottom { get; set; } = StyleKeyword.Null;
        public StyleLength paddingLeft { get; set; } = StyleKeyword.Null;
        public StyleLength paddingTop { get; set; } = StyleKeyword.Null;
        public StyleLength paddingRight { get; set; } = StyleKeyword.Null;
        public StyleLength paddingBottom { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopRightRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderBottomLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderBottomRightRadius { get; set; } = StyleKeyword.Null;
        public StyleLength fontSize { get; set; } = StyleKeyword.Null;
        /// <summary>
        /// From here on, every property has a value whose keyword is Undefined: either the
        /// initializer's value, or the type's default (the enum's first member, a zero float) where
        /// there is none. Unity's inline style instead reports StyleKeyword.Null for any property
        /// not set inline. Code that checks keyword == StyleKeyword.Null to tell an unset value
        /// from a set one therefore sees these properties as set in this stub, while the Length
        /// properties above do start at Null as in Unity.
        /// </summary>
        public StyleFloat opacity { get; set; } = 1f;
        public StyleFloat flexGrow { get; set; }
        public StyleFloat flexShrink { get; set; } = 1f;
        public StyleColor color { get; set; } = Color.black;
        public StyleColor backgroundColor { get; set; } = Color.clear;
        public StyleColor unityBackgroundImageTintColor { get; set; } = Color.white;
        public StyleBackground backgroundImage { get; set; }
        public StyleEnum<ScaleMode> unityBackgroundScaleMode { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<Visibility> visibility { get; set; }
        public StyleEnum<Overflow> overflow { get; set; }
        public StyleEnum<FlexDirection> flexDirection { get; set; }
        public StyleEnum<Wrap> flexWrap { get; set; }
        public StyleEnum<Justify> justifyContent { get; set; }
        public StyleEnum<Align> alignItems { get; set; } = Align.Stretch;
        public StyleEnum<WhiteSpace> whiteSpace { get; set; }
        public StyleEnum<TextAnchor> unityTextAlign { get; set; }
        public StyleTranslate translate { get; set; }
        public StyleScale scale { get; set; } = new Scale(Vector3.one);
        public StyleRotate rotate { get; set; }

        float IResolvedStyle.left => owner.layout.x;
        float IResolvedStyle.top => owner.layout.y;
        float IResolvedStyle.width => owner.layout.width;
        float IResolvedStyle.height => owner.layout.height;
        /// <summary>
        /// The resolved padding and corner radii return the stored number as is, with no unit
        /// conversion. A percent Length such as Length.Percent(50) reads as 50, and a property
        /// still at StyleKeyword.Null reads as 0, since its value is the default Length. Unity
        /// instead resolves these to pixels from layout and style sheets.
        /// </summary>
        float IResolvedStyle.paddingRight => paddingRight.value.value;
        float IResolvedStyle.borderTopLeftRadius => borderTopLeftRadius.value.value;
        float IResolvedStyle.borderTopRightRadius => borderTopRightRadius.value.value;
        float IResolvedStyle.borderBottomLeftRadius => borderBottomLeftRadius.value.value;
        float IResolvedStyle.borderBottomRightRadius => borderBottomRightRadius.value.value;
        float IResolvedStyle.opacity => opacity.value;
        Color IResolvedStyle.color => color.value;
        Color IResolvedStyle.backgroundColor => backgroundColor.value;
        DisplayStyle IResolvedStyle.display => display.value;
        Visibility IResolvedStyle.visibility => visibility.value;
    }
}
