using System;
using System.Xml;
using System.Xml.Linq;
using DentalConfig;
using DentalConfig.Utils;
using DentalDB.DataAccess.Model;

namespace DentalDB.DentalObjects.Utils
{
    /// <summary>
    /// Helpers of the dental objects.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The message of the exception and of its inner exceptions.
        /// </summary>
        public static string ExpandExceptionMessage(Exception exception)
        {
            return exception.GetExceptionMessageIncludingInnerExceptions();
        }

        /// <summary>
        /// The material (machine) filter embedded in the configuration; a null result when it has
        /// none, a failure when the configuration cannot be read.
        /// </summary>
        public static OpResult<MaterialFilterDefinition> GetMaterialFilter(WorkParamsInfo workParamsInfo)
        {
            try
            {
                byte[] content = workParamsInfo == null ? null : workParamsInfo.GetContent();
                if (content == null)
                {
                    return OpResult.FromSuccess<MaterialFilterDefinition>(null);
                }
                using (XmlReader reader = WorkParamsInfo.GetFilterXmlReader(WorkParamsInfoHelper.LoadDocument(content)))
                {
                    return OpResult.FromSuccess(reader == null ? null : MaterialFilterDefinition.Load(reader));
                }
            }
            catch (Exception ex)
            {
                return OpResult.FromError<MaterialFilterDefinition>(ExpandExceptionMessage(ex));
            }
        }

        /// <summary>
        /// True when the text is a path: not empty, no characters that paths may not hold.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            try
            {
                return System.IO.Path.GetFullPath(path) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
