/*
 * Runs a command-line build tool. Main builds an Autofac container, starts logging, adds
 * plugin-supplied options, parses the arguments and then invokes the parsed options stage by
 * stage. The public static callbacks that those options invoke record intent in shared static
 * flags and fields, open the solution, edit registry entries or print text. They signal failure by
 * setting _exitCode and sometimes by throwing CliException. After the RunFirst stage,
 * PerformUserInitiatedActionsAsync reads the flags to run at most one clean and then at most one
 * build or deploy through IBuilder. Main returns the resulting code and closes the solution and
 * stops internal logging in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Principal;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Autofac;
using Microsoft.Win32;
using NationalInstruments.PackageBuilder.Engine;
using NationalInstruments.PackageBuilder.Engine.Models;
using NationalInstruments.PackageBuilder.Mono.Options;

namespace NationalInstruments.PackageBuilder.CommandLineApp
{
    /// <summary>
    /// JalleVio is designed to run on buildservers and provides access to all the operations OBNENO makes available.
    /// These operation includes building, cleaning and feed deployment.
    /// </summary>
    public sealed class CommandLineApp
    {
        /// <summary>
        /// Shared result of the run, which callbacks and the user actions overwrite. Main returns
        /// it cast to int, and any non-Success value stops the staged option loop after the option
        /// that set it.
        /// </summary>
        private static ExitCode _exitCode = ExitCode.Success;

        // We expect a single modal operation to occur per-on CLI invocation, and we are using this to track those
        // intentions for this instance of JalleVio
        private static ISolutionProvider _solutionProvider;
        /// <summary>
        /// Service fields resolved in Main from the lifetime scope. The static callbacks read them
        /// directly, so no callback may run before Main has assigned them.
        /// </summary>
        private static IFileSystemAccessor _fileSystemAccessor;
        private static ISolutionXmlSerializationService _solutionXmlSerializationService;
        private static ILogger _logger;
        private static IPluginManager _pluginManager;
        private static IBuilder _builder;
        private static IPackageManagerWrapper<IPackage, IFeed> _packageManagerWrapper;

        private static Arguments _arguments;
        /// <summary>
        /// Set only by OpenSolution after a successful load. It is checked before any clean, build
        /// or version save.
        /// </summary>
        private static bool _solutionOpened;
        /// <summary>
        /// Flags set by Build and Clean and read once by PerformUserInitiatedActionsAsync. The
        /// options that set them must be invoked no later than the RunFirst stage, or the actions
        /// never see them.
        /// </summary>
        private static bool _buildAllPackages;
        private static bool _buildAllFeeds;
        private static bool _buildSolution;
        private static bool _cleanAllPackages;
        private static bool _cleanAllFeeds;
        private static bool _cleanSolution;
        /// <summary>
        /// Registry names: the extension key and the class key both sit under
        /// HKLM\SOFTWARE\Classes. The extension key's default value must equal SolutionFileClass
        /// for the shell to link the two keys.
        /// </summary>
        private const string SolutionFileExtension = ".pbs";
        private const string SolutionFileClass = "NationalInstruments.PackageBuilder.SolutionFile";
        private const string ObnenoEditorExeName = "ObnenoEditor.exe";
        private const string ClassesKeyPath = "SOFTWARE\\Classes\\";
        /// <summary>
        /// One token source is shared by the Ctrl+C handler, Task.Run and every builder call, so a
        /// single cancel reaches all running work.
        /// </summary>
        private static readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
        
        /// <summary>
        /// Returns 1 when internal logging fails to start, 2 when argument parsing fails, and
        /// otherwise the int value of _exitCode. Both early returns happen inside the try, so the
        /// finally block still runs its cleanup before the scope and container are disposed.
        /// </summary>
        public static int Main(string[] args)
        {
            var bootstrapper = new CommandLineBootstrapper();
            // Filled by ArgumentsParser.Parse with the matched options and their values, in the
            // order the parser records them.
            var options = new List<OptionContext>();

            // Registered before anything else so that Ctrl+C during setup or a build cancels the
            // shared token instead of ending the process.
            System.Console.CancelKeyPress += ConsoleOnCancelKeyPress;

            using (var container = bootstrapper.Run())
            {
                using (var scope = container.BeginLifetimeScope())
                {
                    try
                    {
                        System.Console.WriteLine("Package Builder");

                        _logger = scope.Resolve<ILogger>();
                        var directoryManager = scope.Resolve<IDirectoryManager>();
                        _fileSystemAccessor = scope.Resolve<IFileSystemAccessor>();
                        _packageManagerWrapper = scope.Resolve<IPackageManagerWrapper<IPackage, IFeed>>();
                        _solutionXmlSerializationService = scope.Resolve<ISolutionXmlSerializationService>();
                        _solutionProvider = scope.Resolve<ISolutionProvider>();
                        // The raw argument array is handed to the log path provider as the named
                        // constructor parameter args.
                        var logPathProvider = scope.Resolve<IInternalLogPathProvider>(new NamedParameter("args", args));

                        _logger.LogToScreen = true;
                        _logger.ScreenShowAdditionalDetails = true;

                        // JalleVio doesn't buffer messages to display after opening a solution, initialized the logger as later here
                        // will cause us to miss messages we would like to see
                        try
                        {
                            _logger.StartInternalLogging(_fileSystemAccessor, directoryManager, _packageManagerWrapper, logPathProvider);
                        }
                        catch (DetailedException ex)
                        {
                            _logger.LogDetailedException(ex, Operation.CliInitialization, Duration.Start);
                            return 1;
                        }

                        _logger.Internal("CLI arguments", LogDetails.CreateList(args));
                        _logger.Info("Initialization starting...", Operation.CliInitialization, Duration.Start);
                        _pluginManager = scope.Resolve<IPluginManager>();
                        _builder = scope.Resolve<IBuilder>();
                        _arguments = scope.Resolve<Arguments>();
                        // Must precede parsing, because plugin-defined parameters are added to
                        // _arguments here; otherwise the parser would reject them as unknown
                        // options.
                        GetPluginArguments();

                        if (!ArgumentsParser.Parse(_arguments, args, options, _logger))
                        {
                            return 2;
                        }

                        // Execute the OptionAction's in the Order they were communicated by the ArgumentParser
                        foreach (var invocationStage in EnumExtensions.GetValues<CommandLineInvocationStage>())
                        {
                            foreach (var option in options)
                            {
                                if (option.Option.CommandLineInvocationStage == invocationStage)
                                {
                                    option.Option.Invoke(option);
                                    // A failed option also skips the user initiated tasks and later stages.
                                    if (_exitCode != ExitCode.Success) { break; }
                                }
                            }
                            // Skips every later stage, including the user actions, once any option
                            // has left a failure code.
                            if (_exitCode != ExitCode.Success) { break; }

                            // We're done processing CommandLineInvocationStage.RunFirst options, so it's
                            // time to perform user initiated tasks
                            if (invocationStage == CommandLineInvocationStage.RunFirst)
                            {
                                // The blocking Wait keeps the stages sequential. An exception from
                                // the actions arrives wrapped in an AggregateException, which the
                                // general catch below unwraps.
                                Task.Run(PerformUserInitiatedActionsAsync, CancellationTokenSource.Token).Wait();
                                // After Ctrl+C the remaining stages are skipped, so options of
                                // later stages do not run against a cancelled build.
                                if (CancellationTokenSource.Token.IsCancellationRequested) { break; }
                            }
                        }
                    }
                    catch (CliException e)
                    {
                        // The callbacks here set _exitCode before throwing CliException, so this
                        // handler leaves it unchanged. _logger may still be null if resolving
                        // services threw.
                        _logger?.LogUserMessageForException(MessageMetadata.CliError, Operation.CliInitialization,
                            Duration.Start, e);  // Displays exception messages for the user
                    }
                    catch (Exception e)
                    {
                        // AggregateException's will be unwrapped.  Furthermore, if our task only throws a CliException, we
                        // display relatively simple messages to the end user.  Other non-CliExceptions should propagate the
                        // typical diagnostic messages
                        if (e is AggregateException && e.InnerException is CliException)
                        {
                            _logger?.LogUserMessageForException(MessageMetadata.CliError, Operation.CliInitialization,
                                Duration.Start, e.InnerException);  // Displays exception messages for the user
                        }
                        else
                        {
                            // Only exceptions other than a CliException, bare or wrapped, replace
                            // the result with Error.
                            _logger?.Error("The application crashed with an unhandled exception.",
                                            Operation.CliInitialization, Duration.Start, exception: e);
                            _exitCode = ExitCode.Error;
                        }
                    }
                    finally
                    {
                        // Runs on every exit from the try, including the early returns of 1 and 2.
                        _solutionProvider?.CloseSolution();
                        _logger?.StopInternalLogging();
                    }
                }
            }

            return (int)_exitCode;
        }

        /// <summary>
        /// Runs at most one clean and then at most one build, each chosen by the first set flag in
        /// the order packages, feeds, solution. For example, if both a packages clean and a feeds
        /// clean were requested, only the packages are cleaned. _exitCode is Success on entry,
        /// because Main never reaches this call after a failed option.
        /// </summary>
        private static async Task PerformUserInitiatedActionsAsync()
        {
            if (_cleanAllPackages || _cleanAllFeeds || _cleanSolution || _buildAllPackages || _buildAllFeeds || _buildSolution)
            {
                // Requesting any action without an opened solution is fatal. The CliException
                // reaches Main wrapped by the Wait in Task.Run.
                if (!_solutionOpened)
                {
                    _exitCode = ExitCode.SolutionLoadError;
                    throw new CliException("No solution opened upon which to perform an action");
                }
            }

            // buildTask holds the clean task and is then reused for the build; taskRan records
            // whether a clean was started.
            Task<ExitCode> buildTask = null;
            var taskRan = true;

            if (_cleanAllPackages)
            {
                // An empty feed collection limits the clean to distribution groups.
                buildTask = _builder.CleanDistributionGroupsAndFeedsAsync(_solutionProvider.Solution.DistributionGroups,
                                                                          new ObservableCollection<IFeed>(),
                                                                          CancellationTokenSource.Token);
            }
            else if (_cleanAllFeeds)
            {
                // An empty group collection limits the clean to feeds.
                buildTask = _builder.CleanDistributionGroupsAndFeedsAsync(new ObservableCollection<IDistributionGroup>(),
                                                                          _solutionProvider.Solution.Feeds,
                                                                          CancellationTokenSource.Token);
            }
            else if (_cleanSolution)
            {
                buildTask = _builder.CleanDistributionGroupsAndFeedsAsync(_solutionProvider.Solution.DistributionGroups,
                                                                          _solutionProvider.Solution.Feeds,
                                                                          CancellationTokenSource.Token);
            }
            else
            {
                taskRan = false;
            }

            if (taskRan)
            {
                await buildTask;
                // Result is read after the await has completed, so it does not block. The clean's
                // code replaces _exitCode outright.
                _exitCode = buildTask.Result;
            }
            
            if (_buildAllPackages)
            {
                buildTask = _builder.BuildDistributionGroupsAsync(_solutionProvider.Solution.DistributionGroups,
                                                                  CancellationTokenSource.Token);
            }
            else if (_buildAllFeeds)
            {
                // The feeds target deploys feeds instead of calling a build method.
                buildTask = _builder.DeployFeedsAsync(_solutionProvider.Solution.Feeds, CancellationTokenSource.Token);
            }
            else if (_buildSolution)
            {
                buildTask = _builder.BuildSolutionAsync(_solutionProvider.Solution.DistributionGroups,
                                                        _solutionProvider.Solution.Feeds,
                                                        CancellationTokenSource.Token);
            }
            else
            {
                // No build was requested, so the clean's result, if any, stays as the final code.
                return;
            }

            // Example: if the clean returned a failure and the build returns Success, the failure
            // is kept. If no clean ran, _exitCode is still Success here, so the build's code is
            // taken.
            await buildTask;
            // A failed clean keeps its exit code, whatever the build returns.
            if (_exitCode == ExitCode.Success) { _exitCode = buildTask.Result; }
        }

        /// <summary>
        /// Cancels the shared token and sets e.Cancel so the process is not terminated. Main then
        /// stops after the current actions and still runs its cleanup.
        /// </summary>
        private static void ConsoleOnCancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            CancellationTokenSource.Cancel();
            e.Cancel = true;
        }

        // Callback
        public static void OpenSolution(string solutionPath)
        {
            // Blocks on the asynchronous load. A false result sets SolutionLoadError and throws,
            // so _solutionOpened stays false and no later option or action runs.
            if (!_solutionProvider.TryLoadSolutionAsync(solutionPath, false).Result.ToBoolean())
            {
                _exitCode = ExitCode.SolutionLoadError;    // No messages to the user are generated since we presume the error messages were already communicated sufficiently by the _solutionProvider, _package, or feed

                throw new CliException("The application is exiting since the solution could not be opened");
            }
            _solutionOpened = true;
        }

        // Callback
        public static void Build(string buildType)
        {
            // Accepted targets are packages, feeds and solution, compared with OrdinalEquals. Any
            // other value sets BadInput and throws, which ends the run with that code.
            if (buildType.OrdinalEquals("packages", true))
            {
                _buildAllPackages = true;
            }
            else if (buildType.OrdinalEquals("feeds", true))
            {
                _buildAllFeeds = true;
            }
            else if (buildType.OrdinalEquals("solution", true))
            {
                _buildSolution = true;
            }
            else
            {
                _exitCode = ExitCode.BadInput;
                throw new CliException("Invalid build target");
            }
        }

        // Callback
        public static void Clean(string cleanType)
        {
            // Same three targets as Build. Several Clean options may each set a flag, but only the
            // first set flag in that order is acted on.
            if (cleanType.OrdinalEquals("packages", true))
            {
                _cleanAllPackages = true;
            }
            else if (cleanType.OrdinalEquals("feeds", true))
            {
                _cleanAllFeeds = true;
            }
            else if (cleanType.OrdinalEquals("solution", true))
            {
                _cleanSolution = true;
            }
            else
            {
                _exitCode = ExitCode.BadInput;
                throw new CliException("Invalid clean target");
            }
        }

        // Callback
        public static void ExportSchema(string exportSchemaPath)
        {
            // A null, empty or whitespace-only path is ignored without changing _exitCode.
            if (!string.IsNullOrWhiteSpace(exportSchemaPath))
            {
                _solutionXmlSerializationService.ExportSchema(exportSchemaPath);
            }
        }

        // Callback
        public static void RegisterFileExtension()
        {
            // Writing under HKEY_LOCAL_MACHINE needs administrator rights, so a non-admin run only
            // logs a message and sets BadInput.
            if (IsRunningAsAdministrator())
            {
                try
                {
                    // The icon and open command both point to ObnenoEditorExeName in this
                    // assembly's directory.
                    var obnenoEditorPath = _fileSystemAccessor.PathCombine(_fileSystemAccessor.GetAssemblyDirectory(), ObnenoEditorExeName);
                    using var solutionsFileExtensionRegkey = Registry.LocalMachine.CreateSubKey(ClassesKeyPath + SolutionFileExtension);
                    // The extension key's default value names the class key created below, which
                    // links .pbs files to that class.
                    solutionsFileExtensionRegkey.SetValue(string.Empty, SolutionFileClass);
                    using var openWithProgIdsRegkey = solutionsFileExtensionRegkey.CreateSubKey("OpenWithProgIds");
                    // Lists the class under OpenWithProgIds with an empty string value.
                    openWithProgIdsRegkey.SetValue(SolutionFileClass, string.Empty, RegistryValueKind.String);

                    // Note: The first key here must match the string above
                    using var solutionsFileClassRegkey = Registry.LocalMachine.CreateSubKey(ClassesKeyPath + SolutionFileClass);
                    using var solutionsDefaultIconRegkey = solutionsFileClassRegkey.CreateSubKey("DefaultIcon");
                    solutionsDefaultIconRegkey.SetValue(string.Empty, obnenoEditorPath);
                    using var solutionsShellRegkey = solutionsFileClassRegkey.CreateSubKey("shell");
                    // Registry key names are case-insensitive, so the default value Open selects
                    // the open verb key created next.
                    solutionsShellRegkey.SetValue(string.Empty, "Open");
                    using var solutionsOpenRegkey = solutionsShellRegkey.CreateSubKey("open");
                    // &Open is the verb's menu text, with the ampersand marking O as its access
                    // key.
                    solutionsOpenRegkey.SetValue(string.Empty, "&Open");
                    using var solutionsOpenCommand = solutionsOpenRegkey.CreateSubKey("command");
                    // Example: with the editor in C:\Tools the command is
                    // "C:\Tools\ObnenoEditor.exe" -o="%1", and the shell replaces %1 with the path
                    // of the file being opened.
                    solutionsOpenCommand.SetValue(string.Empty, $"\"{obnenoEditorPath}\" -o=\"%1\"");

                    _logger.Info("The Package Builder solution extension (.pbs) has been registered successfully.", 
                                 Operation.CliInitialization, Duration.Start);
                }
                catch (Exception e) when (e.Registry() || e.IO())
                {
                    _logger.LogUserMessageForException(MessageMetadata.CannotRegisterSolutionExtension,
                                                       Operation.CliInitialization,
                                                       Duration.Start, e);
                    _exitCode = ExitCode.BadInput;
                }
            }
            else
            {
                _logger.LogMessage(MessageMetadata.NonAdminCannotRegisterSolutionExtension, Operation.CliInitialization, Duration.Start);
                _exitCode = ExitCode.BadInput;
            }
        }

        // Callback
        public static void UnRegisterFileExtension()
        {
            if (IsRunningAsAdministrator())
            {
                try
                {
                    // Passing false makes a missing key not an error, so unregistering twice, or
                    // before any registration, still succeeds.
                    Registry.LocalMachine.DeleteSubKeyTree(ClassesKeyPath + SolutionFileExtension, false);
                    Registry.LocalMachine.DeleteSubKeyTree(ClassesKeyPath + SolutionFileClass, false);

                    _logger.Info("The Package Builder solution extension (.pbs) has been unregistered successfully. "
                                    + "A computer restart might be required for the changes to take effect.", Operation.CliInitialization, Duration.Start);
                }
                catch (Exception e) when (e.Registry())
                {
                    // Unlike registration, only the Registry() filter is applied, so other
                    // failures reach Main.
                    _logger.LogUserMessageForException(MessageMetadata.CannotUnregisterSolutionExtension,
                                                       Operation.CliInitialization,
                                                       Duration.Start, e);
                    _exitCode = ExitCode.BadInput;
                }
            }
            else
            {
                _logger.LogMessage(MessageMetadata.NonAdminCannotUnregisterSolutionExtension, Operation.CliInitialization, Duration.Start);
                _exitCode = ExitCode.BadInput;
            }
        }

        // Callback
        public static void AutoIncrementVersionSave()
        {
            // Package builder optionally supports auto-incrementing versions of packages at build time.  This method
            // saves the newly incremented versions to disk.

            // File save errors and other issues from this method are fatal since any changes made as a result of
            // invoking this method won't be persisted to disk, which typically breaks subsequent build processes

            var solution = _solutionProvider.Solution;

            // solution was captured before the reload below, so it keeps the model the build
            // changed while _solutionProvider.Solution is read again from disk.
            if (!_solutionOpened)
            {
                _exitCode = ExitCode.SolutionLoadError;
                throw new CliException("No solution opened upon which to perform an action");
            }

            // Opening (i.e. reopening) the file on disk will preserve any changes made to the Solution model's file
            // made at build-time (e.g. include/exclude of Distributions)
            if (!_solutionProvider.TryLoadSolutionAsync(_solutionProvider.Solution.SaveLocation, true).Result.ToBoolean())
            {
                // A failed reload ends the method with SolutionLoadError without throwing. Main's
                // stage loop then stops after this option.
                _exitCode = ExitCode.SolutionLoadError;
                return;
            }

            // Packages of the freshly reloaded model; these are the ones that get saved.
            var savePackages = _solutionProvider.Solution.Distributions.OfType<IPackage>();
            var builtPackages = solution.Distributions.OfType<IPackage>();
            // Pairs items by position and stops at the shorter list, so both lists must keep the
            // same package order.
            var packagePairs = builtPackages.Zip(savePackages, (built, save) => new { Built = built, Save = save });

            // If the version was actually auto-incremented at build time, then we will apply version changes to the save model
            // Otherwise we avoid versions changes to avoid updating line numbers in the serialized file
            var areAnyPackagesVersionAutoIncremented = builtPackages.Any(package => package.AutoIncrementVersion
                                                                                      != AutoIncrementVersion.None);

            // Example: with 3 built packages and 2 reloaded ones, only the first 2 pairs are
            // updated.
            foreach (var packagePair in packagePairs)
            {
                var builtPackage = packagePair.Built;
                var savePackage = packagePair.Save;

                // The flag is solution-wide: if even one package auto-increments, every paired
                // package takes its built version, including packages whose own setting is None.
                if (areAnyPackagesVersionAutoIncremented)
                {
                    savePackage.Version = builtPackage.Version;
                }

                // Build status is copied for every pair regardless of the flag.
                savePackage.BuildStatus = builtPackage.BuildStatus;
            }

            // The out values from TrySaveSolution are discarded; only its success decides the exit
            // code.
            if (_solutionProvider.TrySaveSolution(out _, out _))
            {
                if (!areAnyPackagesVersionAutoIncremented)
                {
                    // A successful save with nothing auto-incremented is still reported to the
                    // user.
                    _logger.LogMessage(MessageMetadata.NoAutoIncrementedVersionsToSave, Operation.CliInitialization, Duration.Start);
                }
            }
            else
            { 
                // Stop building since we couldn't persist our changes.  If we allow the build process to continue
                // we will likely create bad builds since we weren't able to create the expected next version numbers
                _exitCode = ExitCode.SolutionPersistenceError;
            }
        }

        // Callback
        public static void DoNotShowAdditionalDetails()
        {
            // Only the on-screen detail level changes; Main turned it on at startup.
            _logger.ScreenShowAdditionalDetails = false;
        }

        // Callback
        public static void ShowHelp()
        {
            System.Console.WriteLine();
            System.Console.WriteLine("Build packages, feeds, and installers");
            System.Console.WriteLine("Usage: JalleVio OPTIONS+");
            System.Console.WriteLine("Options:");
            // Includes the plugin options added by GetPluginArguments, since they were added to
            // this same Arguments instance.
            _arguments.OptionsSet.WriteOptionDescriptions(System.Console.Out);
            System.Console.WriteLine("\nExample of building a solution's packages:\n  JalleVio -o=C:\\Foo\\Bar\\obneno.pbs -b=packages --save");
        }

        // Callback
        public static void ShowVersion()
        {
            // Prints the version of the assembly that contains CommandLineApp.
            System.Console.WriteLine($"JalleVio {typeof(CommandLineApp).Assembly.GetName().Version}");
        }

        private static void GetPluginArguments()
        {
            var commandLineParameters = new List<CommandLineParameter>();
            // The plugin manager fills the list it is given, and the whole list is then added to
            // _arguments as options.
            _pluginManager.GetCommandLineParameters(commandLineParameters);

            _arguments.AddOptions(commandLineParameters);
        }

        private static bool IsRunningAsAdministrator()
        {
            // Checks the current Windows identity for the built-in Administrators role. In an
            // unelevated process this can be false even for an administrator account.
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }

    /// <summary>
    /// Builds the Autofac container once per run; Main owns and disposes it.
    /// </summary>
    internal class CommandLineBootstrapper
    {
        public IContainer Run()
        {
            var builder = new ContainerBuilder();
            ConfigureContainer(builder);
            return builder.Build();
        }

        /// <summary>
        /// Order matters to Autofac: for a service registered more than once, the last registration
        /// is the default, so the plugin modules registered last can replace engine or command-line
        /// bindings.
        /// </summary>
        private static void ConfigureContainer(ContainerBuilder builder)
        {
            builder.RegisterModule<EngineModule>();
            builder.RegisterModule<CommandLineModule>();
            RegisterPluginModules(builder);
        }

        private static void RegisterPluginModules(ContainerBuilder builder)
        {
            // Create a plugin composition container for registering modules
            var pluginCompositionContainer = new PluginCompositionContainer();
            // The same composition container that supplies the modules is exposed as the single
            // IPluginCompositionContainer.
            builder.RegisterInstance(pluginCompositionContainer).As<IPluginCompositionContainer>().SingleInstance();
            foreach (var module in pluginCompositionContainer.PluginModules)
            {
                builder.RegisterModule(module);
            }
        }
    }

    /// <summary>
    /// An Autofac module defining the bulk of the types used during operation of the command line application.
    /// </summary>
    public class CommandLineModule : Module
    {
        /// <summary>
        /// Loads the bindings defined in the module
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // SingleInstance makes every resolve return one Arguments object, so plugin options
            // and parsed values live in a single shared instance.
            builder.RegisterType<Arguments>().SingleInstance();
        }
    }
}
