/*
 * Checks that tooth colour configuration is complete: when the path or filename template uses the
 * "%tc" placeholder, a treatment parameter stored under the configured tooth colour key must be
 * found through the work-parameter DAOs, and otherwise the check passes.
 */
using DentalDB.Base.WorkParameters.DAO;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.DataAccess.Model;
using System;
using System.Linq;

namespace DentalDB
{
    /// <summary>
    /// Auxiliary class used to verify the configuration
    /// </summary>
    public class ConfigurationChecker
    {
        /// <summary>
        /// Check if template path has been activated but some mandatory data is missing 
        /// </summary>
        public static bool IsTemplatePathProperlyConfigured(WorkParamsInfo wpInfo)
        {
            string toothColorKey = Config.ApplicationSettings.ToothColorKey;
            // If wpInfo is null or no tooth colour key is configured, nothing is checked and the
            // method returns true.
            if(wpInfo != null && !string.IsNullOrEmpty(Config.ApplicationSettings.ToothColorKey))
            {
                string filemaneTemplate = Config.ApplicationSettings.FilenameTemplate;
                string pathTemplate = Config.ApplicationSettings.PathTemplate;
                // Only one of the two templates needs to contain "%tc" to require the lookup.
                if((pathTemplate != null && pathTemplate.Contains("%tc"))
                    || (filemaneTemplate != null && filemaneTemplate.Contains("%tc")))
                {
                    // A new DAO factory is built from wpInfo on every call, and a missing
                    // parameter makes the result false.
                    DAOFactory factory = DAOFactory.CreateFromWorkParams(wpInfo);
                    TextualTreatmentParameter textTreatParam = factory.TreatmentParameterDAO.GetItem(toothColorKey);
                    return textTreatParam != null;
                }
            }
            return true;
        }
    }
}
