// Stand-in for the HugsLib library: setting handles, the per-mod settings pack that reads the
// saved values, and the settings window that draws the handles and saves them when it closes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Verse;

namespace HugsLib.Settings
{
    public class ModSettingsPack
    {
        internal readonly List<SettingHandle> Handles = new List<SettingHandle>();
        /// <summary>
        /// A value changed or a custom drawer reported a change since the settings window opened.
        /// </summary>
        internal bool changed;
        private readonly XElement saved;

        internal ModSettingsPack(XElement saved)
        {
            this.saved = saved;
        }

        /// <summary>
        /// The handle holds the saved value when there is one that the validator accepts, else the
        /// default.
        /// </summary>
        public SettingHandle<T> GetHandle<T>(string settingName, string title, string description, T defaultValue = default(T), SettingHandle.ValueIsValid validator = null, string enumPrefix = null)
        {
            SettingHandle<T> handle = new SettingHandle<T>(this, settingName, title, defaultValue, enumPrefix);
            string text = saved?.Element(settingName)?.Value;
            if (text != null && (validator == null || validator(text)))
            {
                handle.value = Parse<T>(text);
            }
            Handles.Add(handle);
            return handle;
        }

        private static T Parse<T>(string text)
        {
            if (typeof(SettingHandleConvertible).IsAssignableFrom(typeof(T)))
            {
                SettingHandleConvertible value = (SettingHandleConvertible)Activator.CreateInstance(typeof(T));
                value.FromString(text);
                return (T)(object)value;
            }
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), text);
            }
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public abstract class SettingHandle
    {
        public delegate bool ValueIsValid(string value);

        public string Name;
        public string Title;
        public bool Unsaved;
        public Func<bool> VisibilityPredicate;
        /// <summary>
        /// Draws the setting in the rect; returns true when it changed something.
        /// </summary>
        public Func<Rect, bool> CustomDrawer;

        public abstract string StringValue { get; }

        internal abstract bool ShouldBeSaved { get; }

        internal abstract string ValueLabel { get; }

        internal abstract void Click();
    }

    public class SettingHandle<T> : SettingHandle
    {
        internal T value;
        public T DefaultValue;
        public Action<T> OnValueChanged;
        private readonly ModSettingsPack pack;
        private readonly string enumPrefix;

        internal SettingHandle(ModSettingsPack pack, string name, string title, T defaultValue, string enumPrefix)
        {
            this.pack = pack;
            this.enumPrefix = enumPrefix;
            Name = name;
            Title = title;
            DefaultValue = defaultValue;
            value = defaultValue;
        }

        /// <summary>
        /// Setting a different value fires OnValueChanged.
        /// </summary>
        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                pack.changed = true;
                OnValueChanged?.Invoke(value);
            }
        }

        public override string StringValue => value?.ToString();

        internal override bool ShouldBeSaved => !Unsaved && value != null && !(value is SettingHandleConvertible convertible && !convertible.ShouldBeSaved);

        internal override string ValueLabel => typeof(T).IsEnum ? (enumPrefix + value).Translate().ToString() : StringValue;

        /// <summary>
        /// A bool toggles; an enum steps to its next value.
        /// </summary>
        internal override void Click()
        {
            if (value is bool on)
            {
                Value = (T)(object)!on;
            }
            else if (typeof(T).IsEnum)
            {
                Array values = Enum.GetValues(typeof(T));
                Value = (T)values.GetValue((Array.IndexOf(values, value) + 1) % values.Length);
            }
        }

        public static implicit operator T(SettingHandle<T> handle) => handle.Value;
    }

    public abstract class SettingHandleConvertible
    {
        public abstract void FromString(string settingValue);

        public abstract override string ToString();

        public virtual bool ShouldBeSaved => true;
    }

    /// <summary>
    /// Every mod's visible handles, a row each: the custom drawer beside the title, else a button
    /// with the title and value.
    /// </summary>
    public class Dialog_ModSettings : Window
    {
        public override Vector2 InitialSize => new Vector2(600f, 500f);

        public override void PreOpen()
        {
            HugsLibController.Mods.ForEach(x => x.Settings.changed = false);
        }

        public override void DoWindowContents(Rect inRect)
        {
            float y = inRect.y;
            foreach (ModBase mod in HugsLibController.Mods)
            {
                Widgets.Label(new Rect(inRect.x, y, inRect.width, 28f), mod.ModIdentifier);
                y += 30f;
                foreach (SettingHandle handle in mod.Settings.Handles.Where(x => x.VisibilityPredicate == null || x.VisibilityPredicate()))
                {
                    Rect row = new Rect(inRect.x, y, inRect.width, 28f);
                    y += 30f;
                    if (handle.CustomDrawer != null)
                    {
                        Widgets.Label(new Rect(row.x, row.y, row.width / 2f, row.height), handle.Title);
                        mod.Settings.changed |= handle.CustomDrawer(new Rect(row.x + row.width / 2f, row.y, row.width / 2f, row.height));
                    }
                    else if (Widgets.ButtonText(row, $"{handle.Title}: {handle.ValueLabel}"))
                    {
                        handle.Click();
                    }
                }
            }
        }

        /// <summary>
        /// After a change, saves the settings file and tells each changed mod.
        /// </summary>
        public override void PostClose()
        {
            List<ModBase> changed = HugsLibController.Mods.Where(x => x.Settings.changed).ToList();
            if (changed.Count > 0 && HugsLibController.SettingsFilePath != null)
            {
                HugsLibController.SaveSettings();
            }
            foreach (ModBase mod in changed)
            {
                mod.Settings.changed = false;
                mod.SettingsChanged();
            }
        }
    }
}
