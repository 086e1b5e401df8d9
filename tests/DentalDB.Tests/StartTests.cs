/*
 * Checks command line parsing. Switch names match in any case, and values follow an equals sign.
 * The import lookup also reports through its out flag whether the AndLoad form was used.
 */
using Xunit;

namespace DentalDB.Tests
{
    public class StartTests
    {
        [Fact]
        public void CommandLineSwitchesAreFoundInAnyCase()
        {
            var args = new[] { "/recreatedatabase", "/StartUpProjectId=42", "/ForceDentalProjectImportAndLoad=C:\\jobs\\a.dentalProject" };
            bool load;

            Assert.True(CommandLineOptions.HasSwitch(args, "/RecreateDatabase"));
            Assert.False(CommandLineOptions.HasSwitch(args, "/CheckWorkParamsDBForValidity"));
            Assert.Equal("42", CommandLineOptions.GetStartupProjectId(args));
            Assert.Equal("C:\\jobs\\a.dentalProject", CommandLineOptions.GetDentalProjectToImport(args, out load));
            Assert.True(load);

            Assert.Equal("b.dentalProject", CommandLineOptions.GetDentalProjectToImport(new[] { "/forcedentalprojectimport=b.dentalProject" }, out load));
            Assert.False(load);
        }

        [Fact]
        public void MissingOrEmptyValuesGiveNothing()
        {
            bool load;
            // A value containing a space gives an empty string. The import lookup gives null for
            // an empty value or for no arguments.
            Assert.Equal(string.Empty, CommandLineOptions.GetStartupProjectId(new[] { "/StartUpProjectId=1 2", "/other" }));
            Assert.Null(CommandLineOptions.GetDentalProjectToImport(new[] { "/ForceDentalProjectImportAndLoad=" }, out load));
            Assert.Null(CommandLineOptions.GetDentalProjectToImport(new string[0], out load));
        }
    }
}
