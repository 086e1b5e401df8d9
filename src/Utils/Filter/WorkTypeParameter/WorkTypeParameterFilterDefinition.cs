/*
 * Holds a list of parameter filters, each naming a work type parameter and carrying two display
 * flags, hide and advanced. A filter shows itself by its translated parameter name.
 */
using DentalConfig;
using DentalDB.Base.WorkParameters;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using System;
using System.Collections.Generic;

namespace DentalDB.Utils.Filter.WorkTypeParameter
{
    public class WorkTypeParameterFilterDefinition
    {
        public List<WorkTypeParameterFilter> WorkTypeParameterFilterList = new List<WorkTypeParameterFilter>();        
        
    }

    /// <summary>
    /// Represents one filter inside the <see cref="WorkTypeParameterFilterDefinition"/>
    /// </summary>
    public class WorkTypeParameterFilter
    {
        public String ParameterName = "";
        public bool ShowHidden = false;
        public bool ShowAdvanced = false;

        /// <summary>
        /// Maps ParameterName to a key with AParameter.TranslateKey. The translation starts as that
        /// key, so the key itself is returned whenever TryTranslate leaves the ref value unchanged.
        /// </summary>
        public override string ToString()
        {
            string translationKey = AParameter.TranslateKey(ParameterName);            
            string translation = translationKey;
            ConfigBase.Translation.TryTranslate(translationKey, ref translation);
            return translation;
        }
        
    }
    
}
