using System.Windows.Media;
using DentalDB.Base.WorkParameters.Model.Materials;

namespace DentalDB.Configuration
{
    /// <summary>
    /// A picture of a material, base64-encoded.
    /// </summary>
    public class GenericMaterialImage
    {
        public string Content { get; set; }

        public ImageSource GetDecodedBase64ContentAsBitmapImage()
        {
            return MaterialImage.FromBase64(Content);
        }
    }
}
