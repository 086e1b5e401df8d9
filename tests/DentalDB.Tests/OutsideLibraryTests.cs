using System.IO;
using System.Xml.Serialization;
using DentalConfig;
using DentalDB.Utils.Duplicate;
using DentalDB.Utils.ImplantPlanning;
using Xunit;

namespace DentalDB.Tests
{
    public class OutsideLibraryTests
    {
        [Fact]
        public void DuplicateFilterGroupsPickTheProjectFilesByName()
        {
            string file = TestFiles.Write("duplicateFilterGroups.xml",
                "<DuplicateFilterGroupDescription><FilterGroup Name=\"Scans\"><Filter>{0}_*.STL</Filter><Filter>{0}.xml</Filter></FilterGroup></DuplicateFilterGroupDescription>");
            string project = Path.GetDirectoryName(file);
            foreach (string name in new[] { "Smith_01_upper.stl", "Smith_01.xml", "Smith_02_upper.stl", "Smith_01.dentalProject" })
            {
                File.WriteAllText(Path.Combine(project, name), "");
            }
            DuplicateFilterGroupDescription description;
            using (var stream = File.OpenRead(file))
            {
                description = (DuplicateFilterGroupDescription)new XmlSerializer(typeof(DuplicateFilterGroupDescription)).Deserialize(stream);
            }

            var files = description.DuplicateFilters[0].GetMatchingFiles(project, "Smith_01");

            Assert.Equal(new[] { "Smith_01.xml", "Smith_01_upper.stl" }, files.ConvertAll(Path.GetFileName));
            Assert.Empty(description.DuplicateFilters[0].GetMatchingFiles(Path.Combine(project, "missing"), "Smith_01"));
        }

        [Fact]
        public void DicomInfoLoadReportsAMissingOrBrokenFileAsAnError()
        {
            string file = TestFiles.Write("study.dicomInfo",
                "<DicomInfo><MachineName>LAB1</MachineName><DicomSelectedParentFolder>C:\\scans</DicomSelectedParentFolder>" +
                "<DicomFullDataRelativePaths><DicomRelativeFilePath>s1\\a.dcm</DicomRelativeFilePath></DicomFullDataRelativePaths></DicomInfo>");

            OpResult<DicomInfo> loaded = DicomInfo.Load(file);
            OpResult<DicomInfo> missing = DicomInfo.Load(null);
            File.WriteAllText(file, "<DicomInfo>");
            OpResult<DicomInfo> broken = DicomInfo.Load(file);

            Assert.True(loaded.Success);
            Assert.Equal("LAB1", loaded.Result.MachineName);
            Assert.Single(loaded.Result.DicomFullDataAbsolutePaths());
            Assert.False(missing.Success);
            Assert.False(broken.Success);
            Assert.NotEmpty(broken.GetErrorMessage());
            Assert.Throws<System.InvalidOperationException>(() => broken.ThrowFirstError());
        }

        [Fact]
        public void ReceivedProjectPathsBecomeRelativeOnlyInsideTheReceivedFolder()
        {
            string inside = @"C:\Data\Received\Lab1\P1";
            string sibling = @"C:\Data\Received2\P1";

            Assert.True(ConfigBase.MakePathRelativeTo(ref inside, @"c:\data\received\"));
            Assert.Equal(@"Lab1\P1", inside);
            Assert.False(ConfigBase.MakePathRelativeTo(ref sibling, @"C:\Data\Received"));
            Assert.Equal(@"C:\Data\Received2\P1", sibling);
        }
    }
}
