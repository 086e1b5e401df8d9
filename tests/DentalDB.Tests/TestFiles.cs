using System.IO;

// The tests share the program's static settings (Config.ApplicationSettings): they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DentalDB.Tests
{
    /// <summary>
    /// Files of a test in a fresh temporary folder.
    /// </summary>
    internal static class TestFiles
    {
        public static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DentalDBTests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Write(string name, string content)
        {
            string file = Path.Combine(Folder(), name);
            File.WriteAllText(file, content);
            return file;
        }
    }
}
