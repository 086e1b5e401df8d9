// Replacement for the maker's DentalConfigControl library (not to be had): one entry of the
// settings page, bound by its name to a property of the program's settings, and the writing of
// the user's changes into the user settings file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using DentalConfig;

namespace DentalConfigControl
{
    public class Setting
    {
        /// <summary>
        /// Root element of the user settings file, as the program reads it.
        /// </summary>
        private const string UserSettingsRootName = "DentalDB";

        /// <summary>
        /// A setting of the property of this name; its value starts as the property's value in
        /// <see cref="ApplicationSettingsDefault"/>.
        /// </summary>
        /// <param name="captionKey">Translation key of the caption; null: the name.</param>
        public Setting(string name, string captionKey)
        {
            Name = name;
            CaptionKey = captionKey ?? name;
            PropertyInfo property = FindProperty(name);
            if (property != null)
            {
                CurrentValue = property.GetValue(ApplicationSettingsDefault, null);
                SelectedValue = CurrentValue;
            }
        }

        /// <summary>
        /// The settings object that the settings are read from and applied to.
        /// </summary>
        public static ApplicationSettingsProviderBase ApplicationSettingsDefault { get; set; }

        public string Name { get; private set; }

        /// <summary>
        /// The value the setting holds; applying writes it.
        /// </summary>
        public object CurrentValue { get; set; }

        /// <summary>
        /// The value the editor shows as chosen.
        /// </summary>
        public object SelectedValue { get; set; }

        /// <summary>
        /// Only settings that the user changed are applied.
        /// </summary>
        public bool WasModifiedByUser { get; set; }

        /// <summary>
        /// Applying removes the setting from the user settings file and returns it to its default.
        /// </summary>
        public bool MarkForRemovalFromUserSettings { get; set; }

        public string ToolTipContent { get; set; }

        /// <summary>
        /// An editor of the setting's own that the page shows instead of the plain one.
        /// </summary>
        public UserControl WpfControl { get; set; }

        /// <summary>
        /// Translation key of the group the setting is shown in; settings of the same key share it.
        /// </summary>
        public string ExpanderName { get; set; }

        /// <summary>
        /// Translation key of a heading shown above the setting.
        /// </summary>
        public string SpecialSettingHeader { get; set; }

        internal string CaptionKey { get; private set; }

        internal SettingKind Kind { get; private set; }

        internal List<KeyValuePair<string, object>> Items { get; private set; }

        /// <summary>
        /// The value the setting returns to when it is reset; null: it cannot be reset.
        /// </summary>
        internal object DefaultValue { get; private set; }

        internal bool UseModernDialog { get; private set; }

        public static Setting FromBoolean(string name, string captionKey)
        {
            return new Setting(name, captionKey) { Kind = SettingKind.Boolean };
        }

        /// <summary>
        /// A choice among captioned values.
        /// </summary>
        public static Setting FromKeyValueList(string name, List<KeyValuePair<string, object>> items, string captionKey)
        {
            return FromKeyValueList(name, items, null, captionKey);
        }

        /// <param name="selected">The value chosen at first; null: the setting's value.</param>
        public static Setting FromKeyValueList(string name, List<KeyValuePair<string, object>> items, object selected, string captionKey)
        {
            var setting = new Setting(name, captionKey) { Kind = SettingKind.List, Items = items };
            if (selected != null)
            {
                setting.SelectedValue = selected;
            }
            return setting;
        }

        public static Setting FromIOPathDirectory(string name)
        {
            return FromIOPathDirectory(name, null, null, false);
        }

        public static Setting FromIOPathDirectory(string name, bool useModernDialog)
        {
            return FromIOPathDirectory(name, null, null, useModernDialog);
        }

        /// <param name="defaultValue">The folder that applies when the user's entry is removed; null: none.</param>
        /// <param name="useModernDialog">Choose the folder in the file dialog rather than the folder tree.</param>
        public static Setting FromIOPathDirectory(string name, string defaultValue, string captionKey, bool useModernDialog)
        {
            return new Setting(name, captionKey) { Kind = SettingKind.Directory, DefaultValue = defaultValue, UseModernDialog = useModernDialog };
        }

        /// <summary>
        /// The language: one of the language files in the language folder.
        /// </summary>
        public static Setting GenerateLanguageSettings()
        {
            string directory = ApplicationSettingsDefault.LanguageDir;
            var languages = new List<KeyValuePair<string, object>>();
            if (Directory.Exists(directory))
            {
                foreach (string file in Directory.GetFiles(directory, "*.xml").OrderBy(f => f))
                {
                    string language = Path.GetFileNameWithoutExtension(file);
                    if (language != "multilingual" && !language.StartsWith("materials-"))
                    {
                        languages.Add(new KeyValuePair<string, object>(language, language));
                    }
                }
            }
            return FromKeyValueList("Language", languages, null);
        }

        /// <summary>
        /// The notation of tooth numbers.
        /// </summary>
        public static Setting GenerateDentalNotationSettings()
        {
            var notations = new List<KeyValuePair<string, object>>();
            foreach (NotationType notation in System.Enum.GetValues(typeof(NotationType)))
            {
                notations.Add(new KeyValuePair<string, object>(ConfigBase.Translation["NotationType." + notation], notation));
            }
            return FromKeyValueList("NotationType", notations, null);
        }

        /// <summary>
        /// Applies the settings that the user changed: writes them into the user settings file
        /// (or removes those marked for removal) and then sets them on the settings object. The
        /// program reads most settings when it starts, so any applied change asks for a restart.
        /// </summary>
        public static void ApplySettings(List<Setting> settings, ref bool restartRequired)
        {
            var userValues = new Dictionary<string, object>();
            var liveValues = new Dictionary<PropertyInfo, object>();
            foreach (Setting setting in settings.Where(s => s.WasModifiedByUser))
            {
                object value = setting.MarkForRemovalFromUserSettings ? setting.DefaultValue : setting.CurrentValue;
                userValues[setting.Name] = setting.MarkForRemovalFromUserSettings ? null : value;
                PropertyInfo property = FindProperty(setting.Name);
                if (property != null && property.CanWrite && (value != null || !setting.MarkForRemovalFromUserSettings))
                {
                    liveValues[property] = value;
                }
            }
            if (userValues.Count == 0)
            {
                return;
            }
            ApplicationSettingsProviderBase.WriteSettings(ApplicationSettingsDefault.UserSettingsFileFullName, UserSettingsRootName, userValues);
            foreach (KeyValuePair<PropertyInfo, object> liveValue in liveValues)
            {
                liveValue.Key.SetValue(ApplicationSettingsDefault, liveValue.Value, null);
            }
            foreach (Setting setting in settings)
            {
                setting.WasModifiedByUser = false;
            }
            restartRequired = true;
        }

        private static PropertyInfo FindProperty(string name)
        {
            return ApplicationSettingsDefault == null ? null : ApplicationSettingsDefault.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
