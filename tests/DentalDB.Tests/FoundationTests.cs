/*
 * Checks small helpers: translation lookup with its fallbacks, bridge ends by jaw, tooth indexes,
 * week starts under a given culture, and a log appender whose lock creates its file only once it
 * writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using DentalConfig;
using DentalDB.Converters;
using DentalDB.Utils;
using DentalDB.ViewModels;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using Xunit;

namespace DentalDB.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void TranslationFallsBackToTheKeyOrTheGivenText()
        {
            // With no text loaded for the key, the lookup returns the key itself; the converter
            // instead falls back to its own text for a null item.
            Assert.Equal("DentalDB.UI.Global.NewEntry", ConfigBase.Translation["DentalDB.UI.Global.NewEntry"]);
            Assert.Equal("New entry", ObjectStateAdministrationConverter.Convert(null));

            // Translation is static; after this load the converter's text for a non-null item
            // comes from the file.
            ConfigBase.Translation.Load(TestFiles.Write("german.xml", "<Language><Text Key=\"DentalDB.UI.Global.Edit\">Bearbeiten</Text></Language>"));

            Assert.Equal("Bearbeiten", ObjectStateAdministrationConverter.Convert(new object()));
        }

        [Fact]
        public void BridgeEndsFollowTheJaw()
        {
            var upper = new BridgeInfo(new[] { "13", "12", "11" }, true, 3, "");
            var lower = new BridgeInfo(new[] { "43", "42", "41" }, false, 3, "");

            // For the upper jaw the ends keep the given order; for the lower jaw they come out
            // reversed, so given 43, 42, 41 the first is 41 and the last 43.
            Assert.Equal("13", upper.FirstToothID);
            Assert.Equal("11", upper.LastToothID);
            Assert.Equal("41", lower.FirstToothID);
            Assert.Equal("43", lower.LastToothID);
            Assert.Equal(15, TeethNumberingHelper.IndexOfTooth("38"));
            Assert.Equal(-1, TeethNumberingHelper.IndexOfTooth("51"));
        }

        [Fact]
        public void WeekStartsFollowTheCulture()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            try
            {
                // German culture starts the week on Monday, so the Sunday afternoon maps to the
                // Monday six days earlier at midnight, and the last week starts seven days before
                // that. The culture is restored in finally so it does not carry over to later code
                // on this thread.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var sunday = new DateTime(2026, 12, 13, 15, 0, 0);

                Assert.Equal(new DateTime(2026, 12, 7), sunday.FirstDayOfTheWeek());
                Assert.Equal(new DateTime(2026, 11, 30), sunday.FirstDayOfTheLastWeek());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void DelayedLockOpensNoFileWhileTheAppenderIsOff()
        {
            string file = Path.Combine(TestFiles.Folder(), "import.log");
            // With Threshold Off, activating must not create the file. Clearing the threshold and
            // activating again lets the append create it, and Close lets go of it before it is
            // read.
            var appender = new FileAppender { File = file, LockingModel = new DelayedLock(), Layout = new PatternLayout("%message%newline"), Threshold = Level.Off };
            appender.ActivateOptions();
            Assert.False(File.Exists(file));

            appender.Threshold = null;
            appender.ActivateOptions();
            appender.DoAppend(new LoggingEvent(new LoggingEventData { Message = "imported", Level = Level.Info, TimeStampUtc = DateTime.UtcNow }));
            appender.Close();
            Assert.Contains("imported", File.ReadAllText(file));
        }
    }
}
