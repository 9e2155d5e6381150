/*
 * Runs the program end to end against the workspace solution to check package builds, feed
 * indexing, cleaning and cancellation. Each test may first edit the solution, then runs the
 * executable and inspects the files it leaves. Exit code 0 means success and 3 means a failed
 * build or feed step. Package files are named name_version.pkg inside their group's output
 * directory.
 */
using System.IO;
using Xunit;

namespace NationalInstruments.PackageBuilder.Tests
{
    public class BuilderTests : Workspace
    {
        [Fact]
        public void BuildPackagesWritesOnePackageFilePerPackage()
        {
            Assert.Equal(0, Run("-o=s.pbs", "-b=packages").ExitCode);
            Assert.True(File.Exists(Path("out/docs/manual_0.1.0.pkg")) && File.Exists(Path("out/tools/world_2.0.0.pkg")));
            // hello starts at 1.2.3 with build auto-increment, so its package is 1.2.4. The shell
            // command prints the control file from control.tar.gz and then lists the entries of
            // data.tar.gz.
            Assert.Equal("Package: hello\nVersion: 1.2.4\n./\n./bin/\n./bin/hello\n",
                         Shell("cd out/tools && ar p hello_1.2.4.pkg control.tar.gz | tar xzO && ar p hello_1.2.4.pkg data.tar.gz | tar tz"));
        }

        [Fact]
        public void AMissingSourceFailsOnlyItsPackage()
        {
            Write("s.pbs", SolutionXml.Replace("payload/hello", "payload/missing"));
            var (exitCode, output) = Run("-o=s.pbs", "-b=packages", "--save");
            Assert.Equal(3, exitCode);
            Assert.Contains("Build failed: Could not find a part of the path", output);
            // The failed package still has its raised version saved, and the other packages are
            // still built.
            Assert.Contains("Version=\"1.2.4\" AutoIncrementVersion=\"Build\" BuildStatus=\"Failed\"", Read("s.pbs"));
            Assert.True(File.Exists(Path("out/tools/world_2.0.0.pkg")));
        }

        [Fact]
        public void DeployFeedsIndexesTheGroupsPackages()
        {
            Run("-o=s.pbs", "-b=packages");
            Assert.Equal(0, Run("-o=s.pbs", "-b=feeds").ExitCode);
            // Only the tools group backs feed main, so manual from docs is absent. Entries are
            // separated by a blank line.
            Assert.Equal("Package: hello\nVersion: 1.2.4\nFilename: hello_1.2.4.pkg\n\nPackage: world\nVersion: 2.0.0\nFilename: world_2.0.0.pkg\n\n",
                         Read("feed/Packages"));
        }

        [Fact]
        public void FeedsWithoutAGroupOrBuiltPackagesFail()
        {
            // The extra feed goes before main. Both problems are reported in one run: the unknown
            // group, and the unbuilt tools group, since nothing was built first.
            Write("s.pbs", SolutionXml.Replace("<Feed", "<Feed Name=\"x\" Path=\"x\" DistributionGroup=\"nosuch\" /><Feed"));
            var (exitCode, output) = Run("-o=s.pbs", "-b=feeds");
            Assert.Equal(3, exitCode);
            Assert.Contains("The feed x names the distribution group 'nosuch', which is not in the solution", output);
            Assert.Contains("The distribution group tools of feed main has no built packages", output);
        }

        [Fact]
        public void BuildSolutionBuildsPackagesThenFeeds()
        {
            Assert.Equal(0, Run("-o=s.pbs", "-b=solution").ExitCode);
            Assert.Contains("Filename: hello_1.2.4.pkg", Read("feed/Packages"));
        }

        [Fact]
        public void CleansRemoveOutputFeedsOrBothAndRunBeforeBuilds()
        {
            Assert.Equal(0, Run("-o=s.pbs", "-c=solution").ExitCode);
            Run("-o=s.pbs", "-b=solution");
            Assert.Equal(0, Run("-o=s.pbs", "-c=feeds").ExitCode);
            Assert.False(Directory.Exists(Path("feed")));
            Run("-o=s.pbs", "-b=feeds");
            Assert.Equal(0, Run("-o=s.pbs", "-c=packages").ExitCode);
            Assert.Empty(Directory.GetFileSystemEntries(Path("out")));
            Assert.True(Directory.Exists(Path("feed")));
            // Build is named before clean, yet the clean still runs first: the feed is gone while
            // the freshly built package remains.
            Assert.Equal(0, Run("-o=s.pbs", "-b=packages", "-c=solution").ExitCode);
            Assert.False(Directory.Exists(Path("feed")));
            Assert.True(File.Exists(Path("out/tools/hello_1.2.4.pkg")));
        }

        [Fact]
        public void AMissingPackageManagerFailsTheBuild()
        {
            // PathVariable begins with Stubs and a colon, so this drops the stub folder and the
            // package-manager stub can no longer be found.
            PathVariable = PathVariable.Substring(Stubs.Length + 1);
            var (exitCode, output) = Run("-o=s.pbs", "-b=packages");
            Assert.Equal(3, exitCode);
            Assert.Contains("The package manager 'package-manager' could not be started. Is it on PATH?", output);
        }

        [Fact]
        public void CtrlCStopsTheBuildBeforeTheNextPackageAndSkipsTheSave()
        {
            // The wrapper sleeps two seconds on pack and then runs the stub. Being first on PATH,
            // it shadows the stub and leaves time to send Ctrl+C mid-build.
            Write("slow/package-manager", $"#!/bin/sh\n[ $1 = pack ] && sleep 2\nexec '{Stubs}/package-manager' \"$@\"\n");
            Shell("chmod +x slow/package-manager");
            PathVariable = Path("slow") + ":" + PathVariable;
            // script gives JalleVio a terminal, where Mono turns Ctrl+C into Console.CancelKeyPress.
            using (var script = Start("script", "-qfec", $"exec env TERM=xterm mono {Exe} -o=s.pbs -b=packages --save", "/dev/null"))
            {
                while (!script.StandardOutput.ReadLine().Contains("Building package hello")) { }
                // '\x03' is the Ctrl+C character. The loop above blocks until hello's build has
                // started.
                script.StandardInput.Write('\x03');
                script.StandardInput.Flush();
                Assert.Contains("Build cancelled", script.StandardOutput.ReadToEnd());
                script.WaitForExit();
                Assert.Equal(3, script.ExitCode);
            }
            // docs is built after tools, so its output never appears, and --save leaves the
            // solution file untouched.
            Assert.False(Directory.Exists(Path("out/docs")));
            Assert.Equal(SolutionXml, Read("s.pbs"));
        }
    }
}
