using System;
using System.IO;

namespace DentalDB.Configuration
{
    /// <summary>
    /// Pictures of materials by short name, for materials that the material configuration does not
    /// describe: the files <c>icons\material\&lt;short name&gt;.png</c> of the program.
    /// </summary>
    public static class GenericMaterialImages
    {
        /// <summary>
        /// The picture of the material, or null when there is none.
        /// </summary>
        public static GenericMaterialImage GetResource(string materialShortName)
        {
            string file = Path.Combine(Config.ApplicationSettings.AppDir, "icons", "material", materialShortName + ".png");
            return File.Exists(file) ? new GenericMaterialImage { Content = Convert.ToBase64String(File.ReadAllBytes(file)) } : null;
        }
    }
}
