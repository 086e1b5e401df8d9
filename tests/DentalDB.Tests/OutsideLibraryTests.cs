/*
 * Loads a DicomInfo file three ways, valid, with a null path and with truncated XML, and expects
 * each failure to come back inside the OpResult.
 */
using System.IO;
using DentalConfig;
using DentalDB.Utils.ImplantPlanning;
using Xunit;

namespace DentalDB.Tests
{
    public class OutsideLibraryTests
    {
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
            // The one relative path listed yields one absolute path.
            Assert.Single(loaded.Result.DicomFullDataAbsolutePaths());
            Assert.False(missing.Success);
            Assert.False(broken.Success);
            Assert.NotEmpty(broken.GetErrorMessage());
            // A failed result keeps its error text, and ThrowFirstError raises it as an
            // InvalidOperationException.
            Assert.Throws<System.InvalidOperationException>(() => broken.ThrowFirstError());
        }
    }
}
