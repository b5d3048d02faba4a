/*
 * A plain stand-in for Unity's UIElements (not served by any registry): an element tree with names,
 * style classes and an inline style that can be read back, labels, toggles whose value change
 * runs their callbacks, buttons that a host can click, a scroll view and the document's root.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum FlexDirection { Column, Row }
    public enum Wrap { NoWrap, Wrap }
    public enum WhiteSpace { Normal, NoWrap }
    public enum StyleKeyword { Auto }

    public struct Length
    {
        public float value;
        public bool percent;
        public static Length Percent(float value) { return new Length { value = value, percent = true }; }
    }

    public struct StyleLength
    {
        public Length value;
        public StyleKeyword? keyword;
        public static implicit operator StyleLength(float v) { return new StyleLength { value = new Length { value = v } }; }
        public static implicit operator StyleLength(Length v) { return new StyleLength { value = v }; }
        public static implicit operator StyleLength(StyleKeyword k) { return new StyleLength { keyword = k }; }
    }

    public class Style
    {
        public DisplayStyle display;
        public FlexDirection flexDirection;
        public Wrap flexWrap;
        public WhiteSpace whiteSpace;
        public float flexGrow, flexShrink, borderLeftWidth, borderRightWidth, borderTopWidth, borderBottomWidth;
        public StyleLength width, minWidth, minHeight, maxHeight, fontSize,
            marginLeft, marginRight, marginTop, marginBottom, paddingLeft, paddingRight, paddingTop, paddingBottom;
        public Color color, backgroundColor, borderLeftColor, borderRightColor, borderTopColor, borderBottomColor;
    }

    public class VisualElement
    {
        public string name;
        public readonly Style style = new Style();
        public VisualElement parent { get; private set; }
        private readonly List<VisualElement> children = new List<VisualElement>();
        private readonly List<string> classes = new List<string>();

        public int childCount { get { return children.Count; } }
        public IEnumerable<VisualElement> Children() { return children; }

        /// <summary>
        /// Unlike Unity, where adding an element that already has a parent first removes it from
        /// that parent, this stub leaves it in the old parent's list as well.
        /// </summary>
        public void Add(VisualElement child)
        {
            child.parent = this;
            children.Add(child);
        }

        public void AddToClassList(string className) { if (!classes.Contains(className)) classes.Add(className); }
        public IEnumerable<string> GetClasses() { return classes; }

        /// <summary>This element and all below it, depth first.</summary>
        public IEnumerable<VisualElement> Descendants() { return new[] { this }.Concat(children.SelectMany(c => c.Descendants())); }
        public VisualElement Q(string name) { return Descendants().FirstOrDefault(e => e.name == name); }
        public T Q<T>() where T : VisualElement { return Descendants().OfType<T>().FirstOrDefault(); }
    }

    public class Label : VisualElement
    {
        public string text;
        public Label(string text = "") { this.text = text; }
    }

    public class Toggle : VisualElement
    {
        public readonly string label;
        private bool current;
        private readonly List<Action<bool>> callbacks = new List<Action<bool>>();

        public Toggle(string label)
        {
            this.label = label;
            Add(new Label(label));
        }

        /// <summary>Setting a new value, as a click does, runs the value-changed callbacks.</summary>
        public bool value
        {
            get { return current; }
            set
            {
                if (current == value) return;
                current = value;
                foreach (var callback in callbacks.ToList()) callback(value);
            }
        }

        public void SetValueWithoutNotify(bool newValue) { current = newValue; }
        public void RegisterValueChangedCallback(Action<bool> callback) { callbacks.Add(callback); }
    }

    public class Button : VisualElement
    {
        public string text;
        private readonly Action clicked;
        public Button(Action clickEvent) { clicked = clickEvent; }
        /// <summary>
        /// Unity's Button exposes a clicked event and has no Click method; here Click runs the
        /// action given to the constructor.
        /// </summary>
        public void Click() { clicked(); }
    }

    public class ScrollView : VisualElement { }

    public class UIDocument
    {
        /// <summary>
        /// Unity's UIDocument is a component on a GameObject; here it is a plain object whose root
        /// element exists as soon as it is created.
        /// </summary>
        public VisualElement rootVisualElement { get; } = new VisualElement();
    }
}
