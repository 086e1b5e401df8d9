// Replacement for the maker's DentalConfig library (not to be had): the translation of keys into
// the texts of the loaded language files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace DentalConfig
{
    /// <summary>
    /// Looks keys up in the loaded language files. A language file is
    /// <c>&lt;Language&gt;&lt;Text Key="..."&gt;text&lt;/Text&gt;...&lt;/Language&gt;</c>.
    /// A key that no file holds comes back as itself.
    /// </summary>
    public class Translation
    {
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        public string this[string key]
        {
            get
            {
                string text;
                if (key != null && _texts.TryGetValue(key, out text))
                {
                    return text;
                }
                return key;
            }
        }

        /// <summary>
        /// Loads a language file; its texts replace those of the same keys.
        /// </summary>
        public void Load(string file)
        {
            Load(file, true);
        }

        /// <summary>
        /// Loads a language file into the current texts; with replaceExisting false, keys already
        /// known keep their text.
        /// </summary>
        public void Load(string file, bool replaceExisting)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Language file not found", file);
            }
            XDocument document;
            try
            {
                document = XDocument.Load(file);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message, ex);
            }
            foreach (XElement text in document.Root.Elements("Text"))
            {
                string key = (string)text.Attribute("Key");
                if (key != null && (replaceExisting || !_texts.ContainsKey(key)))
                {
                    _texts[key] = text.Value;
                }
            }
        }

        /// <summary>
        /// Keeps text as it is when the key has no translation.
        /// </summary>
        public bool TryTranslate(string key, ref string text)
        {
            string translated;
            if (key != null && _texts.TryGetValue(key, out translated))
            {
                text = translated;
                return true;
            }
            return false;
        }

        public string StringFormat(string key, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, this[key], args);
        }

        public string StringFormatInvariantCulture(string key, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, this[key], args);
        }
    }
}
