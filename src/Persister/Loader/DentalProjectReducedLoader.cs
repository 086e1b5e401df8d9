using System.Linq;
using System.Xml.Linq;
using DentalConfig;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;

namespace DentalDB.Persister.Loader
{
    /// <summary>
    /// Loads a reduced ("Lite") dental project: the job in the recipient's material configuration,
    /// with the client and patient only as the project names them (a client without id has id -1);
    /// finding or creating them is left to the caller.
    /// </summary>
    public class DentalProjectReducedLoader
    {
        public WorkParamsInfo RecipientWorkParamsInfo { get; set; }

        /// <summary>
        /// Takes a project without tooth works; otherwise such a project is refused.
        /// </summary>
        public bool IgnoreEmptyToothList { get; set; }

        /// <summary>
        /// Returns null, with the reason appended to <paramref name="warnings"/>, when the project
        /// cannot be taken; tooth works the recipient's configuration does not know are warned of.
        /// </summary>
        public Treatment LoadTreatment(string uri, ref string warnings)
        {
            XElement root = DentalProjectLoadHelper.LoadRoot(uri);
            Treatment t = DentalProjectLoadHelper.ReadTreatment(root);
            if (t.ToothList.Count == 0 && !IgnoreEmptyToothList)
            {
                warnings = DentalProjectLoader.Append(warnings, ConfigBase.Translation["DentalDB.Import.Error.EmptyToothList"]);
                return null;
            }
            t.Practice = DentalProjectLoadHelper.ReadPractice(root);
            t.Patient = DentalProjectLoadHelper.ReadPatient(root);
            t.WorkParamsInfo = RecipientWorkParamsInfo;
            t.UpdateWorkParams();
            foreach (ToothWork tw in t.ToothList.Where(w => RecipientWorkParamsInfo != null && (w.WorkType == null || w.Material == null)))
            {
                warnings = DentalProjectLoader.Append(warnings, ConfigBase.Translation.StringFormat("DentalDB.Import.Warning.UnknownWork", tw.ToothId, tw.WorkTypeString, tw.MaterialString));
            }
            t.ImportedFromPath = System.IO.Path.GetFileName(uri);
            return t;
        }
    }
}
