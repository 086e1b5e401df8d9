/*
 * Each test first sets shared static state: either a translation file loaded into
 * ConfigBase.Translation, or application settings that a finally block restores. View models are
 * made without running their constructor, so only the setters' own checks run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using DentalConfig;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects.Utils.Comparer;
using DentalDB.ViewModels;
using Xunit;

namespace DentalDB.Tests
{
    /// <summary>
    /// Rules of the practice screen below WPF: the typed id and e-mail, and the country/language
    /// order and groups of the .sort files.
    /// </summary>
    public class ScreensTests
    {
        /// <summary>
        /// The view model without its constructor, which needs WPF's collection views; the id and
        /// e-mail setters use only the settings and translations.
        /// </summary>
        private static PracticeViewModel NewPracticeViewModel()
        {
            // GetUninitializedObject runs no constructor and no field initialiser, so every field
            // starts at its default.
            return (PracticeViewModel)FormatterServices.GetUninitializedObject(typeof(PracticeViewModel));
        }

        [Fact]
        public void PracticeIdIsCheckedWithTranslatedMessages()
        {
            string file = TestFiles.Write("lang.xml", "<Language>"
                + "<Text Key=\"ErrorPracticeInvalidId\">not a number</Text>"
                + "<Text Key=\"ErrorCustomerIdConstraint\">{0} to {1} digits ({2})</Text>"
                + "<Text Key=\"Yes\">yes</Text></Language>");
            // Loaded keys give their texts. A key with no text, such as ErrorPositiveIdConstraint,
            // comes back as the key itself, as the zero case shows.
            ConfigBase.Translation.Load(file);
            PracticeViewModel model = NewPracticeViewModel();

            model.Id = "42";
            Assert.Equal("not a number", Assert.Throws<Exception>(() => model.Id = "4a").Message);
            Assert.Equal("ErrorPositiveIdConstraint", Assert.Throws<Exception>(() => model.Id = "0").Message);
            // Ten digits break the length rule. The constraint text is filled with 1, 9 and the
            // translation of Yes.
            Assert.Equal("1 to 9 digits (yes)", Assert.Throws<Exception>(() => model.Id = "1234567890").Message);
        }

        [Fact]
        public void RequiredEmailTakesAnAddressOrTheKeyword()
        {
            Config.ApplicationSettings.PracticeRequireEmail = true;
            Config.ApplicationSettings.AcceptKeywordAsValidEmail = "none";
            try
            {
                PracticeViewModel model = NewPracticeViewModel();
                model.Email = "a.b@x-y.de";
                // The keyword check ignores case: the setting none accepts NONE, and the value is
                // stored as typed.
                model.Email = "NONE";
                // An underscore in the domain is refused with the untranslated key, and the
                // refused value does not replace the stored one.
                Assert.Equal("InvalidMailInput", Assert.Throws<Exception>(() => model.Email = "a@b_c").Message);
                Assert.Equal("NONE", model.Email);
            }
            finally
            {
                // These settings are static and shared by all tests, so they are restored even
                // when an assert fails.
                Config.ApplicationSettings.PracticeRequireEmail = false;
                Config.ApplicationSettings.AcceptKeywordAsValidEmail = null;
            }
        }

        [Fact]
        public void SortFileOrdersAndGroupsCountries()
        {
            // Lines starting with # are comments, and each bracketed header starts a group of the
            // codes below it. The empty Others group gets unlisted countries.
            string file = TestFiles.Write("country.sort", "# comment\n[Frequent]\nDE\nat\n[Alpine]\nAT\nCH\n[Others]\n");
            var countries = new List<Country> { new Country("FR"), new Country("CH"), new Country("AT"), new Country("DE"), new Country("BE") };

            countries.Sort(new CountryCustomSort(file).Compare);

            // Listed codes come first in file order, matched regardless of case, so at and AT both
            // refer to the same country. FR and BE are unlisted, so only the first three places
            // are checked.
            Assert.Equal(new[] { "DE", "AT", "CH" }, countries.Take(3).Select(c => c.ShortName));
            var sortFile = new CountryLanguageSortFile(file);
            // AT lies in both groups because its lower-case entry under Frequent matches as well.
            Assert.Equal(new[] { "Frequent", "Alpine" }, sortFile.GroupsOf("AT"));
            Assert.Equal(new[] { "Others" }, sortFile.GroupsOf("FR"));
        }
    }
}
