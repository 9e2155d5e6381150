/*
 * Gives each test a temporary folder holding a two-group solution and its payload. It runs the
 * program or shell commands there under Mono, with PATH, the data folder and the registry location
 * pointed into that folder. Run returns the exit code together with standard output followed by
 * standard error. Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace NationalInstruments.PackageBuilder.Tests
{
    /// <summary>A temporary folder with a solution and its payload, where each test runs JalleVio under Mono as a user does.</summary>
    public class Workspace : IDisposable
    {
        public const string SolutionXml = @"<Solution>
  <DistributionGroup Name=""tools"" OutputDirectory=""out/tools"">
    <Package Name=""hello"" Version=""1.2.3"" AutoIncrementVersion=""Build"" Source=""payload/hello"" />
    <Package Name=""world"" Version=""2.0.0"" Source=""payload/world"" />
  </DistributionGroup>
  <DistributionGroup Name=""docs"" OutputDirectory=""out/docs"">
    <Package Name=""manual"" Version=""0.1.0"" Source=""payload/world"" />
  </DistributionGroup>
  <Feed Name=""main"" Path=""feed"" DistributionGroup=""tools"" />
</Solution>";

        // CodeBase, as xunit runs a shadow copy.
        public static readonly string Exe = new Uri(typeof(CommandLineApp.CommandLineApp).Assembly.CodeBase).LocalPath;
        /// <summary>
        /// Exe + "/../" drops the file name, so stubs lies five folders above the executable's
        /// folder.
        /// </summary>
        public static readonly string Stubs = System.IO.Path.GetFullPath(Exe + "/../../../../../../stubs");
        /// <summary>
        /// xunit builds a new instance per test, so each test gets its own GUID-named folder.
        /// </summary>
        public readonly string Folder = Directory.CreateDirectory(System.IO.Path.GetTempPath() + Guid.NewGuid()).FullName;
        /// <summary>
        /// Stubs comes first so its package-manager shadows any other. Tests may change this before
        /// calling Run.
        /// </summary>
        public string PathVariable = Stubs + ":" + Environment.GetEnvironmentVariable("PATH");
        public string Program = Exe;
        public const string Banner = "Package Builder\nInitialization starting...\n";

        public Workspace()
        {
            Write("s.pbs", SolutionXml);
            Write("payload/hello/bin/hello", "echo hello");
            Write("payload/world/world.txt", "world");
        }

        public string Path(string relativePath) => System.IO.Path.Combine(Folder, relativePath);

        public string Read(string relativePath) => File.ReadAllText(Path(relativePath));

        public void Write(string relativePath, string contents)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path(relativePath)));
            File.WriteAllText(Path(relativePath), contents);
        }

        public Process Start(string fileName, params string[] arguments)
        {
            // Each argument is wrapped in double quotes and the results are joined with spaces, so
            // an argument may contain spaces.
            var startInfo = new ProcessStartInfo(fileName, string.Join(" ", arguments.Select(a => $"\"{a}\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Folder
            };
            startInfo.EnvironmentVariables["PATH"] = PathVariable;
            startInfo.EnvironmentVariables["XDG_DATA_HOME"] = Path("data");
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path("registry");
            return Process.Start(startInfo);
        }

        public (int ExitCode, string Output) Run(params string[] arguments)
        {
            using (var process = Start("mono", new[] { Program }.Concat(arguments).ToArray()))
            {
                // Standard error is drained in the background while standard output is read, so
                // neither pipe can fill and stall the child. The two outputs are joined in that
                // order, not interleaved.
                var errors = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd() + errors.Result;
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>
        /// Returns the command's standard output once the stream closes.
        /// </summary>
        public string Shell(string command) => Start("sh", "-c", command).StandardOutput.ReadToEnd();

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
