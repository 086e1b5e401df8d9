/*
 * Exercises the work-parameter configuration. It checks that content verification rejects
 * malformed XML, a wrong root element, inconsistent references, altered content and signed
 * content. It also loads the default configuration into a DAOFactory and queries it, and refreshes
 * the on-disk cache of configurations kept by hash. The remaining tests persist machine choices in
 * a preferences file, check that a tooth-colour path template needs a matching treatment
 * parameter, and group tooth works by a material their work type does not offer. Every test runs
 * with the test data folder that the constructor sets, and most compare against the default
 * configuration bytes read by DefaultContent.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DentalDB.Base.WorkParameters.DAO;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects.Utils;
using DentalDB.ViewModels;
using solverenScanManager;
using Xunit;

namespace DentalDB.Tests
{
    public class WorkParamsTests
    {
        public WorkParamsTests()
        {
            // xUnit calls the constructor before each test, so every test sees the test folder as
            // its data storage path.
            Config.ApplicationSettings.DataStoragePath = TestFiles.Folder();
        }

        /// <summary>
        /// Reads the file again on every access, so each use gets a fresh array of the configured
        /// default bytes.
        /// </summary>
        private static byte[] DefaultContent
        {
            get { return File.ReadAllBytes(Config.ApplicationSettings.WorkParamsDB); }
        }

        [Fact]
        public void ValidConfigurationPassesAndOthersFailWithAReason()
        {
            // The unchanged default content passes without throwing.
            WorkParamsInfoHelper.VerifyContent(DefaultContent);

            // Each failure throws InvalidWorkParamsDataException, and the message gives the
            // reason.
            Exception notXml = Assert.Throws<InvalidWorkParamsDataException>(() => WorkParamsInfoHelper.VerifyContent(Encoding.UTF8.GetBytes("not a configuration")));
            Assert.Contains("not an XML document", notXml.Message);
            // Well-formed XML is still rejected when the root element is not WorkParams.
            Exception otherRoot = Assert.Throws<InvalidWorkParamsDataException>(() => WorkParamsInfoHelper.VerifyContent(Encoding.UTF8.GetBytes("<DentalDB />")));
            Assert.Contains("root element", otherRoot.Message);
            // A work definition that names a material the document does not define fails, and the
            // message quotes that name.
            Exception badReference = Assert.Throws<InvalidWorkParamsDataException>(() => WorkParamsInfoHelper.VerifyContent(Encoding.UTF8.GetBytes(
                "<WorkParams><WorkTypes><WorkType ShortName='Crown'><WorkDefinition Material='Gold' /></WorkType></WorkTypes></WorkParams>")));
            Assert.Contains("'Gold'", badReference.Message);
        }

        [Fact]
        public void ChangedContentFailsItsRecordedHashAndSignaturesCannotPass()
        {
            // Changing one value keeps the XML valid, but the content no longer matches its
            // recorded hash, which VerifyContent reports as a signature mismatch.
            string changed = Encoding.UTF8.GetString(DefaultContent).Replace("MaxValue=\"0.2\"", "MaxValue=\"0.9\"");
            Assert.Throws<WorkParamsSignatureMismatchException>(() => WorkParamsInfoHelper.VerifyContent(Encoding.UTF8.GetBytes(changed)));

            // Inserts a Signature attribute into the root element and writes the result as a file
            // in the test folder.
            string file = TestFiles.Write("signed.xml", Encoding.UTF8.GetString(DefaultContent).Replace("<WorkParams ", "<WorkParams Signature=\"AAAA\" "));
            // A file carrying a Signature attribute fails to load.
            Assert.Throws<WorkParamsSignatureMismatchException>(() => WorkParamsInfoHelper.FromFileReadOnly(file, true));
            // The unaltered default file also fails when the second argument is false, whereas the
            // other loads in these tests pass true.
            Assert.Throws<WorkParamsSignatureMismatchException>(() => WorkParamsInfoHelper.FromFileReadOnly(Config.ApplicationSettings.WorkParamsDB, false));
        }

        [Fact]
        public void DefaultConfigurationLoadsAndFindsWorkTypesAndMaterials()
        {
            // Loads the file that the settings select for use. The hash check below shows that it
            // holds the same bytes as WorkParamsDB.
            WorkParamsInfo info = WorkParamsInfoHelper.FromFileReadOnly(Config.ApplicationSettings.WorkParamsDBFileToUse);

            // Round-trips the info through its URI string form before building the factory, so the
            // lookups below also cover that conversion.
            DAOFactory factory = DAOFactory.CreateFromWorkParams(WorkParamsInfoHelper.FromUriString(info.ToUriString()));

            Assert.Equal(WorkParamsInfoHelper.ComputeHash(DefaultContent), info.Hash);
            // Crown offers Zirconia, and that definition's material resolves to the Zirconia
            // material.
            Assert.Equal("Zirconia", factory.WorkTypeDAO.GetItem("Crown").GetWorkDefinition("Zirconia").Material.ShortName);
            // No Crown definition uses Gold, so the lookup returns null instead of throwing.
            Assert.Null(factory.WorkTypeDAO.GetItem("Crown").GetWorkDefinition("Gold"));
            // The first parameter of Zirconia defaults to A2.
            Assert.Equal("A2", factory.MaterialDAO.GetItem("Zirconia").MaterialParameters[0].DefaultValue.ShortName);
            Assert.NotNull(factory.TreatmentParameterDAO.GetItem("ToothColor"));
        }

        [Fact]
        public void CacheUpdateDropsAlteredCopiesAndAddsTheConfiguredConfiguration()
        {
            // Makes sure the cache directory exists before a file is written into it.
            Directory.CreateDirectory(WorkParamsInfoCache.CacheDir);
            // Names the file after the hash of a single byte, which does not match the content
            // written into it.
            string altered = Path.Combine(WorkParamsInfoCache.CacheDir, WorkParamsInfoHelper.ComputeHash(new byte[] { 1 }) + ".xml");
            File.WriteAllText(altered, "<WorkParams />");

            // The update drops copies whose content does not match their file name's hash and adds
            // the configured file under its own hash.
            Assert.True(WorkParamsInfoCache.UpdateCache());

            Assert.False(File.Exists(altered));
            // The cached copy is looked up by the hash of the default content and must equal that
            // content byte for byte.
            Assert.Equal(DefaultContent, WorkParamsInfoCache.Get(WorkParamsInfoHelper.ComputeHash(DefaultContent)));
        }

        [Fact]
        public void MachinesOfAConfigurationFileAreListedWithTheStoredChoice()
        {
            string preferencesFile = Path.Combine(TestFiles.Folder(), "machines.xml");
            var preferences = WorkParamsMachinePreferenceList.Load(preferencesFile).Result;
            var first = new LocalWorkParamDescriptor("Standard", Config.ApplicationSettings.WorkParamsDB, preferences);
            // Deselecting Print through the descriptor changes the preference list it was given,
            // and that list is then saved.
            first.MachineList.Single(m => m.Name == "Print").IsSelected = false;
            Assert.True(preferences.Save(preferencesFile));

            // A second descriptor, built from the preferences reloaded from disk, shows whether
            // the choice survived.
            var descriptor = new LocalWorkParamDescriptor("Standard", Config.ApplicationSettings.WorkParamsDB, WorkParamsMachinePreferenceList.Load(preferencesFile).Result);

            Assert.Equal(new[] { "Mill", "Print" }, descriptor.MachineList.Select(m => m.Name));
            // Mill is selected, and Print comes back deselected as it was saved.
            Assert.Equal(new[] { true, false }, descriptor.MachineList.Select(m => m.IsSelected));
            Assert.True(descriptor.IsMachineSelectionPossible);
        }

        [Fact]
        public void ToothColourPathTemplateNeedsTheProjectParameterOfItsKey()
        {
            // The settings object is shared, so the template and key set here are reset in the
            // finally block.
            ApplicationSettingsDB settings = Config.ApplicationSettings;
            WorkParamsInfo info = WorkParamsInfoHelper.FromFileReadOnly(settings.WorkParamsDB);
            // Because the template uses %tc, the check needs ToothColorKey to name a treatment
            // parameter of the configuration.
            settings.PathTemplate = "%tc\\%p";
            try
            {
                // ToothColor is a treatment parameter of the default configuration, so the
                // template is accepted.
                settings.ToothColorKey = "ToothColor";
                Assert.True(ConfigurationChecker.IsTemplatePathProperlyConfigured(info));
                // Shade is not a treatment parameter there, so the check fails.
                settings.ToothColorKey = "Shade";
                Assert.False(ConfigurationChecker.IsTemplatePathProperlyConfigured(info));
            }
            finally
            {
                // Resetting both values to null keeps later tests from picking up this template.
                settings.PathTemplate = null;
                settings.ToothColorKey = null;
            }
        }

        [Fact]
        public void TeethWithAMissingMaterialAreGroupedByMaterialWithTheMaterialsTheirWorkTypesShare()
        {
            // Builds the factory straight from the default bytes, without a file or the cache.
            DAOFactory factory = DAOFactory.FromContent(DefaultContent);
            // The converter supplies the die labels that the groups show in TeethIDs.
            var controller = new ToothWorkMaterialGroupController(factory) { DieIdConverter = new DieLabels() };
            controller.Add(new ToothWork { ToothId = "101", WorkTypeString = "Crown", MaterialString = "Gold" });
            controller.Add(new ToothWork { ToothId = "102", WorkTypeString = "Pontic", MaterialString = "Gold" });
            controller.Add(new ToothWork { ToothId = "103", WorkTypeString = "Crown", MaterialString = "Titanium" });
            controller.Add(new ToothWork { ToothId = "104", WorkTypeString = "Antagonist", MaterialString = "Titanium" });
            controller.Add(new ToothWork { ToothId = "105", WorkTypeString = "Inlay", MaterialString = "Titanium" });

            // BuildGroups runs after all the Add calls and sorts the added teeth into the groups
            // read below.
            controller.BuildGroups();

            // The five teeth end up in four groups.
            Assert.Equal(4, controller.MaterialGroupList.Count);
            ToothWorkMaterialGroup gold = controller.MaterialGroupList[0];
            Assert.Equal("Gold", gold.MaterialShortName);
            // Teeth 101 and 102 share Gold and form one group. Their ids are shown through the
            // converter and joined by a comma and a space.
            Assert.Equal("Die 101, Die 102", gold.TeethIDs);
            // The group is limited to the materials that both Crown and Pontic offer: Zirconia,
            // then PMMA.
            Assert.Equal(new[] { "Zirconia", "PMMA" }, gold.RestrictToMaterials.Select(d => d.Material.ShortName));
            // Tooth 103, a crown in Titanium, forms its own group, apart from the Gold teeth.
            Assert.Equal("Die 103", controller.MaterialGroupList[1].TeethIDs);
            // The third group has no restriction list: it is null rather than empty.
            Assert.Null(controller.MaterialGroupList[2].RestrictToMaterials);
        }

        /// <summary>
        /// Turns a die id into "Die " followed by the number, so the expected TeethIDs text is
        /// known in advance.
        /// </summary>
        private class DieLabels : IDieIdToDieDisplayIdConverter
        {
            public string GetDisplayIdFromDieId(int dieId)
            {
                return "Die " + dieId;
            }
        }
    }
}
