/*
 * Switches a stored treatment from the standard material configuration to a changed copy and
 * checks what is kept, adapted, dropped and logged. It also checks which stored DentalShare
 * configuration counts as a user's latest. The first test saves the treatment and reads it back
 * through DAOFactory before switching, so the switch works on a stored record and writes its log
 * into the project folder.
 */
using System;
using System.IO;
using System.Linq;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DentalObjects.Utils;
using DentalDB.Persister.Common.DBPersister;
using DentalConfig;
using Xunit;

namespace DentalDB.Tests
{
    /// <summary>
    /// Runs one at a time with the other database tests, since all use the same database and
    /// settings.
    /// </summary>
    [Collection("Database")]
    public class MaterialConfigurationSwitchTests
    {
        [Fact]
        public void StoredTreatmentSwitchesKeepingWhatBothConfigurationsHaveAndLogsTheRest()
        {
            Config.ApplicationSettings.DataStoragePath = TestFiles.Folder();
            string standard = File.ReadAllText(Config.ApplicationSettings.WorkParamsDB);
            // The copy differs from the standard only where these replacements match verbatim.
            // ContentHash is renamed, and the CementGap maximum falls from 0.2 to 0.04. Pontic
            // becomes the work type Bar. Margin gets a hidden fixed value of Shoulder.
            string other = TestFiles.Write("Other.xml", standard
                .Replace("ContentHash=", "Former=")
                .Replace("<NumericParameter ShortName=\"CementGap\" MinValue=\"0\" MaxValue=\"0.2\" />", "<NumericParameter ShortName=\"CementGap\" MinValue=\"0\" MaxValue=\"0.04\" />")
                .Replace("<WorkType ShortName=\"Pontic\"", "<WorkType ShortName=\"Bar\"")
                .Replace("<Textual Parameter=\"Margin\" />", "<Textual Parameter=\"Margin\" Value=\"Shoulder\" HiddenFromUser=\"true\" />"));
            var treatment = new Treatment { WorkParamsInfo = WorkParamsInfoHelper.FromFileReadOnly(Config.ApplicationSettings.WorkParamsDB), TrayNo = 7 };
            var crown = new ToothWork { ToothId = "11", WorkTypeString = "Crown", MaterialString = "Zirconia" };
            // 0.125 fits the standard maximum of 0.2 but exceeds the copy's 0.04.
            crown.AddItem(new NumericToothWorkParameter { ParameterString = "CementGap", Value = 0.125 });
            treatment.AddToothWork(crown);
            treatment.AddToothWork(new ToothWork { ToothId = "12", WorkTypeString = "Pontic", MaterialString = "Zirconia" });
            var temporary = new ToothWork { ToothId = "21", WorkTypeString = "Crown", MaterialString = "PMMA" };
            temporary.AddItem(new TextualToothWorkParameter { ParameterString = "Margin", ValueString = "Chamfer" });
            treatment.AddToothWork(temporary);
            TreatmentDBWriter.GetInstance().Save(treatment);
            Treatment stored = DAOFactory.TreatmentDAO.GetItem(treatment.RecordId);
            stored.UpdateWorkParams();
            // The switcher writes its log file into this folder, so it has to exist beforehand.
            Directory.CreateDirectory(stored.GetProjectAbsolutePath());
            WorkParamsInfo target = WorkParamsInfoHelper.FromFileReadOnly(other);
            // A template for the hidden-replacement message lets its log line be matched exactly:
            // tooth, parameter, old and new value fill {0} to {3}, giving "21: Margin from Chamfer
            // to Shoulder".
            ConfigBase.Translation.Load(TestFiles.Write("switch.xml", "<Language><Text Key=\"DentalDB.MaterialConfiguration.TextualParameter.HiddenReplaced\">{0}: {1} from {2} to {3}</Text></Language>"));

            // Expected: the target is returned and assigned. The pontic is dropped because its
            // work type is gone. CementGap is cut from 0.125 to 0.04. Tooth 21's hidden Margin
            // becomes Shoulder, and each change is logged under its key.
            WorkParamsInfo result = new MaterialConfigurationSwitcher().SwitchMaterialConfiguration(stored, null, target);

            Assert.Same(target, result);
            Assert.Same(target, stored.WorkParamsInfo);
            Assert.Null(stored.GetToothWork("12"));
            ToothWork kept = stored.GetToothWork("11");
            Assert.Equal(0.04, kept.Items.OfType<NumericToothWorkParameter>().Single(p => p.ShortName == "CementGap").Value);
            Assert.Equal("Chamfer", kept.GetTextualParameter("Margin").ValueString);
            Assert.Equal("Shoulder", stored.GetToothWork("21").GetTextualParameter("Margin").ValueString);
            Assert.Equal("A2", kept.MaterialParameterList.OfType<DataAccess.Model.Treatment.MaterialParameters.ValuedTextualMaterialParameter>().Single().ValueString);
            string log = File.ReadAllText(Directory.GetFiles(stored.GetProjectAbsolutePath(), "*_materialconfig_switch_*.log").Single());
            Assert.Contains("DentalDB.MaterialConfiguration.NumericMaxValueExceeded", log);
            Assert.Contains("DentalDB.MaterialConfiguration.RecoTypeNotExist", log);
            Assert.Contains("21: Margin from Chamfer to Shoulder", log);
            TreatmentDBWriter.GetInstance().Save(stored);
            // After saving, the stored record carries the hash of the target configuration.
            Assert.Equal(target.Hash, DAOFactory.TreatmentDAO.GetItem(stored.RecordId).WorkParamsInfo.Hash);
            // Switching to the configuration the treatment already has returns null.
            Assert.Null(new MaterialConfigurationSwitcher().SwitchMaterialConfiguration(stored, null, target));
        }

        [Fact]
        public void LatestStoredDentalShareConfigurationOfAUserIsFound()
        {
            WorkParamsInfoHelper.Persist(new WorkParamsInfoDentalShare { Username = "lab1", DisplayName = "Old", Hash = "1", Date = new DateTime(2020, 1, 1) });
            WorkParamsInfoHelper.Persist(new WorkParamsInfoDentalShare { Username = "lab1", DisplayName = "New", Hash = "2", Date = new DateTime(2021, 1, 1) });
            WorkParamsInfoHelper.Persist(new WorkParamsInfoDentalShare { Username = "lab2", DisplayName = "Other", Hash = "3", Date = new DateTime(2022, 1, 1) });

            // For lab1 the entry dated later, with hash 2, is expected; a user without entries
            // gets null.
            Assert.Equal("2", DAOFactory.WorkParamsInfoDAO.GetLatestForUser("lab1").Hash);
            Assert.Null(DAOFactory.WorkParamsInfoDAO.GetLatestForUser("nobody"));
        }
    }
}
