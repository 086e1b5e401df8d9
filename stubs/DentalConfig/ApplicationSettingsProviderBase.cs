// Replacement for the maker's DentalConfig library (not to be had): the base of a program's
// settings object and the reader of its XML settings files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace DentalConfig
{
    /// <summary>
    /// Settings of a program. A settings file holds one element per property, named like the
    /// property: <c>&lt;DentalDB&gt;&lt;AllowImport&gt;true&lt;/AllowImport&gt;&lt;/DentalDB&gt;</c>.
    /// An object property holds an element per property of its own; a dictionary holds
    /// <c>&lt;Entry Key="k"&gt;v&lt;/Entry&gt;</c> elements, a list one element per item.
    /// </summary>
    public class ApplicationSettingsProviderBase
    {
        private string _appDir;
        private string _configDir;
        private string _dataStoragePath;
        private string _userSettingsFileFullName;
        private string _languageDir;

        /// <summary>
        /// The command line the program was started with.
        /// </summary>
        public static string CommandLine
        {
            get { return Environment.CommandLine; }
        }

        /// <summary>
        /// Folder of the program files.
        /// </summary>
        public string AppDir
        {
            get { return _appDir ?? AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); }
            set { _appDir = value; }
        }

        public string ConfigDir
        {
            get { return _configDir ?? Path.Combine(AppDir, "config"); }
            set { _configDir = value; }
        }

        /// <summary>
        /// Folder of the program's data (database, projects).
        /// </summary>
        public string DataStoragePath
        {
            get { return _dataStoragePath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DentalDB"); }
            set { _dataStoragePath = value; }
        }

        public string DataStoragePathDefaultWithoutUserSettingFile { get; set; }

        /// <summary>
        /// The file that the settings window writes the user's changes to.
        /// </summary>
        public string UserSettingsFileFullName
        {
            get { return _userSettingsFileFullName ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DentalDB", "usersettings-db.xml"); }
            set { _userSettingsFileFullName = value; }
        }

        public DentalApps CurrentApp { get; set; }

        public string LanguageDir
        {
            get { return _languageDir ?? Path.Combine(AppDir, "languages"); }
            set { _languageDir = value; }
        }

        /// <summary>
        /// Name of the language file (without extension) in <see cref="LanguageDir"/>.
        /// </summary>
        public string Language { get; set; } = "english";

        /// <summary>
        /// The notation in which tooth numbers are shown.
        /// </summary>
        public NotationType NotationType { get; set; }

        public string LanguageFileFullName
        {
            get { return Path.Combine(LanguageDir, Language + ".xml"); }
        }

        /// <summary>
        /// Whether jobs from intraoral scanners must use <see cref="EnforcedIntraoralScannerAntagonistType"/>.
        /// </summary>
        public bool IsIntraoralScannerAntagonistTypeEnforced { get; set; }

        /// <summary>
        /// Short name of the antagonist type value that jobs from intraoral scanners must carry.
        /// </summary>
        public string EnforcedIntraoralScannerAntagonistType { get; set; }

        /// <summary>
        /// <see cref="EnforcedIntraoralScannerAntagonistType"/> in the user's language.
        /// </summary>
        public string EnforcedIntraoralScannerAntagonistTypeTranslation
        {
            get { return ConfigBase.Translation[EnforcedIntraoralScannerAntagonistType]; }
        }

        /// <summary>
        /// Reads a settings file into the settings object: every element sets the property of its
        /// name. A missing file changes nothing; a file with another root or a value that does not
        /// fit its property throws.
        /// </summary>
        public static void LoadOrUpdateApplicationSettings(string file, ApplicationSettingsProviderBase settings, string rootName)
        {
            if (!File.Exists(file))
            {
                return;
            }
            XElement root = XDocument.Load(file).Root;
            if (root.Name.LocalName != rootName)
            {
                throw new InvalidDataException(string.Format("{0}: root element {1} expected, {2} found", file, rootName, root.Name.LocalName));
            }
            ReadProperties(root, settings);
        }

        /// <summary>
        /// Writes the given values into a settings file, keeping the entries that are already there;
        /// a null value removes its entry.
        /// </summary>
        public static void WriteSettings(string file, string rootName, IDictionary<string, object> values)
        {
            XDocument document = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement(rootName));
            foreach (KeyValuePair<string, object> value in values)
            {
                XElement element = document.Root.Element(value.Key);
                if (element != null)
                {
                    element.Remove();
                }
                if (value.Value != null)
                {
                    element = new XElement(value.Key);
                    WriteValue(element, value.Value);
                    document.Root.Add(element);
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            document.Save(file);
        }

        private static void ReadProperties(XElement element, object target)
        {
            foreach (XElement child in element.Elements())
            {
                PropertyInfo property = target.GetType().GetProperty(child.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                {
                    continue;
                }
                object current = property.CanRead ? property.GetValue(target, null) : null;
                object value = ReadValue(child, property.PropertyType, current);
                if (property.CanWrite)
                {
                    property.SetValue(target, value, null);
                }
            }
        }

        private static object ReadValue(XElement element, Type type, object current)
        {
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            if (IsSimple(plain))
            {
                if (plain == typeof(string))
                {
                    return element.Value;
                }
                if (element.Value.Length == 0 && plain != type)
                {
                    return null;
                }
                return TypeDescriptor.GetConverter(plain).ConvertFromInvariantString(element.Value.Trim());
            }
            if (typeof(IDictionary<string, string>).IsAssignableFrom(type) || type == typeof(IDictionary<string, string>))
            {
                var dictionary = current as IDictionary<string, string> ?? new Dictionary<string, string>();
                dictionary.Clear();
                foreach (XElement entry in element.Elements())
                {
                    dictionary[(string)entry.Attribute("Key")] = entry.Value;
                }
                return dictionary;
            }
            if (type.IsArray || (type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type)))
            {
                Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (XElement item in element.Elements())
                {
                    list.Add(ReadValue(item, itemType, null));
                }
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(itemType, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
                return list;
            }
            object target = current ?? Activator.CreateInstance(type);
            ReadProperties(element, target);
            return target;
        }

        private static void WriteValue(XElement element, object value)
        {
            Type type = value.GetType();
            if (IsSimple(type))
            {
                element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                return;
            }
            var dictionary = value as IDictionary<string, string>;
            if (dictionary != null)
            {
                foreach (KeyValuePair<string, string> entry in dictionary)
                {
                    element.Add(new XElement("Entry", new XAttribute("Key", entry.Key), entry.Value));
                }
                return;
            }
            var items = value as IEnumerable;
            if (items != null)
            {
                foreach (object item in items)
                {
                    XElement child = new XElement("Item");
                    WriteValue(child, item);
                    element.Add(child);
                }
                return;
            }
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object propertyValue = property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0 ? property.GetValue(value, null) : null;
                if (propertyValue != null)
                {
                    XElement child = new XElement(property.Name);
                    WriteValue(child, propertyValue);
                    element.Add(child);
                }
            }
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
        }
    }
}
