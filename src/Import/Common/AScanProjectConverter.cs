using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DentalConfig;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using Ionic.Zip;

namespace DentalDB.Import.Common
{
    /// <summary>
    /// What the four scanner converters share: reading the case file, finding the practice and
    /// patient, mapping the teeth to tooth works, unpacking an archive into a temporary folder and
    /// copying the scan files into the job's folder.
    /// </summary>
    public abstract class AScanProjectConverter
    {
        private string _tempDir;

        protected AScanProjectConverter(string projectFileName, string mappingDb)
        {
            ProjectFileName = projectFileName;
            Mapping = new ScanImportMapping(mappingDb);
        }

        /// <summary>
        /// The case file the conversion reads (inside the unpacked folder for an archive).
        /// </summary>
        public string ProjectFileName { get; protected set; }

        /// <summary>
        /// The case folder: the case file's folder.
        /// </summary>
        public string ProjectDir
        {
            get { return Path.GetDirectoryName(ProjectFileName); }
        }

        /// <summary>
        /// The material configuration of the job; the default one when not set.
        /// </summary>
        public WorkParamsInfo EnforcedWorkParamsInfo { get; set; }

        /// <summary>
        /// Deletes an archive given as source once it is unpacked and converted.
        /// </summary>
        public bool RemoveDirectSourceOnConvert { get; set; }

        protected ScanImportMapping Mapping { get; private set; }

        /// <summary>
        /// Deletes the folder an archive was unpacked into.
        /// </summary>
        public void CleanUp()
        {
            if (_tempDir != null && Directory.Exists(_tempDir))
            {
                Directory.Delete(_tempDir, true);
            }
            _tempDir = null;
        }

        /// <summary>
        /// Unpacks a zip archive into the folder (a temporary one, deleted by <see cref="CleanUp"/>,
        /// when none is given) and returns the folder.
        /// </summary>
        protected string Unpack(string archive, string targetDir = null)
        {
            if (targetDir == null)
            {
                targetDir = _tempDir = Path.Combine(Path.GetTempPath(), "DentalDBImport", Path.GetFileNameWithoutExtension(archive) + "_" + Guid.NewGuid().ToString("N"));
            }
            using (ZipFile zip = ZipFile.Read(archive))
            {
                zip.ExtractAll(targetDir, ExtractExistingFileAction.OverwriteSilently);
            }
            return targetDir;
        }

        protected void RemoveDirectSource(string archive)
        {
            if (RemoveDirectSourceOnConvert && File.Exists(archive))
            {
                File.Delete(archive);
            }
        }

        protected static T Read<T>(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// The lab's practice of that name. None or several: <paramref name="chooseOne"/> picks one
        /// (null when cancelled), or without it <paramref name="nonUnique"/> is thrown; a practice is
        /// never created here, only by the iTero converter's practice creator when handed in.
        /// </summary>
        protected static Practice FindPractice(Laboratory lab, string name, Func<Practice> chooseOne, Func<Exception> nonUnique)
        {
            List<Practice> matches = lab.PracticeList.Where(p => string.Equals(p.PracticeName, name, StringComparison.CurrentCultureIgnoreCase)).ToList();
            if (matches.Count == 1)
            {
                return matches[0];
            }
            if (chooseOne == null)
            {
                throw nonUnique();
            }
            return chooseOne();
        }

        /// <summary>
        /// A new job of the practice with the case's patient (a stored one of the same name, else a
        /// new one with id 0 that the caller stores) and one tooth work per tooth. Teeth the material
        /// configuration does not know give warnings and the status Warning.
        /// </summary>
        protected Treatment NewTreatment(Practice practice, string patientFirstName, string patientLastName, string orderId, string pluginId, string notes,
            IEnumerable<ScanCaseTooth> teeth, ref ImportStatus status, ref string warnings)
        {
            var t = new Treatment
            {
                ProjectGUID = Guid.NewGuid(),
                Practice = practice,
                ImportedOrderId = orderId,
                ImportedPluginId = pluginId,
                Notes = notes,
                WorkParamsInfo = EnforcedWorkParamsInfo ?? WorkParamsInfo.GetDefaultCopy(),
                ShowCompletenessWarning = true
            };
            if (!string.IsNullOrWhiteSpace(patientFirstName) || !string.IsNullOrWhiteSpace(patientLastName))
            {
                t.Patient = practice.PatientList.FirstOrDefault(p => p.FirstName == patientFirstName && p.LastName == patientLastName)
                    ?? new Patient { Practice = practice, FirstName = patientFirstName, LastName = patientLastName };
            }
            foreach (ScanCaseTooth tooth in teeth ?? Enumerable.Empty<ScanCaseTooth>())
            {
                t.AddToothWork(new ToothWork { ToothId = tooth.Number, WorkTypeString = Mapping.WorkType(tooth.Restoration), MaterialString = Mapping.Material(tooth.Material) });
            }
            t.UpdateWorkParams();
            status = ImportStatus.Succeeded;
            foreach (ToothWork tw in t.ToothList.Where(w => t.WorkParamsInfo != null && (w.WorkType == null || w.Material == null)))
            {
                warnings = Append(warnings, ConfigBase.Translation.StringFormat("ScanImportCommon.UnknownWork", tw.ToothId, tw.WorkTypeString, tw.MaterialString));
                status = ImportStatus.Warning;
            }
            return t;
        }

        /// <summary>
        /// Copies the files into the folder of the dental project file and returns the copies; a
        /// file that cannot be copied is named in <paramref name="errors"/>.
        /// </summary>
        protected static List<string> CopyFiles(IEnumerable<string> files, string dentalProjectFile, ref string errors)
        {
            string targetDir = Path.GetDirectoryName(dentalProjectFile);
            Directory.CreateDirectory(targetDir);
            var copied = new List<string>();
            foreach (string file in files)
            {
                string target = Path.Combine(targetDir, Path.GetFileName(file));
                try
                {
                    File.Copy(file, target, true);
                    copied.Add(target);
                }
                catch (Exception e)
                {
                    errors = Append(errors, file + ": " + e.Message);
                }
            }
            return copied;
        }

        /// <summary>
        /// The case folder's scan files (*.stl, *.ply, *.obj).
        /// </summary>
        protected static List<string> ScanFiles(string dir)
        {
            return Directory.GetFiles(dir).Where(f => new[] { ".stl", ".ply", ".obj" }.Contains(Path.GetExtension(f).ToLowerInvariant())).ToList();
        }

        protected static string Append(string text, string line)
        {
            return string.IsNullOrEmpty(text) ? line : text + Environment.NewLine + line;
        }
    }
}
