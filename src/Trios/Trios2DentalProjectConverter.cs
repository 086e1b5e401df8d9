using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalConfig;
using DentalConfig.Utils;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.Import.Common;
using DentalDB.Trios.Model;
using DentalDB.Utils;
using log4net;

namespace DentalDB.Trios
{
    /// <summary>
    /// Turns a TRIOS order (*.3ox, or a *.3oxz archive, see <see cref="TriosProject"/>) into a job:
    /// the client is the practice, the 3Shape order number the imported order id.
    /// </summary>
    public class Trios2DentalProjectConverter : AScanProjectConverter
    {
        private readonly Func<Laboratory, LabModel, string, Practice> _practiceSelector;
        private readonly string _sourceFile;

        public Trios2DentalProjectConverter(string file, string mappingDb)
            : this(file, mappingDb, null)
        {
        }

        public Trios2DentalProjectConverter(string file, string mappingDb, Func<Laboratory, LabModel, string, Practice> practiceSelector)
            : base(file, mappingDb)
        {
            _sourceFile = file;
            _practiceSelector = practiceSelector;
        }

        public TriosProject TriosProject { get; private set; }

        /// <summary>
        /// The folder of the order file or archive that arrived.
        /// </summary>
        public string TriosProjectDir
        {
            get { return Path.GetDirectoryName(_sourceFile); }
        }

        public string TriosProjectFileName
        {
            get { return _sourceFile; }
        }

        public string TriosProjectId
        {
            get { return TriosProject == null ? Path.GetFileNameWithoutExtension(_sourceFile) : TriosProject.InnerOrder.RestorationOrder.OrderInfo.ThreeShapeOrderNo; }
        }

        /// <summary>
        /// Throws <see cref="TriosImportScanDataFormatDetectionError"/> for an order without scans and
        /// <see cref="TriosImportNonUniquePracticeException"/> for an ambiguous or unknown client without
        /// selector, <see cref="TriosImportException"/> for an unreadable order.
        /// </summary>
        public Treatment Convert(LabModel model, Laboratory lab, ref ImportStatus status, ref string warnings, ILog log)
        {
            if (string.Equals(Path.GetExtension(_sourceFile), ".3oxz", StringComparison.OrdinalIgnoreCase))
            {
                string dir = Unpack(_sourceFile);
                ProjectFileName = Directory.GetFiles(dir, "*.3ox", SearchOption.AllDirectories).FirstOrDefault();
                if (ProjectFileName == null)
                {
                    throw new TriosImportException("No order file in " + _sourceFile);
                }
            }
            try
            {
                TriosProject = Read<TriosProject>(ProjectFileName);
            }
            catch (InvalidOperationException e)
            {
                // The serializer's answer to an order file that is not the expected XML.
                throw new TriosImportException(e.GetExceptionMessageIncludingInnerExceptions());
            }
            TriosOrderInfo order = TriosProject.InnerOrder == null || TriosProject.InnerOrder.RestorationOrder == null ? null : TriosProject.InnerOrder.RestorationOrder.OrderInfo;
            if (order == null || string.IsNullOrEmpty(order.ThreeShapeOrderNo))
            {
                throw new TriosImportException("No order number in " + ProjectFileName);
            }
            if (ScanFiles(ProjectDir).Count == 0)
            {
                throw new TriosImportScanDataFormatDetectionError(TriosProjectDir);
            }
            log.DebugFormat("Converting TRIOS order {0}", order.ThreeShapeOrderNo);
            Func<Practice> chooseOne = _practiceSelector == null ? (Func<Practice>)null : () => _practiceSelector(lab, model, order.Client);
            Practice practice = FindPractice(lab, order.Client, chooseOne, () => new TriosImportNonUniquePracticeException(order.Client));
            if (practice == null)
            {
                status = ImportStatus.UserCancel;
                return null;
            }
            Treatment t = NewTreatment(practice, order.PatientFirstName, order.PatientLastName, order.ThreeShapeOrderNo, ImportHelper.TRIOS_ID, order.Notes,
                TriosProject.InnerOrder.RestorationOrder.Teeth, ref status, ref warnings);
            if (ProjectFileName != _sourceFile)
            {
                RemoveDirectSource(_sourceFile);
            }
            return t;
        }

        /// <summary>
        /// Copies the order file and its scans into the folder of the dental project file.
        /// </summary>
        public void CopyTriosProjectFilesToDentalProject(string dentalProjectFile, ref string errors, ref List<string> transferedFiles)
        {
            List<string> files = ScanFiles(ProjectDir);
            files.Add(ProjectFileName);
            transferedFiles.AddRange(CopyFiles(files, dentalProjectFile, ref errors));
        }
    }
}
