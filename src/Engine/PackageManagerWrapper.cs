/*
 * Drives an external package manager process to report its version, pack a folder into a package
 * and add packages to a feed. Pack stages the source in a temporary folder laid out as a data
 * folder plus a control file, then runs the pack command. AddToFeed passes the feed folder and all
 * package files in one command. Every command goes through Run, which quotes each argument,
 * captures both output streams and returns the exit code. Execute turns a nonzero code or a start
 * failure into a logged error and false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NationalInstruments.PackageBuilder.Engine.Models;

namespace NationalInstruments.PackageBuilder.Engine
{
    public interface IPackageManagerWrapper<in TPackage, in TFeed>
    {
        string GetVersion();
        bool Pack(TPackage package, string sourceDirectory, string outputDirectory);
        bool AddToFeed(TFeed feed, string feedDirectory, IEnumerable<string> packageFiles);
    }

    /// <summary>Runs the package manager, a program found on PATH.</summary>
    public sealed class PackageManagerWrapper : IPackageManagerWrapper<IPackage, IFeed>
    {
        private const string PackageManagerExeName = "package-manager";
        private readonly IFileSystemAccessor _fileSystemAccessor;
        private readonly ILogger _logger;

        public PackageManagerWrapper(IFileSystemAccessor fileSystemAccessor, ILogger logger)
        {
            _fileSystemAccessor = fileSystemAccessor;
            _logger = logger;
        }

        public string GetVersion()
        {
            try
            {
                // Exit code 0 gives the trimmed output and any other code gives "unknown". A
                // process that cannot start gives "not found" instead of an exception.
                return Run(out var output, "--version") == 0 ? output.Trim() : "unknown";
            }
            catch (Win32Exception)
            {
                return "not found";
            }
        }

        public bool Pack(IPackage package, string sourceDirectory, string outputDirectory)
        {
            // A fresh GUID-named folder under the temp path, so no two packs share a staging
            // folder.
            var stagingDirectory = _fileSystemAccessor.PathCombine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                _fileSystemAccessor.CopyDirectory(sourceDirectory, _fileSystemAccessor.PathCombine(stagingDirectory, "data"));
                // The control file carries the name and version with \n line endings on every
                // platform.
                _fileSystemAccessor.WriteAllText(_fileSystemAccessor.PathCombine(stagingDirectory, "control"), $"Package: {package.Name}\nVersion: {package.Version}\n");
                return Execute(Operation.Build, "pack", stagingDirectory, outputDirectory);
            }
            finally
            {
                // The staging folder is removed whether packing succeeds, fails or throws.
                _fileSystemAccessor.DeleteDirectory(stagingDirectory);
            }
        }

        /// <summary>
        /// For feed folder F and files a.pkg and b.pkg, the command becomes "feed-add-pkg" "F"
        /// "a.pkg" "b.pkg".
        /// </summary>
        public bool AddToFeed(IFeed feed, string feedDirectory, IEnumerable<string> packageFiles) =>
            Execute(Operation.Deploy, new[] { "feed-add-pkg", feedDirectory }.Concat(packageFiles).ToArray());

        private bool Execute(Operation operation, params string[] arguments)
        {
            try
            {
                if (Run(out var output, arguments) == 0)
                {
                    return true;
                }
                // arguments[0] is the subcommand, so the error reads "package-manager pack
                // failed:" followed by the combined output.
                _logger.Error($"{PackageManagerExeName} {arguments[0]} failed:{Environment.NewLine}{output}", operation, Duration.End);
            }
            catch (Win32Exception e)
            {
                // Process.Start throws Win32Exception when the program cannot be found or started.
                _logger.Error($"The package manager '{PackageManagerExeName}' could not be started. Is it on PATH?", operation, Duration.End, e);
            }
            return false;
        }

        private static int Run(out string output, params string[] arguments)
        {
            // Each argument is wrapped in double quotes and joined with spaces, so a path
            // containing spaces stays one argument.
            var startInfo = new ProcessStartInfo(PackageManagerExeName, string.Join(" ", arguments.Select(a => $"\"{a}\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                // Standard error is read in the background while standard output is read to the
                // end, so neither pipe can fill and stall the child. The output is stdout followed
                // by stderr.
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
