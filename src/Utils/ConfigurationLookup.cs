/*
 * Resolves configuration keys to values for the DentalConfig lookup mechanism; only the viewer
 * path key is recognised, and every other key maps to null.
 */
using DentalConfig;
using DentalConfig.Lookup;
using System;
using System.Linq;

using static DentalDB.Config;

namespace DentalDB.Utils
{
    public class ConfigurationLookup : AbstractLookup
    {
        private bool ThrowOnNull;

        public ConfigurationLookup() : this(false) { }

        /// <summary>
        /// When ThrowOnNull is true, the recognised key throws if its setting is null instead of
        /// returning null; the parameterless constructor leaves it false.
        /// </summary>
        public ConfigurationLookup(bool ThrowOnNull)
        {
            this.ThrowOnNull = ThrowOnNull;
        }

        public override string Lookup(string key)
        {
            // A null key throws ArgumentNullException rather than falling through to the default
            // case.
            if(key == null)
            {
                throw new ArgumentNullException("key");
            }

            switch(key)
            {
                case "SolverenViewer3DPath":
                    if(ApplicationSettings.SolverenViewer3DPathRooted == null && ThrowOnNull)
                    {
                        throw new NullReferenceException(String.Format(DentalConfig.ConfigBase.Translation["DentalDB.Error.ConfigVariableUsedButNotDefined"], key));
                    }
                    return ApplicationSettings.SolverenViewer3DPathRooted;
                default:
                    return null;
            }
        }
    }
}
