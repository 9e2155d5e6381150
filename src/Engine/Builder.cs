/*
 * Builds packages, deploys them to feeds and cleans outputs for the loaded solution, running each
 * as a sequence of steps. Each public method turns its groups or feeds into bool-returning steps
 * and hands them to Run. Run executes the steps in order, logs caught failures and folds the
 * results into one ExitCode. Building a whole solution deploys feeds only if every package built.
 * Relative paths from the model are resolved against the folder of the solution's SaveLocation, so
 * a solution must be loaded in the shared ISolutionProvider before any step runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.PackageBuilder.Engine.Models;

namespace NationalInstruments.PackageBuilder.Engine
{
    public interface IBuilder
    {
        Task<ExitCode> BuildDistributionGroupsAsync(IEnumerable<IDistributionGroup> groups, CancellationToken cancellationToken);
        Task<ExitCode> DeployFeedsAsync(IEnumerable<IFeed> feeds, CancellationToken cancellationToken);
        Task<ExitCode> BuildSolutionAsync(IEnumerable<IDistributionGroup> groups, IEnumerable<IFeed> feeds, CancellationToken cancellationToken);
        Task<ExitCode> CleanDistributionGroupsAndFeedsAsync(IEnumerable<IDistributionGroup> groups, IEnumerable<IFeed> feeds, CancellationToken cancellationToken);
    }

    /// <summary>Builds, deploys and cleans the open solution's packages and feeds. Paths are relative to the solution file's folder.</summary>
    public sealed class Builder : IBuilder
    {
        private readonly ISolutionProvider _solutionProvider;
        private readonly IPackageManagerWrapper<IPackage, IFeed> _packageManagerWrapper;
        private readonly IFileSystemAccessor _fileSystemAccessor;
        private readonly ILogger _logger;

        public Builder(ISolutionProvider solutionProvider, IPackageManagerWrapper<IPackage, IFeed> packageManagerWrapper,
                       IFileSystemAccessor fileSystemAccessor, ILogger logger)
        {
            _solutionProvider = solutionProvider;
            _packageManagerWrapper = packageManagerWrapper;
            _fileSystemAccessor = fileSystemAccessor;
            _logger = logger;
        }

        /// <summary>
        /// There is one step per package, in group order and then package order, and a group with
        /// no packages adds none. The steps are lazy, so nothing is built until Run enumerates
        /// them.
        /// </summary>
        public Task<ExitCode> BuildDistributionGroupsAsync(IEnumerable<IDistributionGroup> groups, CancellationToken cancellationToken) =>
            Run(Operation.Build, cancellationToken, groups.SelectMany(group => group.Distributions.Select(package => new Func<bool>(() => Build(group, package)))));

        public Task<ExitCode> DeployFeedsAsync(IEnumerable<IFeed> feeds, CancellationToken cancellationToken) =>
            Run(Operation.Deploy, cancellationToken, feeds.Select(feed => new Func<bool>(() => Deploy(feed))));

        /// <summary>
        /// Feeds are deployed only when the build result is Success; otherwise the build's ExitCode
        /// is returned and no feed is touched. Both calls finish synchronously because Run returns
        /// a completed task.
        /// </summary>
        public async Task<ExitCode> BuildSolutionAsync(IEnumerable<IDistributionGroup> groups, IEnumerable<IFeed> feeds, CancellationToken cancellationToken)
        {
            var exitCode = await BuildDistributionGroupsAsync(groups, cancellationToken);
            return exitCode.ToBoolean() ? await DeployFeedsAsync(feeds, cancellationToken) : exitCode;
        }

        /// <summary>
        /// Group steps come first and are followed by one step per feed path.
        /// </summary>
        public Task<ExitCode> CleanDistributionGroupsAndFeedsAsync(IEnumerable<IDistributionGroup> groups, IEnumerable<IFeed> feeds,
                                                                   CancellationToken cancellationToken) =>
            Run(Operation.Clean, cancellationToken, groups.Select(group => new Func<bool>(() => Clean(group)))
                                                          .Concat(feeds.Select(feed => new Func<bool>(() => Clean(feed.Path)))));

        /// <summary>Runs every step, also after one failed, until cancelled. Success only when every step succeeded.</summary>
        private Task<ExitCode> Run(Operation operation, CancellationToken cancellationToken, IEnumerable<Func<bool>> steps)
        {
            // Starts at Success and can only move to Error: a failed step sets Error, and later
            // successes keep it. Example: steps returning true, false, true give Error, but all
            // three still run.
            var exitCode = ExitCode.Success;
            foreach (var step in steps)
            {
                // Checked before each step, so a step already running is not interrupted.
                // Cancellation returns Error at once, whatever the earlier steps returned.
                if (cancellationToken.IsCancellationRequested)
                {
                    _logger.Error($"{operation} cancelled", operation, Duration.End);
                    return Task.FromResult(ExitCode.Error);
                }
                try
                {
                    exitCode = step() ? exitCode : ExitCode.Error;
                }
                catch (Exception e) when (e.IO() || e is ArgumentException || e is FormatException)
                {
                    // Only IO, access, argument and format exceptions are caught here, such as
                    // Version.Parse rejecting a package version. Any other exception leaves Run
                    // and the remaining steps do not run.
                    _logger.Error($"{operation} failed: {e.Message}", operation, Duration.End, e);
                    exitCode = ExitCode.Error;
                }
            }
            return Task.FromResult(exitCode);
        }

        private bool Build(IDistributionGroup group, IPackage package)
        {
            package.BuildStatus = BuildStatus.Failed;
            if (package.AutoIncrementVersion != AutoIncrementVersion.None)
            {
                var version = Version.Parse(package.Version);
                package.Version = new Version(version.Major, version.Minor, version.Build + 1).ToString();
            }
            _logger.Info($"Building package {package.Name} {package.Version}", Operation.Build, Duration.Start);
            // The source and output folders are resolved against the solution folder before they
            // reach the package manager.
            var built = _packageManagerWrapper.Pack(package, FullPath(package.Source), FullPath(group.OutputDirectory));
            package.BuildStatus = built ? BuildStatus.Built : BuildStatus.Failed;
            return built;
        }

        private bool Deploy(IFeed feed)
        {
            // The group is chosen by an exact, case-sensitive name match, and the first match
            // wins.
            var group = _solutionProvider.Solution.DistributionGroups.FirstOrDefault(g => g.Name == feed.DistributionGroup);
            if (group == null)
            {
                _logger.Error($"The feed {feed.Name} names the distribution group '{feed.DistributionGroup}', which is not in the solution",
                              Operation.Deploy, Duration.Start);
                return false;
            }
            var outputDirectory = FullPath(group.OutputDirectory);
            // A missing output folder counts as having no packages, so a never-built group fails
            // here instead of throwing. Only *.pkg files lying directly in the folder are taken.
            var packageFiles = _fileSystemAccessor.DirectoryExists(outputDirectory) ? _fileSystemAccessor.GetFiles(outputDirectory, "*.pkg") : new string[0];
            if (packageFiles.Length == 0)
            {
                _logger.Error($"The distribution group {group.Name} of feed {feed.Name} has no built packages", Operation.Deploy, Duration.Start);
                return false;
            }
            _logger.Info($"Deploying {packageFiles.Length} package(s) to feed {feed.Name}", Operation.Deploy, Duration.Start);
            return _packageManagerWrapper.AddToFeed(feed, FullPath(feed.Path), packageFiles);
        }

        private bool Clean(IDistributionGroup group)
        {
            // Statuses are reset in the model before the output folder is deleted.
            foreach (var package in group.Distributions)
            {
                package.BuildStatus = BuildStatus.NotBuilt;
            }
            return Clean(group.OutputDirectory);
        }

        private bool Clean(string directory)
        {
            // DeleteDirectory ignores a missing folder, so cleaning twice still succeeds. The step
            // returns true unless deletion throws.
            _fileSystemAccessor.DeleteDirectory(FullPath(directory));
            _logger.Info($"Cleaned {directory}", Operation.Clean, Duration.End);
            return true;
        }

        /// <summary>
        /// Combines the solution file's folder with the model path. Path.Combine returns a rooted
        /// second path unchanged, so absolute paths in the solution are kept.
        /// </summary>
        private string FullPath(string path) => _fileSystemAccessor.PathCombine(Path.GetDirectoryName(_solutionProvider.Solution.SaveLocation), path);
    }
}
