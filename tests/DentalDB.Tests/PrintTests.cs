/*
 * Builds the print models of the order sheet and the batch sheet from in-memory treatments, and
 * checks the status indicators against files in a test folder. No database is touched. The nested
 * Dies and Die classes give the batch sheet a fixed die count and labels made from the die number.
 */
using System;
using System.IO;
using System.Linq;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.ViewModels;
using DentalDB.Views.TreatmentPreview;
using MultiDiePlugin.Common;
using Xunit;

namespace DentalDB.Tests
{
    public class PrintTests
    {
        [Fact]
        public void OrderSheetListsEveryToothInQuadrantOrderAndDescribesTheBridge()
        {
            var practice = new Practice { PracticeId = 7, PracticeName = "Smile", Laboratory = new Laboratory { LaboratoryName = "Lab" } };
            var job = new Treatment { Practice = practice, Patient = new Patient { FirstName = "Ann", LastName = "Lee" }, Notes = "rush" };
            job.CustomInfoFieldList.Add(new ValuedJobCustomInfoField { FieldId = "Deadline", Value = "Friday" });
            var shade = new ValuedTextualMaterialParameter { ShortName = "Color", ValueString = "A2" };
            // Teeth are added out of order, and bridges follow MesialConnector. 13 and 12 each
            // link toward the midline, giving 13-12-11. In the lower jaw 35 and 34 link, giving
            // 33-34-35. 36 has no connector and stays outside.
            job.AddToothWork(new ToothWork { ToothId = "13", WorkTypeString = "Crown", MaterialString = "Zirconia", MesialConnector = true, MaterialParameterList = { shade } });
            job.AddToothWork(new ToothWork { ToothId = "12", WorkTypeString = "Pontic", MaterialString = "Zirconia", MesialConnector = true });
            job.AddToothWork(new ToothWork { ToothId = "11", WorkTypeString = "Crown", MaterialString = "Zirconia" });
            job.AddToothWork(new ToothWork { ToothId = "36", WorkTypeString = "Inlay", MaterialString = "Gold" });
            job.AddToothWork(new ToothWork { ToothId = "33", WorkTypeString = "Crown", MaterialString = "Gold" });
            job.AddToothWork(new ToothWork { ToothId = "34", WorkTypeString = "Pontic", MaterialString = "Gold", MesialConnector = true });
            job.AddToothWork(new ToothWork { ToothId = "35", WorkTypeString = "Crown", MaterialString = "Gold", MesialConnector = true });

            var sheet = new TreatmentPrintModel(job);

            // The sheet has one row for each of the 32 permanent teeth, worked on or not, and
            // quadrant 1 runs from 18 inwards to 11.
            Assert.Equal(32, sheet.ToothList.Count);
            Assert.Equal(new[] { "18", "17", "16", "15", "14", "13", "12", "11" }, sheet.Quandrant1.Select(t => t.ToothId));
            // Restoration text is work type, then material and shade; a tooth without work gets an
            // empty string.
            Assert.Equal("Crown | Zirconia, A2", sheet.ToothList.Single(t => t.ToothId == "13").RestorationInfo);
            Assert.Equal("", sheet.ToothList.Single(t => t.ToothId == "14").RestorationInfo);
            var bridge = sheet.BridgesList.Single(b => b.IsUpper);
            var lower = sheet.BridgesList.Single(b => !b.IsUpper);
            Assert.Equal(new[] { "33", "35" }, new[] { lower.FirstToothID, lower.LastToothID });
            // The bridge description joins material and shade without a space, and Length counts
            // its three teeth.
            Assert.Equal("Zirconia,A2", bridge.Description);
            Assert.Equal(3, bridge.Length);
            Assert.True(sheet.IsInTheBridge("12"));
            Assert.False(sheet.IsInTheBridge("36"));
            Assert.Equal("7, Smile", sheet.Client);
            string nl = Environment.NewLine;
            // Custom fields come first as "id: value" lines, then a blank line, then the notes
            // with a closing line break.
            Assert.Equal("Deadline: Friday" + nl + nl + "rush" + nl, sheet.Notes);
            // A treatment without a practice is refused.
            Assert.Throws<ArgumentException>(() => new TreatmentPrintModel(new Treatment()));
        }

        [Fact]
        public void BatchSheetHasARowPerDieInDieOrderAndTheLastRowIsMarked()
        {
            var job = new Treatment { Practice = new Practice { Laboratory = new Laboratory() } };
            // Die ids from 101 up stay as they are; only two of the three dies get work.
            job.AddToothWork(new ToothWork { ToothId = "103", WorkTypeString = "Coping" });
            job.AddToothWork(new ToothWork { ToothId = "101", WorkTypeString = "Coping" });

            // The batch sheet needs a die set; null is refused.
            Assert.Throws<ArgumentException>(() => new TreatmentPrintModel(job, null));
            var sheet = new TreatmentPrintModel(job, new Dies(3));

            // One row per die, labelled by the die's Label; the middle die has no work, so its
            // construction is empty.
            Assert.Equal(new[] { "D1", "D2", "D3" }, sheet.ToothList.Select(t => t.ToothIdLocalized));
            Assert.Equal("", sheet.ToothList[1].Construction);
            Assert.True(sheet.ToothList.Last().IsLast);
        }

        [Fact]
        public void StatusIndicatorsFollowTheFilesOfTheProjectFolder()
        {
            string folder = TestFiles.Folder();
            Directory.CreateDirectory(Path.Combine(folder, "scans"));
            // Only files named after the project count: P42's scan info makes the first of three
            // indicators present, and P41's construction info is ignored.
            File.WriteAllText(Path.Combine(folder, "scans", "P42_upper.scanInfo"), "");
            File.WriteAllText(Path.Combine(folder, "P41.constructionInfo"), "");
            var indicators = new StatusIndicatorList();

            indicators.UpdateStatus(folder, "P42");
            Assert.Equal(new[] { true, false, false }, indicators.Select(i => i.IsPresent));

            File.Delete(Path.Combine(folder, "scans", "P42_upper.scanInfo"));
            // UpdateStatus looks at the folder again, so deleting the file clears the indicator.
            indicators.UpdateStatus(folder, "P42");
            Assert.DoesNotContain(indicators, i => i.IsPresent);
        }

        /// <summary>
        /// The indexer builds a new Die on each call, labelled D plus the number asked for.
        /// </summary>
        private class Dies : IMultiDie
        {
            public Dies(int count)
            {
                DieCount = count;
            }

            public int DieCount { get; private set; }

            public IDieUnit this[int dieNumber]
            {
                get { return new Die { DieId = dieNumber, Label = "D" + dieNumber }; }
            }
        }

        private class Die : IDieUnit
        {
            public int DieId { get; set; }

            public string Label { get; set; }
        }
    }
}
