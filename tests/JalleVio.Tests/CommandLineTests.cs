/*
 * Checks the command line through real runs: help and version output, rejected arguments, error
 * detail, the run log, file-extension registration and options added by plugins. Exit code 2 marks
 * a parse error, 4 an invalid target or a failed registration, and 1 a log that cannot be opened.
 * Every output begins with Banner.
 */
using System.CodeDom.Compiler;
using System.IO;
using System.Xml.Linq;
using Microsoft.CSharp;
using Xunit;

namespace NationalInstruments.PackageBuilder.Tests
{
    public class CommandLineTests : Workspace
    {
        [Fact]
        public void HelpListsEveryOption()
        {
            var (exitCode, output) = Run("-?");
            Assert.Equal(0, exitCode);
            // The pattern fixes the order of the help lines as well as their forms.
            Assert.Matches("-o, --open=VALUE.*\n.*-b, --build=VALUE.*\n.*-c, --clean=VALUE.*\n.*--save.*\n.*--export-schema=VALUE.*\n"
                           + ".*--register.*\n.*--unregister.*\n.*--hide-details.*\n.*-h, -\\?, --help.*\n.*-v, --version", output);
        }

        [Fact]
        public void VersionShowsTheProgramsVersion() =>
            Assert.Equal((0, $"{Banner}JalleVio {typeof(CommandLineApp.CommandLineApp).Assembly.GetName().Version}\n"), Run("--version"));

        [Fact]
        public void BadCommandLinesAreRejected()
        {
            Assert.Equal((2, $"{Banner}Unknown option: --bogus (--help lists the options)\n"), Run("--bogus"));
            // --open needs a value and none follows, so parsing fails before --help can run.
            Assert.Equal((2, $"{Banner}Missing value for option --open (--help lists the options)\n"), Run("--help", "--open"));
            // -c takes nonsense as its value from the next argument. The solution is opened before
            // the clean target is rejected.
            Assert.Equal((4, $"{Banner}Opened the solution {Path("s.pbs")}\nError: Invalid clean target\n"),
                         Run("-o=s.pbs", "--hide-details", "-c", "nonsense", "-b=packages"));
        }

        [Fact]
        public void HideDetailsShowsErrorsWithoutTheirExceptions()
        {
            // Without --hide-details, the message is followed by the exception type and its stack
            // trace.
            Assert.Contains("Error: Invalid build target\nNationalInstruments.PackageBuilder.CommandLineApp.CliException: Invalid build target\n  at ",
                            Run("-b=nonsense").Output);
            Assert.Equal((4, $"{Banner}Error: Invalid build target\n"), Run("--hide-details", "-b=nonsense"));
        }

        [Fact]
        public void EachRunAppendsToTheInternalLogOrEndsWhenItCantBeOpened()
        {
            Run("--version");
            Run("--hide-details", "-o=missing.pbs");
            // XDG_DATA_HOME points to data. Each run adds a start line with the package manager
            // version, then its arguments, then any error with its exception type.
            Assert.Matches("started, package manager version: 1.0.0\n.* CLI arguments\n--version\n(.|\n)*started(.|\n)*-o=missing.pbs\n(.|\n)*"
                           + "Error \\[Solution Start\\] The solution missing.pbs could not be opened: Could not find file .*\nSystem.IO.FileNotFoundException",
                           Read("data/JalleVio/Logs/JalleVio.log"));
            Directory.Delete(Path("data"), true);
            // A file in place of the data folder keeps the log folder from being created, so the
            // run stops before building anything.
            Write("data", "a file where the log folder belongs");
            var (exitCode, output) = Run("-o=s.pbs", "-b=packages");
            Assert.Equal(1, exitCode);
            Assert.Contains("JalleVio.log could not be opened", output);
            Assert.False(Directory.Exists(Path("out")));
        }

        [Fact]
        public void RegisterAndUnregisterTheFileExtension()
        {
            // MONO_REGISTRY_PATH points Mono's registry here, and each key is a folder holding its
            // values in values.xml.
            var classes = Path("registry/LocalMachine/software/classes/");
            Assert.Equal(0, Run("--register").ExitCode);
            Assert.Equal("NationalInstruments.PackageBuilder.SolutionFile", XElement.Load(classes + ".pbs/values.xml").Value);
            Assert.Equal($"\"{System.IO.Path.GetDirectoryName(Exe)}/ObnenoEditor.exe\" -o=\"%1\"",
                         XElement.Load(classes + "nationalinstruments.packagebuilder.solutionfile/shell/open/command/values.xml").Value);
            Assert.Equal(0, Run("--unregister").ExitCode);
            Assert.Empty(Directory.GetFileSystemEntries(classes));
            Assert.Equal(0, Run("--unregister").ExitCode);
            Write("registry/LocalMachine/software/classes/.pbs", "not a key");
            // A file where the .pbs key belongs makes registration fail, and no build happens.
            Assert.Equal(4, Run("-o=s.pbs", "-b=packages", "--register").ExitCode);
            Assert.False(Directory.Exists(Path("out")));
        }

        [Fact]
        public void PluginOptionsAreListedAndRunTheirCallback()
        {
            Program = Path("app/JalleVio.exe");
            Directory.CreateDirectory(Path("app/Plugins"));
            File.Copy(Exe, Program);
            // Exe + "/../" resolves to the executable's folder, so Autofac is copied from there to
            // sit next to the copy.
            File.Copy(Exe + "/../Autofac.dll", Path("app/Autofac.dll"));
            var parameters = new CompilerParameters(new[] { "System.dll", "System.ComponentModel.Composition.dll", Program }, Path("app/Plugins/Greeter.dll"));
            // The plugin is compiled against the copied executable and exported as IPlugin. Its
            // "greet=" parameter takes a value, so help lists it as --greet=VALUE.
            Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(parameters, @"
                using NationalInstruments.PackageBuilder.Engine;
                [System.ComponentModel.Composition.Export(typeof(IPlugin))]
                public class Greeter : IPlugin {
                    public void GetCommandLineParameters(System.Collections.Generic.ICollection<CommandLineParameter> parameters) {
                        parameters.Add(new CommandLineParameter(""greet="", ""Greets VALUE"", value => System.Console.WriteLine(""Hello, "" + value)));
                    }
                }").Errors.HasErrors);
            Assert.Matches("--greet=VALUE +Greets VALUE", Run("--help").Output);
            Assert.Equal((0, $"{Banner}Hello, World\n"), Run("--greet=World"));
        }
    }
}
