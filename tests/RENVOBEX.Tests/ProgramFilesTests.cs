/*
 * Checks shipped program files and the name generator against what the code needs. The language
 * test matches each translation XML file against the literal GetTranslation calls found in the
 * project's C# sources. The generator test checks that names fit relay nickname rules.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using RandomNameGenerator;
using Xunit;

namespace RENVOBEX.Tests
{
    public class ProgramFilesTests
    {
        static string Source
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(System.AppContext.BaseDirectory);
                // Climbs until a folder holding RENVOBEX.sln turns up, so tests must run from a
                // build output below the solution folder.
                while (!File.Exists(Path.Combine(dir.FullName, "RENVOBEX.sln")))
                {
                    dir = dir.Parent;
                }
                return Path.Combine(dir.FullName, "RENVOBEX");
            }
        }

        [Theory]
        [InlineData("English")]
        [InlineData("Russian")]
        [InlineData("Italian")]
        [InlineData("Arabic")]
        public void LanguageFileHoldsEveryStringTheCodeAsksFor(string language)
        {
            XmlDocument file = new XmlDocument();
            file.Load(Path.Combine(Source, "lang", language + ".xml"));
            // Walked as GetTranslation walks it: every section and string has a name.
            HashSet<string> present = new HashSet<string>();
            foreach (XmlNode section in file.DocumentElement.ChildNodes)
            {
                foreach (XmlNode entry in section.ChildNodes)
                {
                    present.Add(section.Attributes["name"].Value + "|" + entry.Attributes["name"].Value);
                    Assert.False(string.IsNullOrWhiteSpace(entry.Attributes["value"].Value));
                }
            }

            Regex call = new Regex("GetTranslation\\(\"([^\"]+)\", \"([^\"]+)\"\\)");
            // The second quoted argument is the section and the first the string, so keys are
            // rebuilt as second|first. Only top-level .cs files are scanned, and only calls
            // written as two literals separated by exactly ", " are checked.
            List<string> asked = Directory.GetFiles(Source, "*.cs")
                .SelectMany(f => call.Matches(File.ReadAllText(f)).Cast<Match>())
                .Select(m => m.Groups[2].Value + "|" + m.Groups[1].Value)
                .Distinct().ToList();
            // Guards against the pattern matching nothing, which would let the next assertion pass
            // vacuously.
            Assert.True(asked.Count > 150);
            // Comparing with an empty array makes a failure list the missing keys.
            Assert.Equal(new string[0], asked.Where(key => !present.Contains(key)).ToArray());
        }

        [Fact]
        public void GeneratedNamesMakeValidRelayNicknames()
        {
            for (int minLength = 4; minLength < 8; minLength++)
            {
                MarkovNameGenerator generator = new MarkovNameGenerator(2, minLength);
                HashSet<string> names = new HashSet<string>();
                for (int i = 0; i < 50; i++)
                {
                    string name = generator.NextName;
                    Assert.True(name.Length >= minLength, name);
                    // Appending 99 reserves room for a two-digit suffix, so names must be at most
                    // 17 letters or digits to fit a 19-character nickname.
                    Assert.Matches("^[A-Za-z0-9]{1,19}$", name + "99");
                    // All fifty draws for each length must differ.
                    Assert.True(names.Add(name), name);
                }
            }
        }
    }
}
