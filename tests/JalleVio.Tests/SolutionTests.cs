/*
 * Covers opening and saving solutions: failed opens, the attributes written on save, a save that
 * cannot write, and the exported schema. Exit code 5 marks a solution that could not be opened or
 * was never given.
 */
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using NationalInstruments.PackageBuilder.Engine;
using Xunit;

namespace NationalInstruments.PackageBuilder.Tests
{
    public class SolutionTests : Workspace
    {
        [Fact]
        public void OpenAnnouncesTheSolution() =>
            Assert.Equal((0, $"{Banner}Opened the solution {Path("s.pbs")}\n"), Run("--open", "s.pbs"));

        [Fact]
        public void ASolutionThatCantBeOpenedStopsTheRun()
        {
            var (exitCode, output) = Run("-o=missing.pbs", "-b=packages");
            Assert.Equal(5, exitCode);
            Assert.Contains("The solution missing.pbs could not be opened: Could not find file", output);
            (exitCode, output) = Run("-o=payload/world/world.txt", "-b=packages");
            Assert.Equal(5, exitCode);
            // A file that is not XML fails with the same exit code as a missing one.
            Assert.Contains("could not be opened: Data at the root level is invalid", output);
            Assert.False(Directory.Exists(Path("out")));
            Assert.Equal((5, Banner + "Error: No solution opened upon which to perform an action\n"),
                         Run("--hide-details", "-b=packages"));
        }

        [Fact]
        public void SaveWritesRaisedVersionsAndBuildStatuses()
        {
            Assert.Equal(0, Run("-o=s.pbs", "-b=packages", "--save").ExitCode);
            // Saving raises hello to 1.2.4 and marks it Built. world and manual, whose versions
            // both end in 0, gain AutoIncrementVersion="None" and BuildStatus="Built".
            var expected = SolutionXml.Replace("1.2.3\" AutoIncrementVersion=\"Build\"", "1.2.4\" AutoIncrementVersion=\"Build\" BuildStatus=\"Built\"")
                                      .Replace("0\" Source", "0\" AutoIncrementVersion=\"None\" BuildStatus=\"Built\" Source");
            Assert.True(XNode.DeepEquals(XElement.Parse(expected), XElement.Load(Path("s.pbs"))));
            // With no package set to Build, the save still runs but reports that it has nothing
            // auto-incremented to write.
            Write("s.pbs", SolutionXml.Replace("Build\"", "None\""));
            Assert.Equal((0, Banner + "Opened the solution " + Path("s.pbs") + "\nSaved the solution " + Path("s.pbs")
                             + "\nThe solution has no auto-incremented package versions to save\n"), Run("-o=s.pbs", "--save"));
        }

        [Fact]
        public async Task SaveFailsWhenTheSolutionCantBeWritten()
        {
            var solutionProvider = new SolutionProvider(new SolutionXmlSerializationService(new FileSystemAccessor()), new Logger());
            Assert.True((await solutionProvider.TryLoadSolutionAsync(Path("s.pbs"), false)).ToBoolean());
            File.Delete(Path("s.pbs"));
            // After a good load, a folder at the solution's path makes the write fail.
            Directory.CreateDirectory(Path("s.pbs"));
            Assert.False(solutionProvider.TrySaveSolution(out _, out var exception));
            Assert.True(exception.IO());
        }

        [Fact]
        public void ExportedSchemaValidatesASavedSolution()
        {
            // An empty schema path exports nothing, leaving s.pbs as the only file in the folder.
            Assert.Equal(0, Run("--export-schema=", "-o=s.pbs").ExitCode);
            Assert.Single(Directory.GetFiles(Folder));
            Assert.Equal(0, Run("--export-schema=s.xsd", "-o=s.pbs", "-b=packages", "--save").ExitCode);
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            Assert.True(settings.Schemas.Add(null, Path("s.xsd")).Elements.Contains(new XmlQualifiedName("Solution")));
            using (var reader = XmlReader.Create(Path("s.pbs"), settings))
            {
                // With no validation handler set, the reader throws on the first schema error, so
                // reading to the end is itself the assertion.
                while (reader.Read()) { }
            }
        }
    }
}
