/*
 * Tests the scanner import path. Each of four converters reads a case file from a temporary case
 * folder, maps scanner work type and material names through a mapping XML, matches the client to a
 * practice of the lab, and returns a treatment. The refusal test expects a throw for a case
 * without scans, an unreadable file, or a client matching two practices. It also expects an
 * unknown doctor to go to a practice creator callback rather than being added. The last test
 * checks that a folder watcher raises an event for a dropped case file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.E4D;
using DentalDB.Import.Common;
using DentalDB.Import.iTero;
using DentalDB.ThreeM;
using DentalDB.Trios;
using log4net;
using Xunit;

namespace DentalDB.Tests
{
    [Collection("Database")]
    public class ScanImportTests
    {
        /// <summary>
        /// Tooth 11 with the scanner names Coping and Zr, reused in every case file. The mapping
        /// turns these into Crown and Zirconia.
        /// </summary>
        private const string Tooth = "<Tooth Number='11' Restoration='Coping' Material='Zr' />";

        /// <summary>
        /// Writes the case file into a case subfolder of the given folder. An upper.stl scan is put
        /// beside it unless withScan is false.
        /// </summary>
        private static string CaseFile(string folder, string name, string content, bool withScan = true)
        {
            string dir = Path.Combine(folder, "case");
            Directory.CreateDirectory(dir);
            if (withScan)
            {
                File.WriteAllText(Path.Combine(dir, "upper.stl"), "solid upper");
            }
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, content);
            return file;
        }

        [Fact]
        public void OneCaseOfEachScannerBecomesAJob()
        {
            var model = new LabModel();
            string error;
            var lab = new Laboratory { LaboratoryName = "Lab " + Guid.NewGuid() };
            model.AddLaboratory(lab, out error);
            var practice = new Practice { PracticeName = "Smile" };
            model.AddPractice(lab, practice, out error);
            // Maps Coping to Crown and Zr to Zirconia. The last assert of the test expects
            // Crown/Zirconia on tooth 11 from all four converters.
            string mapping = TestFiles.Write("mapping.xml", "<Mapping><WorkType Scanner='Coping' Name='Crown' /><Material Scanner='Zr' Name='Zirconia' /></Mapping>");
            var jobs = new List<Treatment>();
            var status = ImportStatus.None;
            string warnings = "";

            // The case lists upper.stl, which CaseFile writes, and lower.stl, which is never
            // written.
            var itero = new iTero2DentalProjectConverter(CaseFile(TestFiles.Folder(), "itero_export_4711.xml", "<iTeroExport><TreatmentData CaseId='4711' DoctorName='Smile' PatientFirstName='Ann' PatientLastName='Lee' />"
                + Tooth + "<File Name='upper.stl' /><File Name='lower.stl' /></iTeroExport>"), mapping, null, null);
            jobs.Add(itero.Convert(model, lab, ref status, ref warnings, true));
            var copied = new List<string>();
            var missing = new List<string>();
            string job = Path.Combine(TestFiles.Folder(), "job", "job.dentalProject");
            // The copy still returns true with one listed file absent: that file goes into
            // missing, and the present scan lands beside the job file.
            Assert.True(itero.CopyProjectFiles(job, ref error, ref copied, ref missing));
            Assert.Equal("lower.stl", Path.GetFileName(missing.Single()));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(job), "upper.stl")));

            jobs.Add(new ThreeM2DentalProjectConverter(CaseFile(TestFiles.Folder(), "P1.xml", "<ThreeMProject ProjectId='P1' ScannerId='S1' Practice='Smile' PatientFirstName='Ann' PatientLastName='Lee'>" + Tooth + "</ThreeMProject>"), mapping)
                .Convert(model, lab, ref status, ref warnings));
            jobs.Add(new Trios2DentalProjectConverter(CaseFile(TestFiles.Folder(), "00006992.3ox", "<TriosProject><InnerOrder><RestorationOrder><OrderInfo ThreeShapeOrderNo='00006992' Client='Smile' PatientFirstName='Ann' PatientLastName='Lee' />"
                + Tooth + "</RestorationOrder></InnerOrder></TriosProject>"), mapping).Convert(model, lab, ref status, ref warnings, LogManager.GetLogger("ScanImport03")));
            // This converter gets its practice from the callback rather than from a client in the
            // summary, which names none. The callback always returns Smile.
            jobs.Add(new E4D2DentalProjectConverter(CaseFile(TestFiles.Folder(), "summary_9.xml", "<Summary ProjectId='9' PatientFirstName='Ann' PatientLastName='Lee'>" + Tooth + "</Summary>"), mapping, (l, m, f) => practice)
                .Convert(model, lab, ref status, ref warnings));

            // Each order id comes from its own format's field (CaseId, ProjectId,
            // ThreeShapeOrderNo, the summary's ProjectId), listed in the order the jobs were
            // added.
            Assert.Equal(new[] { "4711", "P1", "00006992", "9" }, jobs.Select(t => t.ImportedOrderId));
            Assert.All(jobs, t => Assert.Equal(practice, t.Practice));
            Assert.All(jobs, t => Assert.Equal("Lee", t.Patient.LastName));
            Assert.All(jobs, t => Assert.Equal("Crown/Zirconia", t.GetToothWork("11").WorkTypeString + "/" + t.GetToothWork("11").MaterialString));
        }

        [Fact]
        public void CaseWithoutScansUnreadableOrWithAmbiguousOrUnknownClientIsRefused()
        {
            var model = new LabModel();
            string error;
            var lab = new Laboratory { LaboratoryName = "Lab " + Guid.NewGuid() };
            model.AddLaboratory(lab, out error);
            model.AddPractice(lab, new Practice { PracticeName = "Smile" }, out error);
            // The two practice names differ only in case, so the client Smile matches both.
            model.AddPractice(lab, new Practice { PracticeName = "smile" }, out error);
            var status = ImportStatus.None;
            string warnings = "";
            string order = "<TriosProject><InnerOrder><RestorationOrder><OrderInfo ThreeShapeOrderNo='7' Client='Smile' />" + Tooth + "</RestorationOrder></InnerOrder></TriosProject>";

            // With withScan false there is no upper.stl beside the order. Format detection then
            // fails, even though the practice lookup would also fail.
            Assert.Throws<TriosImportScanDataFormatDetectionError>(() => new Trios2DentalProjectConverter(CaseFile(TestFiles.Folder(), "7.3ox", order, false), null)
                .Convert(model, lab, ref status, ref warnings, LogManager.GetLogger("ScanImport03")));
            // The same order, now with its scan, passes detection and fails on the two matching
            // practices.
            Assert.Throws<TriosImportNonUniquePracticeException>(() => new Trios2DentalProjectConverter(CaseFile(TestFiles.Folder(), "7.3ox", order), null)
                .Convert(model, lab, ref status, ref warnings, LogManager.GetLogger("ScanImport03")));
            // A file cut off after its root start tag cannot be read and gives the general import
            // exception.
            Assert.Throws<TriosImportException>(() => new Trios2DentalProjectConverter(CaseFile(TestFiles.Folder(), "8.3ox", "<TriosProject>"), null)
                .Convert(model, lab, ref status, ref warnings, LogManager.GetLogger("ScanImport03")));
            Assert.Throws<_3MImportException>(() => new ThreeM2DentalProjectConverter(CaseFile(TestFiles.Folder(), "P2.xml", "<ThreeMProject"), null).Convert(model, lab, ref status, ref warnings));

            // An automatic iTero import leaves an unknown doctor to the entry's retry, which hands in the creator.
            string unknown = CaseFile(TestFiles.Folder(), "itero_export_5.xml", "<iTeroExport><TreatmentData CaseId='5' DoctorName='Nova' />" + Tooth + "</iTeroExport>");
            // Without a creator callback the unknown doctor throws, and no practice named Nova is
            // added to the lab.
            Assert.Throws<IteroImportNonUniquePracticeException>(() => new iTero2DentalProjectConverter(unknown, null, null, null).Convert(model, lab, ref status, ref warnings, true));
            Assert.DoesNotContain(lab.PracticeList, p => p.PracticeName == "Nova");
            var nova = new Practice { PracticeName = "Nova" };
            // With a creator callback the treatment gets the very practice object the callback
            // returned.
            Assert.Same(nova, new iTero2DentalProjectConverter(unknown, null, null, (l, m, n, a) => nova).Convert(model, lab, ref status, ref warnings).Practice);
        }

        [Fact]
        public void WatcherReportsACaseDroppedIntoItsFolder()
        {
            string folder = TestFiles.Folder();
            Directory.CreateDirectory(Path.Combine(folder, "case"));
            using (var watcher = new E4DSystemWatcher(folder))
            {
                var arrived = new List<string>();
                // The event may come on another thread, so adding to the list is locked.
                watcher.E4DProjectArrived += (s, e) => { lock (arrived) arrived.Add(e.ProjectFileName); };
                watcher.ImportE4DProjects();
                // The case file is written only after ImportE4DProjects has been called on a
                // folder whose case subfolder already exists.
                string summary = CaseFile(folder, "summary_9.xml", "<Summary />");
                // Polls up to 100 times at 100 ms, about ten seconds, and stops as soon as one
                // case has arrived.
                for (int i = 0; i < 100 && arrived.Count == 0; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(summary, arrived.Single());
            }
        }
    }
}
