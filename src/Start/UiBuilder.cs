using System;
using General.Interface;
using Stubs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// Small makers of the objects the scenes are built of, as the editor's GameObject menu makes
    /// them, and of the Inspector's values.
    /// </summary>
    public static class UiBuilder
    {
        /// <summary>
        /// Sets the named fields as the Inspector would and hands the target back.
        /// </summary>
        public static T Set<T>(T target, params (string member, object value)[] fields)
        {
            foreach (var field in fields)
            {
                Inspector.Set(target, field.member, field.value);
            }

            return target;
        }

        /// <summary>
        /// The [Serializable] class held in a field, made first if the field is empty, as Unity's
        /// serializer always makes it.
        /// </summary>
        public static object Part(object target, string member)
        {
            object part = Inspector.Get(target, member);

            if (part == null)
            {
                part = Activator.CreateInstance(Inspector.Field(target, member).FieldType, true);
                Inspector.Set(target, member, part);
            }

            return part;
        }

        /// <summary>
        /// The text in the language chosen at the start.
        /// </summary>
        public static string Say(string en, string ru)
        {
            return YG.YG2.lang == "ru" ? ru : en;
        }

        public static Sprite Sprite(string name)
        {
            return new Sprite(name);
        }

        public static GameObject Node(string name, Transform parent)
        {
            GameObject node = Parts.Node(name, parent);
            node.AddComponent<RectTransform>();
            return node;
        }

        /// <summary>
        /// A UI prefab: an asset that only Instantiate brings to life.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            GameObject prefab = Engine.Prefab(name);
            prefab.AddComponent<RectTransform>();
            return prefab;
        }

        public static T Add<T>(string name, Transform parent) where T : Component
        {
            return Node(name, parent).AddComponent<T>();
        }

        public static Canvas Canvas(string name, Transform parent, bool enabled)
        {
            var canvas = Add<Canvas>(name, parent);
            canvas.enabled = enabled;
            return canvas;
        }

        /// <summary>
        /// A panel of the interface: its canvas, shown or hidden, and the panel's script on it.
        /// </summary>
        public static T Panel<T>(string name, Transform parent, bool enabled) where T : Interface_Base
        {
            var canvas = Canvas(name, parent, enabled);
            return Set(canvas.gameObject.AddComponent<T>(), ("_canvas", canvas));
        }

        public static CanvasGroup Group(string name, Transform parent, float alpha = 1f)
        {
            var group = Add<CanvasGroup>(name, parent);
            group.alpha = alpha;
            return group;
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            var label = Add<Text>(name, parent);
            label.text = text;
            return label;
        }

        public static Image Image(string name, Transform parent)
        {
            return Add<Image>(name, parent);
        }

        /// <summary>
        /// A button with its label; the listeners are the handlers the Inspector would wire.
        /// </summary>
        public static Button Button(string name, Transform parent, string label, params UnityAction[] onClick)
        {
            GameObject node = Node(name, parent);
            var button = node.AddComponent<Button>();

            if (!string.IsNullOrEmpty(label))
            {
                Text("Label", node.transform, label);
            }

            foreach (UnityAction action in onClick)
            {
                button.onClick.AddListener(action);
            }

            return button;
        }

        public static InputField Field(string name, Transform parent)
        {
            GameObject node = Node(name, parent);
            var field = node.AddComponent<InputField>();
            field.textComponent = Text("Text", node.transform);
            return field;
        }

        public static Slider Slider(string name, Transform parent, float min, float max, float value)
        {
            var slider = Add<Slider>(name, parent);
            slider.minValue = min;
            slider.maxValue = max;
            slider.value = value;
            return slider;
        }
    }
}
