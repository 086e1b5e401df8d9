using System.Collections.Generic;
using System.Windows.Media;

namespace DentalDB.Base.WorkParameters.Model.Materials
{
    /// <summary>
    /// A material of the material configuration.
    /// </summary>
    public class Material
    {
        public string ShortName { get; set; }

        public string FullName { get; set; }

        /// <summary>
        /// Bridges of this material have no connectors.
        /// </summary>
        public bool NoBridgeConnectors { get; set; }

        public IList<MaterialParameter> MaterialParameters { get; } = new List<MaterialParameter>();

        /// <summary>
        /// The material's picture, base64-encoded; null when it has none.
        /// </summary>
        public string ImageData { get; set; }

        public ImageSource BitmapImage
        {
            get { return MaterialImage.FromBase64(ImageData); }
        }

        public override string ToString()
        {
            return FullName ?? ShortName;
        }
    }
}
