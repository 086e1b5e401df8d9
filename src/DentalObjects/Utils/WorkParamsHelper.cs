using System.IO;

namespace DentalDB.DentalObjects.Utils
{
    /// <summary>
    /// Helpers on material configuration files.
    /// </summary>
    public static class WorkParamsHelper
    {
        /// <summary>
        /// The name under which preferences of a configuration file are kept: its file name
        /// without folder and extension.
        /// </summary>
        public static string GetNameFromFileName(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }
    }
}
