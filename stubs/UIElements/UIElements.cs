// Stand-in for Unity's UI Toolkit: an element tree with no layout or drawing. Button.Click() plays the user's click.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        readonly List<VisualElement> children = new List<VisualElement>();
        readonly List<string> classes = new List<string>();

        public Style style { get; } = new Style();

        public void Add(VisualElement child) => children.Add(child);
        public void AddToClassList(string className) => classes.Add(className);

        // The first descendant of type T, depth first.
        public T Q<T>() where T : VisualElement
        {
            foreach (var child in children)
            {
                var found = child as T ?? child.Q<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Style
    {
        public FlexDirection flexDirection;
        public float marginBottom;
    }

    public enum FlexDirection { Column, Row }

    public class Button : VisualElement
    {
        readonly Action clicked;
        public string text;

        public Button(Action clickEvent) => clicked = clickEvent;

        public void Click() => clicked();
    }

    public class Label : VisualElement
    {
        public string text;

        public Label(string text) => this.text = text;
    }

    /// <summary>
    /// Carries only newValue; Unity's ChangeEvent also gives previousValue and is obtained through
    /// GetPooled.
    /// </summary>
    public class ChangeEvent<T>
    {
        public T newValue { get; }

        public ChangeEvent(T newValue) => this.newValue = newValue;
    }

    public class DropdownField : VisualElement
    {
        readonly List<Action<ChangeEvent<string>>> callbacks = new List<Action<ChangeEvent<string>>>();
        string current;

        public List<string> choices;
        public Func<string, string> formatSelectedValueCallback;
        public Func<string, string> formatListItemCallback;

        public DropdownField(string label, List<string> choices, int defaultIndex)
        {
            this.choices = choices;
            current = choices[defaultIndex];
        }

        public string value
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                foreach (var callback in callbacks) callback(new ChangeEvent<string>(value));
            }
        }

        public void SetValueWithoutNotify(string newValue) => current = newValue;

        public void RegisterValueChangedCallback(Action<ChangeEvent<string>> callback) => callbacks.Add(callback);
    }
}
