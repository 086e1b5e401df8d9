using System.Collections.Generic;
using System.Windows.Media;

namespace DentalDB.ToothWorkSelection.Controllers
{
    /// <summary>
    /// The highlight colour of a parameter value in the tooth work dialog: each known value (lab
    /// default, stored or pending client default) has its colour, any other value gets
    /// <see cref="ColorForUnknown"/>. Values are compared with Equals; null is a value too.
    /// </summary>
    public class ParamValueHighlightColorResolver
    {
        private readonly List<KeyValuePair<object, Color>> _pairs = new List<KeyValuePair<object, Color>>();

        public ParamValueHighlightColorResolver()
        {
            ColorForUnknown = Colors.Transparent;
        }

        public Color ColorForUnknown { get; set; }

        /// <summary>
        /// Gives <paramref name="value"/> the colour <paramref name="color"/>; a value added again
        /// gets the new colour.
        /// </summary>
        public void AddPair(object value, Color color)
        {
            int i = IndexOf(value);
            if (i >= 0)
            {
                _pairs[i] = new KeyValuePair<object, Color>(value, color);
            }
            else
            {
                _pairs.Add(new KeyValuePair<object, Color>(value, color));
            }
        }

        public bool ContainsKey(object value)
        {
            return IndexOf(value) >= 0;
        }

        public Color GetColor(object value)
        {
            int i = IndexOf(value);
            return i >= 0 ? _pairs[i].Value : ColorForUnknown;
        }

        private int IndexOf(object value)
        {
            return _pairs.FindIndex(p => Equals(p.Key, value));
        }
    }
}
