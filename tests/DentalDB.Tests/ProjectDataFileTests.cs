/*
 * Tests how side files end up in a project folder. A DICOM info file's listed slices are zipped
 * and the info file is deleted. An implant plan's jaw scan is copied under a name built from the
 * project name and jaw. A rename rewrites project name references inside metadata files. Each test
 * writes its inputs as XML into fresh temporary folders, runs the helper, then checks the files on
 * disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DentalDB.Utils;
using DentalDB.Utils.ImplantPlanning;
using Ionic.Zip;
using Xunit;

namespace DentalDB.Tests
{
    public class ProjectDataFileTests
    {
        [Fact]
        public void DicomSeriesOfTheInfoFileIsZippedIntoTheProject()
        {
            string project = TestFiles.Folder();
            string scans = TestFiles.Folder();
            Directory.CreateDirectory(Path.Combine(scans, "series"));
            File.WriteAllText(Path.Combine(scans, "series", "1.dcm"), "slice 1");
            File.WriteAllText(Path.Combine(scans, "series", "2.dcm"), "slice 2");
            // The info file name has a timestamp prefix before the project name P42. The zip made
            // from it is named after P42 alone.
            string info = Path.Combine(project, "20160102-120334-P42" + KnownExtensions.DicomInfoExtension);
            // MachineName is this computer's name, because an info file naming another computer
            // yields nothing. Each relative path is taken under DicomSelectedParentFolder.
            new XDocument(new XElement("DicomInfo", new XElement("MachineName", Environment.MachineName), new XElement("DicomSelectedParentFolder", scans),
                new XElement("DicomFullDataRelativePaths", new XElement("DicomRelativeFilePath", Path.Combine("series", "1.dcm")), new XElement("DicomRelativeFilePath", Path.Combine("series", "2.dcm"))))).Save(info);

            var helper = new DicomHelper(project, "P42");
            // GetFinalFiles returns a task, and Result blocks until the zip is written.
            var files = helper.GetFinalFiles(CancellationToken.None, null).Result;

            string zipFile = Path.Combine(project, "P42-dicomData.zip");
            Assert.Equal(zipFile, files.Single());
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                // Entry names keep the series subfolder from the relative paths and use forward
                // slashes. They are sorted so the assert does not depend on entry order.
                Assert.Equal(new[] { "series/1.dcm", "series/2.dcm" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
            }
            // The info file is consumed: once zipped it is deleted, and GetFilesRequired then
            // names only the zip.
            Assert.False(File.Exists(info));
            Assert.Equal(new[] { zipFile }, helper.GetFilesRequired());

            // No source, or an info file from another computer: nothing to zip.
            Assert.Empty(new DicomHelper(TestFiles.Folder(), "P42").GetFinalFiles(CancellationToken.None, null).Result);
            string other = TestFiles.Write("P42" + KnownExtensions.DicomInfoExtension, "<DicomInfo><MachineName>OTHER-PC</MachineName></DicomInfo>");
            Assert.Empty(new DicomHelper(Path.GetDirectoryName(other), "P42").GetFinalFiles(CancellationToken.None, null).Result);
            // Unlike the consumed info file above, the foreign one is left in place.
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void JawScanOfTheImplantPlanIsCopiedIntoTheProject()
        {
            string project = TestFiles.Folder();
            File.WriteAllText(Path.Combine(project, "scan.stl"), "jaw");
            // The plan lists scan.stl as an unsegmented jaw and as the only registration object.
            // Its checksum c1 equals the one used for registration.
            new XDocument(new XElement("ImplantPlanningInfo",
                new XElement("ImplantPlanningInputFiles", new XElement("ImplantPlanningInputFile", new XElement("FileName", "scan.stl"), new XElement("ToothPartType", "UnsegmentedJaw"))),
                new XElement("JawThatWasUsedForPlanning", "upper"),
                new XElement("DicomRegistrationInformation", new XElement("AvailableDicomRegistrationObjects", new XElement("DicomRegistrationObjectInformation", new XElement("FileName", "scan.stl"), new XElement("RegistrationObjectChecksum", "c1"))),
                    new XElement("RegistrationObjectChecksumUsedForRegistration", "c1")))).Save(Path.Combine(project, "20160102-120334-P42-upperjaw" + KnownExtensions.ImplantPlanningExtension));

            var helper = new ImplantPlanningInfoHelper(project, "P42");
            var copied = helper.GetOpticalScanCustomFunctionHandler().GetFinalFiles(CancellationToken.None, null).Result;

            // The copy's name takes the project name and the upperjaw suffix of the plan file,
            // drops the timestamp prefix, and keeps the scan's .stl extension.
            Assert.Equal(Path.Combine(project, "P42-upperjaw.stl"), copied.Single());
            Assert.Equal("jaw", File.ReadAllText(copied.Single()));
            // The registration object is the jaw scan itself: no second copy.
            Assert.Empty(helper.GetRegistrationScanCustomFunctionHandler().GetFinalFiles(CancellationToken.None, null).Result);
        }

        [Fact]
        public void ProjectNameIsRewrittenInMetaDataFilesAfterARename()
        {
            // The old project name appears in four elements. ProjectName, ProjectDir and FileName
            // are expected to change, but the free-text Note is not.
            string file = TestFiles.Write("2026-12-01_3.scanInfo", "<ScanInfo><ProjectName>2026-12-01_3</ProjectName><ProjectDir>C:\\data\\2026-12-01_3</ProjectDir><FileName>2026-12-01_3_upper.stl</FileName><Note>2026-12-01_3</Note></ScanInfo>");

            string message;
            // other.txt does not exist, yet the message afterwards is expected to be empty.
            MetaDataFileManager.ReplaceProjectNameReferencesInMetaDataFiles("2026-12-01_3", "2026-12-02_1", @"C:\data\2026-12-02_1", new[] { file, "other.txt" }, out message);

            XElement root = XDocument.Load(file).Root;
            Assert.Equal("", message);
            Assert.Equal("2026-12-02_1", (string)root.Element("ProjectName"));
            Assert.Equal(@"C:\data\2026-12-02_1", (string)root.Element("ProjectDir"));
            // Only the project name part of the file name is replaced, and the _upper.stl suffix
            // stays.
            Assert.Equal("2026-12-02_1_upper.stl", (string)root.Element("FileName"));
            Assert.Equal("2026-12-01_3", (string)root.Element("Note"));
        }
    }
}
