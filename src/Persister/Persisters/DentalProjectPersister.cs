/*
 * Serializes a job into the XML project format that DentalProjectLoadHelper reads back. Save()
 * derives the path from the job, creates its folder and turns any exception into an error
 * OpResult. Save(file) builds the whole document in memory, writes it in one call and lets
 * exceptions escape. Null values are left out through Optional so that the reader's defaults
 * apply, and Type is always written as Standard.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DentalConfig;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.Persister.Loader;

namespace DentalDB.Persister.Persisters
{
    /// <summary>
    /// Writes a job as a dental project: the XML file <c>&lt;StorageName&gt;.dentalProject</c> in
    /// the job's folder (the format is read by <see cref="DentalProjectLoader"/>).
    /// </summary>
    public class DentalProjectPersister
    {
        /// <summary>
        /// Held by reference, so Save writes the job as it is when Save is called, not as it was at
        /// construction.
        /// </summary>
        private readonly Treatment _treatment;
        /// <summary>
        /// The one-argument constructor passes null here, so BuildDate and Product are then left
        /// out.
        /// </summary>
        private readonly string _buildDate;
        private readonly string _productName;

        public DentalProjectPersister(Treatment treatment)
            : this(treatment, null, null)
        {
        }

        public DentalProjectPersister(Treatment treatment, string buildDate, string productName)
        {
            _treatment = treatment;
            _buildDate = buildDate;
            _productName = productName;
        }

        /// <summary>
        /// Writes the project file into the job's folder and returns its path.
        /// </summary>
        public OpResult<string> Save()
        {
            try
            {
                string file = _treatment.GetProjectFullName();
                // XDocument.Save does not create folders, so the job's folder is made first; a
                // folder that already exists is left as it is.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                Save(file);
                return OpResult.FromSuccess(file);
            }
            catch (Exception e)
            {
                // Only the message survives, including for failures while resolving the path.
                return OpResult.FromError<string>(e.Message);
            }
        }

        public void Save(string file)
        {
            Treatment t = _treatment;
            var root = new XElement(DentalProjectLoadHelper.RootName,
                new XAttribute("Type", DentalProjectType.Standard),
                new XAttribute("Version", 1),
                Optional("BuildDate", _buildDate),
                Optional("Product", _productName),
                new XElement("Job",
                    Optional("Guid", t.ProjectGUID),
                    new XAttribute("Date", t.Date.ToString("o", CultureInfo.InvariantCulture)),
                    new XAttribute("TrayNo", t.TrayNo),
                    new XAttribute("Flags", t.Flags),
                    Optional("ImportedOrderId", t.ImportedOrderId),
                    Optional("ImportedPluginId", t.ImportedPluginId),
                    Optional("ImportedFromPath", t.ImportedFromPath),
                    Optional("Notes", t.Notes)));
            if (t.WorkParamsInfo != null)
            {
                // DentalProjectLoader compares this Hash with the default configuration's hash; a
                // job without a configuration writes no element, which the loader treats like a
                // missing hash.
                root.Add(new XElement("MaterialConfiguration", Optional("Hash", t.WorkParamsInfo.Hash), Optional("Uri", t.WorkParamsInfo.ToUriString())));
            }
            if (t.Practice != null)
            {
                // The Id is written, but the full loader matches clients by name only.
                root.Add(new XElement("Client", new XAttribute("Id", t.Practice.PracticeId), Optional("Name", t.Practice.PracticeName), Optional("EMail", t.Practice.EMail)));
            }
            if (t.Patient != null)
            {
                // The date is written as yyyy-MM-dd without a time, the only form ReadPatient
                // accepts.
                root.Add(new XElement("Patient", new XAttribute("Id", t.Patient.PatientId), Optional("FirstName", t.Patient.FirstName), Optional("LastName", t.Patient.LastName),
                    Optional("DateOfBirth", t.Patient.DateOfBirth == null ? null : t.Patient.DateOfBirth.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
            }
            if (t.Technician != null)
            {
                root.Add(new XElement("Technician", new XAttribute("Id", t.Technician.TechnicianId), Optional("FirstName", t.Technician.FirstName), Optional("LastName", t.Technician.LastName)));
            }
            foreach (ToothWork tw in t.ToothList)
            {
                // Tooth, like the Name and Field attributes below, is required: a null value makes
                // the XAttribute constructor throw. Booleans come out as true or false, which the
                // reader accepts.
                var work = new XElement("ToothWork", new XAttribute("Tooth", tw.ToothId), Optional("WorkType", tw.WorkTypeString), Optional("Material", tw.MaterialString),
                    new XAttribute("MesialConnector", tw.MesialConnector), new XAttribute("OldWork", tw.IsOldWork));
                foreach (NumericToothWorkParameter p in tw.Items.OfType<NumericToothWorkParameter>())
                {
                    // "R" keeps every digit, so 1/3 is written as 0.3333333333333333 and reads
                    // back as the same double.
                    work.Add(new XElement("Numeric", new XAttribute("Name", p.ParameterString), Optional("Value", p.Value == null ? null : p.Value.Value.ToString("R", CultureInfo.InvariantCulture))));
                }
                foreach (TextualToothWorkParameter p in tw.TextualParameters)
                {
                    work.Add(new XElement("Textual", new XAttribute("Name", p.ParameterString), Optional("Value", p.ValueString),
                        p.DependentParameterList.Select(d => new XElement("Dependent", new XAttribute("Name", d.DependentParameterString), Optional("Value", d.DependentParamValueString)))));
                }
                // Other kinds of material parameter are not written.
                foreach (ValuedTextualMaterialParameter p in tw.MaterialParameterList.OfType<ValuedTextualMaterialParameter>())
                {
                    work.Add(new XElement("MaterialParameter", new XAttribute("Name", p.ShortName), Optional("Value", p.ValueString)));
                }
                root.Add(work);
            }
            foreach (var p in t.TreatmentParameterList)
            {
                root.Add(new XElement("TreatmentParameter", new XAttribute("Name", p.ParameterString), Optional("Value", p.ValueString)));
            }
            foreach (var f in t.CustomInfoFieldList)
            {
                root.Add(new XElement("CustomInfo", new XAttribute("Field", f.FieldId), Optional("Value", f.Value)));
            }
            // The file is written only once the tree is built, so an exception while building
            // leaves an existing file untouched.
            new XDocument(root).Save(file);
        }

        private static XAttribute Optional(string name, object value)
        {
            // A null attribute is skipped by the XElement constructors, which ignore null content.
            return value == null ? null : new XAttribute(name, value);
        }
    }
}
