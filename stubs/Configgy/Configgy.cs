/*
 * Settings library replacement (Configgy): the value elements the suite declares and the builder
 * whose BuildAll registers every [Configgable] static field of the calling assembly under its
 * section and name. The registry hands out the very objects the modules read, so a value set
 * there is what a module reads next, and a button there can be pressed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Configgy
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ConfiggableAttribute : Attribute
    {
        public string Path { get; }
        public string DisplayName { get; }

        /// <summary>
        /// Only the path and the display name are kept in this stub; the order and the description,
        /// which the library uses to place and describe the entry in its menu, are ignored.
        /// </summary>
        public ConfiggableAttribute(string path = null, string displayName = null, int orderInList = 0, string description = null)
        {
            Path = path;
            DisplayName = displayName;
        }
    }

    public abstract class ConfigElement
    {
        public string Section { get; internal set; }
        public string Name { get; internal set; }

        /// <summary>Puts the element back to the value it was made with.</summary>
        public virtual void ResetValue() { }
    }

    public abstract class ConfigValueElement<T> : ConfigElement
    {
        readonly T defaultValue;
        public T Value { get; private set; }

        protected ConfigValueElement(T defaultValue) { Value = this.defaultValue = defaultValue; }

        public virtual void SetValue(T value) => Value = value;
        public override void ResetValue() => SetValue(defaultValue);
    }

    public class ConfigToggle : ConfigValueElement<bool>
    {
        public ConfigToggle(bool defaultValue) : base(defaultValue) { }
    }

    public class ConfigKeybind : ConfigValueElement<KeyCode>
    {
        public ConfigKeybind(KeyCode defaultValue) : base(defaultValue) { }
    }

    public class ConfigInputField<T> : ConfigValueElement<T>
    {
        readonly Func<T, bool> inputValidator;

        public ConfigInputField(T defaultValue, Func<T, bool> inputValidator = null, Func<string, T> valueParser = null) : base(defaultValue)
        {
            this.inputValidator = inputValidator;
        }

        public override void SetValue(T value)
        {
            if (inputValidator == null || inputValidator(value)) base.SetValue(value);
        }
    }

    public class FloatSlider : ConfigValueElement<float>
    {
        readonly float min, max;

        public FloatSlider(float defaultValue, float min, float max) : base(defaultValue)
        {
            this.min = min;
            this.max = max;
        }

        public override void SetValue(float value) => base.SetValue(Math.Clamp(value, min, max));
    }

    public class ConfigDropdown<T> : ConfigValueElement<T>
    {
        public ConfigDropdown(T[] values, string[] names, int defaultIndex) : base(values[defaultIndex]) { }
        public ConfigDropdown(T[] values, string[] names, T defaultValue) : base(defaultValue) { }
    }

    public class ConfigButton : ConfigElement
    {
        readonly Action onPress;
        public ConfigButton(Action onPress, string label = null) { this.onPress = onPress; }
        public void Press() => onPress?.Invoke();
    }

    public class ConfigBuilder
    {
        static readonly Dictionary<string, ConfigBuilder> built = new Dictionary<string, ConfigBuilder>();
        readonly Dictionary<(string, string), ConfigElement> elements = new Dictionary<(string, string), ConfigElement>();
        readonly string guid;

        public ConfigBuilder(string guid = null, string menuName = null) { this.guid = guid; }

        /// <summary>The builder that last built under this GUID.</summary>
        public static ConfigBuilder Find(string guid) => built.TryGetValue(guid, out ConfigBuilder b) ? b : null;

        public IEnumerable<ConfigElement> Elements => elements.Values;
        public ConfigElement this[string section, string name] => elements.TryGetValue((section, name), out ConfigElement e) ? e : null;

        /// <summary>
        /// This stub only records the elements and this builder; it shows no menu and loads no
        /// saved values, as the library's BuildAll does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildAll()
        {
            foreach (Type type in Assembly.GetCallingAssembly().GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    ConfiggableAttribute attr = field.GetCustomAttribute<ConfiggableAttribute>();
                    if (attr == null || !(field.GetValue(null) is ConfigElement element)) continue;
                    element.Section = attr.Path;
                    element.Name = attr.DisplayName ?? field.Name;
                    elements[(element.Section, element.Name)] = element;
                }
            }
            built[guid ?? ""] = this;
        }
    }
}
