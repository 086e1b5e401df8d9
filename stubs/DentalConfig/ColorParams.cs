// Replacement for the maker's DentalConfig library (not to be had): the program's colours, read from
// colour files.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace DentalConfig
{
    /// <summary>
    /// Colours by key. A colour file is <c>&lt;Colors&gt;&lt;Color Key="k"&gt;#AARRGGBB&lt;/Color&gt;&lt;/Colors&gt;</c>;
    /// a later file overrides the keys of an earlier one.
    /// </summary>
    public class ColorParams
    {
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void Load(string file)
        {
            foreach (XElement color in XDocument.Load(file).Root.Elements("Color"))
            {
                _colors[(string)color.Attribute("Key")] = color.Value.Trim();
            }
        }

        /// <summary>
        /// Sets <paramref name="color"/> to the colour of the key and returns true; leaves it as it
        /// is and returns false when no colour file names the key.
        /// </summary>
        public bool TryGetColor(string key, ref System.Windows.Media.Color color)
        {
            string value;
            if (key == null || !_colors.TryGetValue(key, out value))
            {
                return false;
            }
            color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(value);
            return true;
        }

        /// <summary>
        /// The colour of the key; transparent when no file names it.
        /// </summary>
        public System.Windows.Media.Color GetColorWPF(string key)
        {
            string value;
            if (key == null || !_colors.TryGetValue(key, out value))
            {
                return System.Windows.Media.Colors.Transparent;
            }
            return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(value);
        }
    }
}
