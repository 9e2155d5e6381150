/*
 * Declares the built-in command line options and parses the arguments against them. Each option
 * pairs a prototype, help text and a callback into CommandLineApp. Plugin parameters are appended
 * through AddOptions before parsing. ArgumentsParser.Parse turns a parse failure into a logged
 * error and a false result instead of an exception.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.PackageBuilder.Engine;
using NationalInstruments.PackageBuilder.Mono.Options;

namespace NationalInstruments.PackageBuilder.CommandLineApp
{
    public sealed class Arguments
    {
        /// <summary>
        /// Names joined by | are aliases of one option, so o and open are the same. A trailing =
        /// means the option takes a value, which is passed to its callback. Options without =
        /// ignore the value their lambda receives. Only save passes a stage,
        /// CommandLineInvocationStage.RunLast.
        /// </summary>
        public OptionSet OptionsSet { get; } = new OptionSet
        {
            new Option("o|open=", "Opens the solution file (.pbs) at VALUE", CommandLineApp.OpenSolution),
            new Option("b|build=", "Builds the solution's packages, feeds or solution", CommandLineApp.Build),
            new Option("c|clean=", "Cleans the solution's packages, feeds or solution", CommandLineApp.Clean),
            new Option("save", "Saves auto-incremented package versions to the solution file",
                       value => CommandLineApp.AutoIncrementVersionSave(), CommandLineInvocationStage.RunLast),
            new Option("export-schema=", "Writes the XML schema of solution files to VALUE", CommandLineApp.ExportSchema),
            new Option("register", "Registers the .pbs file extension (administrator)", value => CommandLineApp.RegisterFileExtension()),
            new Option("unregister", "Unregisters the .pbs file extension (administrator)", value => CommandLineApp.UnRegisterFileExtension()),
            new Option("hide-details", "Shows errors without their details", value => CommandLineApp.DoNotShowAdditionalDetails()),
            new Option("h|?|help", "Shows this help", value => CommandLineApp.ShowHelp()),
            new Option("v|version", "Shows the version", value => CommandLineApp.ShowVersion())
        };

        /// <summary>
        /// Plugin options join the same set after the built-in ones, so this has to run before
        /// Parse for them to be recognised.
        /// </summary>
        public void AddOptions(IEnumerable<CommandLineParameter> commandLineParameters) => OptionsSet.AddRange(commandLineParameters);
    }

    public static class ArgumentsParser
    {
        public static bool Parse(Arguments arguments, string[] args, List<OptionContext> options, ILogger logger)
        {
            try
            {
                // The parse result is added only after Parse returns, so on failure the caller's
                // list is left as it was.
                options.AddRange(arguments.OptionsSet.Parse(args));
                return true;
            }
            catch (OptionException e)
            {
                // The library's own message is kept and followed by a pointer to --help.
                logger.Error(e.Message + " (--help lists the options)", Operation.CliInitialization, Duration.Start);
                return false;
            }
        }
    }

    public class CliException : Exception
    {
        public CliException(string message) : base(message) { }
    }
}
