/*
 * Reads a dental project XML file into model objects for both loaders: LoadRoot opens and checks
 * the file once, and each Read method takes one part from that root. Missing attributes become
 * defaults (0, false or null), while present ones that fail to parse throw. Dates and numbers are
 * read with the invariant culture in the formats DentalProjectPersister writes, so a file reads
 * the same under any locale.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;

namespace DentalDB.Persister.Loader
{
    /// <summary>
    /// Reads the parts of a dental project file (<c>DentalProject</c> root, its <c>Type</c>
    /// Standard or Lite, job, client, patient, technician, tooth works, parameters and custom info
    /// values) that the loaders share.
    /// </summary>
    public static class DentalProjectLoadHelper
    {
        /// <summary>
        /// The persister writes this root name, and LoadRoot refuses a file whose root has any
        /// other name.
        /// </summary>
        public const string RootName = "DentalProject";

        /// <summary>
        /// True for a reduced (Lite) project, written for the recipient's material configuration.
        /// Throws when the file is no dental project or does not say its type.
        /// </summary>
        public static bool IsUseRecipientMaterialConfiguration(string dentalProjectUri)
        {
            XElement root = LoadRoot(dentalProjectUri);
            string type = (string)root.Attribute("Type");
            if (type == null)
            {
                throw new FormatException("The dental project does not state its type: " + dentalProjectUri);
            }
            // Enum.Parse is case-sensitive and throws ArgumentException for an unknown name;
            // because this is an equality test, All (3) does not count as Lite.
            return (DentalProjectType)Enum.Parse(typeof(DentalProjectType), type) == DentalProjectType.Lite;
        }

        internal static XElement LoadRoot(string dentalProjectUri)
        {
            XElement root = XDocument.Load(dentalProjectUri).Root;
            // The string converts to an XName without a namespace, so a root in any XML namespace
            // is refused.
            if (root == null || root.Name != RootName)
            {
                throw new FormatException("Not a dental project: " + dentalProjectUri);
            }
            return root;
        }

        /// <summary>
        /// A job with the project's own data; client, patient and technician are left to the loader.
        /// </summary>
        internal static Treatment ReadTreatment(XElement root)
        {
            // A missing Job element or attribute leaves TrayNo and Flags at 0 and ProjectGUID
            // null; tray 0 lets TreatmentDBWriter assign the day's next free tray number when the
            // job is saved.
            var t = new Treatment();
            XElement job = root.Element("Job");
            if (job != null)
            {
                string guid = (string)job.Attribute("Guid");
                // An absent Guid leaves ProjectGUID null, and DentalProjectLoader then matches a
                // stored job by date, tray number and client; a malformed Guid throws
                // FormatException.
                t.ProjectGUID = guid == null ? (Guid?)null : Guid.Parse(guid);
                string date = (string)job.Attribute("Date");
                if (date != null)
                {
                    // RoundtripKind keeps the kind that the "o" format carries: a trailing Z reads
                    // back as Utc, and a value with no zone reads back as Unspecified.
                    t.Date = DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                // The (long?) conversion gives null for a missing attribute and throws
                // FormatException for a non-numeric one.
                t.TrayNo = (long?)job.Attribute("TrayNo") ?? 0;
                t.Flags = (long?)job.Attribute("Flags") ?? 0;
                t.ImportedOrderId = (string)job.Attribute("ImportedOrderId");
                t.ImportedPluginId = (string)job.Attribute("ImportedPluginId");
                t.ImportedFromPath = (string)job.Attribute("ImportedFromPath");
                t.Notes = (string)job.Attribute("Notes");
            }
            // Within a tooth work, all Numeric parameters are added before the Textual ones,
            // however the two interleave in the file.
            foreach (XElement work in root.Elements("ToothWork"))
            {
                // The bool? conversion accepts true, false, 1 and 0; a missing attribute means
                // false.
                var tw = new ToothWork
                {
                    ToothId = (string)work.Attribute("Tooth"),
                    WorkTypeString = (string)work.Attribute("WorkType"),
                    MaterialString = (string)work.Attribute("Material"),
                    MesialConnector = (bool?)work.Attribute("MesialConnector") ?? false,
                    IsOldWork = (bool?)work.Attribute("OldWork") ?? false
                };
                foreach (XElement p in work.Elements("Numeric"))
                {
                    string value = (string)p.Attribute("Value");
                    // For example, "0.05" reads as 0.05 on any locale; a Numeric element without
                    // Value gives a null value.
                    tw.AddItem(new NumericToothWorkParameter { ParameterString = (string)p.Attribute("Name"), Value = value == null ? (double?)null : double.Parse(value, CultureInfo.InvariantCulture) });
                }
                foreach (XElement p in work.Elements("Textual"))
                {
                    var textual = new TextualToothWorkParameter { ParameterString = (string)p.Attribute("Name"), ValueString = (string)p.Attribute("Value") };
                    foreach (XElement d in p.Elements("Dependent"))
                    {
                        textual.AddDependentParameter(new TextualDependentToothWorkParameter { DependentParameterString = (string)d.Attribute("Name"), DependentParamValueString = (string)d.Attribute("Value") });
                    }
                    tw.AddItem(textual);
                }
                foreach (XElement p in work.Elements("MaterialParameter"))
                {
                    tw.MaterialParameterList.Add(new ValuedTextualMaterialParameter { ShortName = (string)p.Attribute("Name"), ValueString = (string)p.Attribute("Value") });
                }
                t.AddToothWork(tw);
            }
            foreach (XElement p in root.Elements("TreatmentParameter"))
            {
                t.TreatmentParameterList.Add(new ValuedTextualTreatmentParameter { ParameterString = (string)p.Attribute("Name"), ValueString = (string)p.Attribute("Value") });
            }
            foreach (XElement f in root.Elements("CustomInfo"))
            {
                t.CustomInfoFieldList.Add(new ValuedJobCustomInfoField { FieldId = (string)f.Attribute("Field"), Value = (string)f.Attribute("Value") });
            }
            return t;
        }

        /// <summary>
        /// The project's client as written: id (-1 when none is given), name and e-mail; null when
        /// the project names no client.
        /// </summary>
        internal static Practice ReadPractice(XElement root)
        {
            XElement client = root.Element("Client");
            if (client == null)
            {
                return null;
            }
            // A client without Id gets -1; DentalProjectLoader resets it to 0 when it has to add
            // the client.
            return new Practice { PracticeId = (int?)client.Attribute("Id") ?? -1, PracticeName = (string)client.Attribute("Name"), EMail = (string)client.Attribute("EMail") };
        }

        internal static Patient ReadPatient(XElement root)
        {
            XElement patient = root.Element("Patient");
            if (patient == null)
            {
                return null;
            }
            // The date of birth must be exactly yyyy-MM-dd, or ParseExact throws FormatException;
            // a missing Id gives 0, which FindOrAddPatient treats as no id, so it matches the
            // patient by name.
            string dob = (string)patient.Attribute("DateOfBirth");
            return new Patient
            {
                PatientId = (int?)patient.Attribute("Id") ?? 0,
                FirstName = (string)patient.Attribute("FirstName"),
                LastName = (string)patient.Attribute("LastName"),
                DateOfBirth = dob == null ? (DateTime?)null : DateTime.ParseExact(dob, "yyyy-MM-dd", CultureInfo.InvariantCulture)
            };
        }

        internal static string ReadAttribute(XElement root, string element, string attribute)
        {
            // Null covers both a missing element and a missing attribute.
            XElement e = root.Element(element);
            return e == null ? null : (string)e.Attribute(attribute);
        }
    }
}
