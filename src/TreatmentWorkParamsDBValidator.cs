/*
 * Checks whether a treatment still fits a newer work-parameters database than the one it was
 * recorded against, and runs a caller-supplied action if it does not.
 * CheckWorkParamsDBAndExecuteIfMismatch gets the newer info from a local file or from the latest
 * entry for a user, skips validation when its hash equals the stored one, and otherwise calls
 * ValidateTreatment. That method builds a DAO factory from the new info and looks up each tooth's
 * work type and definition. It passes each tooth parameter to the numeric, enum, textual and
 * material checkers, then checks treatment-level parameters. Each checker returns false on the
 * first mismatch, so validation stops early.
 */
using DentalDB.Base.WorkParameters.DAO;
using DentalDB.Base.WorkParameters.Model;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalDB
{
    class TreatmentWorkParamsDBValidator
    {
		/// <summary>
		/// Shows the translated warning only when the application setting asks to notify the user;
		/// otherwise it does nothing.
		/// </summary>
		private static void ShowValidationWarning()
		{
			if (Config.ApplicationSettings.NotifyUserWhenMaterialConfigurationDiffersFromUsedInProject)
			{
				DentalGUIHelper.SolverenNotification.Show(DentalConfig.ConfigBase.Translation["DentalDB.Warning.ProjectMatchWorkParamsDB"], "Information", System.Windows.MessageBoxImage.Asterisk, true);
			}
		}

		/// <summary>
		/// Finds the definition with the same ShortName and accepts the value only if it lies
		/// within MinValue to MaxValue inclusive; e.g. with a range of 1 to 5, the value 5 passes
		/// and 5.5 fails. A null parameter or a missing definition yields false.
		/// </summary>
		private static bool ValidateNumericParameter(IList<NumericWorkTypeParameter> listToSearch, DataAccess.Model.Treatment.Parameters.NumericToothWorkParameter param)
		{
			if (param == null)
			{
				return false;
			}
			NumericWorkTypeParameter numericWorkTypeParameter = listToSearch.FirstOrDefault((NumericWorkTypeParameter p) => p.ShortName == param.ShortName);
			return numericWorkTypeParameter != null && numericWorkTypeParameter.MaxValue >= param.Value && numericWorkTypeParameter.MinValue <= param.Value;
		}

		/// <summary>
		/// Accepts the value only if the definition with the same ShortName lists an enum entry
		/// whose Value equals it; the doubles are compared with ==, so no tolerance applies.
		/// </summary>
		private static bool ValidateNumericEnumParameter(IList<NumericEnumWorkTypeParameter> listToSearch, DataAccess.Model.Treatment.Parameters.NumericToothWorkParameter param)
		{
			if (param == null)
			{
				return false;
			}
			NumericEnumWorkTypeParameter numericEnumWorkTypeParameter = listToSearch.FirstOrDefault((NumericEnumWorkTypeParameter p) => p.ShortName == param.ShortName);
			return numericEnumWorkTypeParameter != null && numericEnumWorkTypeParameter.Values.FirstOrDefault((DoubleEnumValue v) => v.Value == param.Value) != null;
		}

        /// <summary>
        /// Checks each dependent tooth parameter against the definition with the same ShortName,
        /// and a missing definition fails. If the definition has a DependentValues entry for the
        /// parent's current value, the dependent value must appear in that entry's ValueList. When
        /// no entry matches the parent value, the parameter is accepted. An empty tooth list
        /// returns true.
        /// </summary>
        private static bool ValidateTextualDependentParameter(IList<DentalObjects.Model.Treatment.Parameters.Dependent.DependentTextualParameter> workList, IList<DataAccess.Model.Treatment.Parameters.TextualDependentToothWorkParameter> toothList)
        {
            foreach (var param in toothList)
            {
                var tParam = workList.FirstOrDefault(p => p.ShortName == param.ShortName);

                if (tParam == null)
                {
                    return false;
                }

                var paramValue = tParam.DependentValues.FirstOrDefault(p => p.ValueReference == param.ParentParameter.ValueString);

                if ((paramValue != null) && (paramValue.ValueList.FirstOrDefault(v => v.ShortName == param.DependentParamValueString) == null))
                {
                    return false;
                }
            }

            return true;
        }

		/// <summary>
		/// Passes only if the definition exists, its ParameterList contains the tooth's ValueString
		/// as a ShortName, and every dependent parameter passes ValidateTextualDependentParameter.
		/// </summary>
		private static bool ValidateTextualParameter(IList<TextualWorkTypeParameter> listToSearch, DataAccess.Model.Treatment.Parameters.TextualToothWorkParameter param)
		{
			if (param == null)
			{
				return false;
			}
			TextualWorkTypeParameter textualWorkTypeParameter = listToSearch.FirstOrDefault((TextualWorkTypeParameter p) => p.ShortName == param.ShortName);
			return textualWorkTypeParameter != null ? (textualWorkTypeParameter.ParameterList.FirstOrDefault((ParamTextValue v) => v.ShortName == param.ValueString) != null && ValidateTextualDependentParameter(textualWorkTypeParameter.Parameter.DependentParameterList, param.DependentParameterList)) : false;
		}

		/// <summary>
		/// Each valued material parameter needs a definition with the same ShortName. Textual ones
		/// must also match one of that definition's values by ShortName, while other kinds pass
		/// once the definition is found. An empty list returns true.
		/// </summary>
		private static bool ValidateMaterialParameter(IList<DataAccess.Model.Treatment.MaterialParameters.ValuedAbstractMaterialParameter> materialParameterList, IList<Base.WorkParameters.Model.Materials.MaterialParameter> materialParameters)
		{
			foreach (var currentParam in materialParameterList)
			{
				Base.WorkParameters.Model.Materials.MaterialParameter materialParameter = materialParameters.FirstOrDefault((Base.WorkParameters.Model.Materials.MaterialParameter p) => p.ShortName == currentParam.ShortName);
				if (materialParameter == null)
				{
					return false;
				}
				if (currentParam is DataAccess.Model.Treatment.MaterialParameters.ValuedTextualMaterialParameter && materialParameter.Values.FirstOrDefault((TextualMaterialParameterValue v) => v.ShortName == (currentParam as DataAccess.Model.Treatment.MaterialParameters.ValuedTextualMaterialParameter).ValueString) == null)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Validates one tooth against the work definition for its material; items that are neither
		/// numeric nor textual are skipped.
		/// </summary>
		private static bool ValidateWorkDefinition(DataAccess.Model.Treatment.ToothWork tooth, WorkDefinition workDefinition)
		{
			if (workDefinition == null || tooth.Items == null)
			{
				return false;
			}
            // The parameter lists are fetched once before the loop and reused for every item.
            var numericParams = workDefinition.GetNumericParams(false);
            var numericEnumParams = workDefinition.GetNumericEnumParams(false);
            var textualParams = workDefinition.GetTextualParams(false);

            foreach (var param in tooth.Items)
            {
                if (param is DataAccess.Model.Treatment.Parameters.NumericToothWorkParameter)
                {
                    // A numeric item passes if it fits either as a ranged numeric parameter or as
                    // an enum value; it fails only when both checks fail.
                    if (!ValidateNumericParameter(numericParams, (DataAccess.Model.Treatment.Parameters.NumericToothWorkParameter)param)
                        && !ValidateNumericEnumParameter(numericEnumParams, (DataAccess.Model.Treatment.Parameters.NumericToothWorkParameter)param))
                    {
                        return false;
                    }
                }
                else if (param is DataAccess.Model.Treatment.Parameters.TextualToothWorkParameter)
                {
                    if (!ValidateTextualParameter(textualParams, (DataAccess.Model.Treatment.Parameters.TextualToothWorkParameter)param))
                    {
                        return false;
                    }
                }
            }

            // Material parameters are checked only after every tooth item has passed.
            return ValidateMaterialParameter(tooth.MaterialParameterList, workDefinition.Material.MaterialParameters);
		}

		/// <summary>
		/// Returns false if the factory or a DAO cannot be obtained, or if a tooth's work type or
		/// its definition for the tooth's material is missing or invalid. It also returns false if
		/// a treatment parameter or its chosen value is unknown to the new database.
		/// </summary>
		private static bool ValidateTreatment(DataAccess.Model.Treatment.Treatment treatment, DataAccess.Model.WorkParamsInfo workParamsInfo)
		{
			DAOFactory daoFactory = DAOFactory.CreateFromWorkParams(workParamsInfo);
			if (daoFactory == null)
			{
				return false;
			}
			IWorkTypeDAO workTypeDAO = daoFactory.WorkTypeDAO;
			if (workTypeDAO == null)
			{
				return false;
			}
			foreach (var tooth in treatment.ToothList)
			{
                WorkType workType = workTypeDAO.GetItem(tooth.WorkTypeString);
				if (workType == null || !ValidateWorkDefinition(tooth, workType.GetWorkDefinition(tooth.MaterialString)))
				{
					return false;
				}
			}
            var treatmentParameterDAO = daoFactory.TreatmentParameterDAO;
            if (treatmentParameterDAO == null)
            {
                return false;
            }
            foreach (var valuedParam in treatment.TreatmentParameterList)
            {
                var param = treatmentParameterDAO.GetItem(valuedParam.ParameterString);

                if (param == null)
                {
                    return false;
                }

                // The stored ValueString must match one of the parameter's values by ShortName.
                if (param.ParameterValueList.FirstOrDefault(v => v.ShortName == valuedParam.ValueString) == null)
                {
                    return false;
                }
            }
			return true;
		}

		/// <summary>
		/// On a mismatch this only shows the warning; the lambda ignores the treatment and the info
		/// it receives.
		/// </summary>
		public static void ValidateWorkParamsDB(DataAccess.Model.Treatment.Treatment treatment)
		{
			CheckWorkParamsDBAndExecuteIfMismatch(treatment, (DataAccess.Model.Treatment.Treatment t, DataAccess.Model.WorkParamsInfo wpInfo) => ShowValidationWarning());
		}

		/// <summary>
		/// Calls actionToTake with the treatment and the newer info only when the hashes differ and
		/// the treatment fails validation. Equal hashes skip validation entirely, and any other
		/// WorkParamsInfo type does nothing.
		/// </summary>
		internal static void CheckWorkParamsDBAndExecuteIfMismatch(DataAccess.Model.Treatment.Treatment treatment, Action<DataAccess.Model.Treatment.Treatment, DataAccess.Model.WorkParamsInfo> actionToTake)
		{
			if (treatment.WorkParamsInfo is DataAccess.Model.WorkParamsInfoLocal)
			{
				DataAccess.Model.WorkParamsInfoLocal workParamsInfoLocal = (DataAccess.Model.WorkParamsInfoLocal)treatment.WorkParamsInfo;
				string fullFileName = workParamsInfoLocal.FullFileName;
				// The local source is re-read from disk only if the path is set and the file
				// exists; otherwise nothing happens.
				if (!string.IsNullOrEmpty(fullFileName) && System.IO.File.Exists(fullFileName))
				{
					// The setting for unsigned work params is passed straight through to the
					// reader.
					DataAccess.Model.WorkParamsInfo workParamsInfo = DentalDB.DentalObjects.Utils.WorkParamsInfoHelper.FromFileReadOnly(fullFileName, Config.ApplicationSettings.EnableUnsignedWorkParams);
					if (workParamsInfo != null && workParamsInfo.Hash != workParamsInfoLocal.Hash && !ValidateTreatment(treatment, workParamsInfo))
					{
						actionToTake(treatment, workParamsInfo);
					}
				}
			}
			else if (treatment.WorkParamsInfo is DataAccess.Model.WorkParamsInfoDentalShare)
			{
				DataAccess.Model.WorkParamsInfoDentalShare workParamsInfoDentalShare = (DataAccess.Model.WorkParamsInfoDentalShare)treatment.WorkParamsInfo;
				// Without a username, no latest entry is looked up and no action runs.
				if (!string.IsNullOrEmpty(workParamsInfoDentalShare.Username))
				{
					DataAccess.Model.WorkParamsInfo latestForUser = DataAccess.DAOFactory.WorkParamsInfoDAO.GetLatestForUser(workParamsInfoDentalShare.Username);
					if (latestForUser != null && latestForUser.Hash != workParamsInfoDentalShare.Hash && !ValidateTreatment(treatment, latestForUser))
					{
						actionToTake(treatment, latestForUser);
					}
				}
			}
		}
    }
}
