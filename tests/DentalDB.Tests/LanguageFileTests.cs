using System;
using System.IO;
using System.Text.RegularExpressions;
using DentalConfig;
using Xunit;

namespace DentalDB.Tests
{
    /// <summary>
    /// The shipped English language file (languages\english.xml beside the program).
    /// </summary>
    public class LanguageFileTests
    {
        private static readonly Regex FormatCall = new Regex("StringFormat(?:InvariantCulture)?\\(\\s*\"([^\"]+)\"");

        /// <summary>
        /// A message of the material configuration switch comes out in English with its values, and
        /// every text formatted by StringFormat takes the arguments that each call in src passes
        /// (a placeholder beyond them throws a FormatException when the message is shown).
        /// </summary>
        [Fact]
        public void TextsAreFormattedWithTheArgumentsOfEveryCall()
        {
            var translation = new Translation();
            translation.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "languages", "english.xml"));

            Assert.Equal("Tooth 11: material Zirconia replaced by Emax.",
                translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.MaterialReplaced", "11", "Zirconia", "Emax"));

            int calls = 0;
            foreach (string file in Directory.GetFiles(Path.Combine(SourceRoot(), "src"), "*.cs", SearchOption.AllDirectories))
            {
                string code = File.ReadAllText(file);
                foreach (Match call in FormatCall.Matches(code))
                {
                    string key = call.Groups[1].Value;
                    int arguments = CountArguments(code, call.Index + call.Length);
                    Exception error = Record.Exception(() => string.Format(translation[key], new object[arguments]));
                    Assert.True(error == null, key + " in " + Path.GetFileName(file) + " with " + arguments + " arguments");
                    calls++;
                }
            }
            Assert.True(calls > 100);
        }

        private static string SourceRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "src", "DentalDB.csproj")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }

        /// <summary>
        /// The arguments after the key: the commas at the call's own depth up to its closing parenthesis.
        /// </summary>
        private static int CountArguments(string code, int start)
        {
            int depth = 0;
            int count = 0;
            for (int i = start; i < code.Length; i++)
            {
                char c = code[i];
                if (c == '"' || c == '\'')
                {
                    for (i++; code[i] != c; i++)
                    {
                        if (code[i] == '\\')
                        {
                            i++;
                        }
                    }
                }
                else if (c == '(' || c == '[' || c == '{')
                {
                    depth++;
                }
                else if (c == ')' || c == ']' || c == '}')
                {
                    if (depth-- == 0)
                    {
                        return count;
                    }
                }
                else if (c == ',' && depth == 0)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
