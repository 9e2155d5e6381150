/*
 * Provides the logger every engine service writes through, tagged with the operation and phase
 * each message belongs to. Messages go to the console when LogToScreen is set, with errors on
 * standard error. Once StartInternalLogging has opened the internal log file, messages are also
 * written there; until then, and after StopInternalLogging, file writes are skipped.
 * MessageMetadata supplies fixed user messages with their error flag, and LogDetails carries
 * multi-line text meant only for the file. DetailedException wraps a failure with a user-facing
 * message, and its inner exception becomes the logged details.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NationalInstruments.PackageBuilder.Engine.Models;

namespace NationalInstruments.PackageBuilder.Engine
{
    public enum Operation
    {
        CliInitialization,
        Solution,
        Build,
        Deploy,
        Clean
    }

    public enum Duration
    {
        Start,
        End
    }

    public sealed class LogDetails
    {
        private readonly string _text;

        /// <summary>
        /// The constructor is private, so instances come only from CreateList, which joins the
        /// items one per line.
        /// </summary>
        private LogDetails(string text) => _text = text;

        public static LogDetails CreateList(IEnumerable<string> items) => new LogDetails(string.Join(Environment.NewLine, items));

        public override string ToString() => _text;
    }

    public class DetailedException : Exception
    {
        public DetailedException(string message, Exception innerException) : base(message, innerException) { }
    }

    public sealed class MessageMetadata
    {
        /// <summary>
        /// These are fixed messages; all but NoAutoIncrementedVersionsToSave are errors.
        /// </summary>
        public static readonly MessageMetadata CliError = new MessageMetadata("Error", true);
        public static readonly MessageMetadata CannotRegisterSolutionExtension = new MessageMetadata("The .pbs extension could not be registered", true);
        public static readonly MessageMetadata NonAdminCannotRegisterSolutionExtension = new MessageMetadata("Registering the .pbs extension needs administrator rights", true);
        public static readonly MessageMetadata CannotUnregisterSolutionExtension = new MessageMetadata("The .pbs extension could not be unregistered", true);
        public static readonly MessageMetadata NonAdminCannotUnregisterSolutionExtension = new MessageMetadata("Unregistering the .pbs extension needs administrator rights", true);
        public static readonly MessageMetadata NoAutoIncrementedVersionsToSave = new MessageMetadata("The solution has no auto-incremented package versions to save", false);

        private MessageMetadata(string message, bool isError)
        {
            Message = message;
            IsError = isError;
        }

        public string Message { get; }
        public bool IsError { get; }
    }

    public interface ILogger
    {
        bool LogToScreen { get; set; }
        bool ScreenShowAdditionalDetails { get; set; }
        void StartInternalLogging(IFileSystemAccessor fileSystemAccessor, IDirectoryManager directoryManager,
                                  IPackageManagerWrapper<IPackage, IFeed> packageManagerWrapper, IInternalLogPathProvider internalLogPathProvider);
        void StopInternalLogging();
        void Internal(string message, LogDetails details);
        void Info(string message, Operation operation, Duration duration);
        void Error(string message, Operation operation, Duration duration, Exception exception = null);
        void LogMessage(MessageMetadata messageMetadata, Operation operation, Duration duration);
        void LogUserMessageForException(MessageMetadata messageMetadata, Operation operation, Duration duration, Exception exception);
        void LogDetailedException(DetailedException exception, Operation operation, Duration duration);
    }

    /// <summary>Shows messages on screen, errors on standard error, and writes every one with its details to the internal log.</summary>
    public sealed class Logger : ILogger
    {
        /// <summary>
        /// Null until StartInternalLogging succeeds and again after StopInternalLogging; every file
        /// write checks it first.
        /// </summary>
        private TextWriter _internalLog;

        public bool LogToScreen { get; set; }
        public bool ScreenShowAdditionalDetails { get; set; }

        public void StartInternalLogging(IFileSystemAccessor fileSystemAccessor, IDirectoryManager directoryManager,
                                         IPackageManagerWrapper<IPackage, IFeed> packageManagerWrapper, IInternalLogPathProvider internalLogPathProvider)
        {
            try
            {
                // The log folder is created first because AppendText does not create folders. Any
                // IO or access failure becomes a DetailedException that names the log path.
                fileSystemAccessor.CreateDirectory(directoryManager.LogDirectory);
                _internalLog = fileSystemAccessor.AppendText(internalLogPathProvider.LogFilePath);
            }
            catch (Exception e) when (e.IO())
            {
                throw new DetailedException($"The internal log {internalLogPathProvider.LogFilePath} could not be opened", e);
            }
            // The first line records the tool's version and the package manager's version.
            // GetVersion runs the package manager, so startup waits for that process.
            WriteInternal($"JalleVio {GetType().Assembly.GetName().Version} started, package manager version: {packageManagerWrapper.GetVersion()}");
        }

        public void StopInternalLogging()
        {
            _internalLog?.Dispose();
            _internalLog = null;
        }

        /// <summary>
        /// Written only to the file, never to the screen, with the details on the next line.
        /// </summary>
        public void Internal(string message, LogDetails details) => WriteInternal(message + Environment.NewLine + details);

        public void Info(string message, Operation operation, Duration duration) => Write(false, message, operation, duration, null);

        public void Error(string message, Operation operation, Duration duration, Exception exception = null) =>
            Write(true, message, operation, duration, exception);

        public void LogMessage(MessageMetadata messageMetadata, Operation operation, Duration duration) =>
            Write(messageMetadata.IsError, messageMetadata.Message, operation, duration, null);

        /// <summary>
        /// The screen text is the fixed message, a colon, and then the exception's own message.
        /// </summary>
        public void LogUserMessageForException(MessageMetadata messageMetadata, Operation operation, Duration duration, Exception exception) =>
            Write(true, $"{messageMetadata.Message}: {exception.Message}", operation, duration, exception);

        /// <summary>
        /// The wrapper's message is shown, and its inner exception, not the wrapper, becomes the
        /// details.
        /// </summary>
        public void LogDetailedException(DetailedException exception, Operation operation, Duration duration) =>
            Write(true, exception.Message, operation, duration, exception.InnerException);

        private void Write(bool isError, string message, Operation operation, Duration duration, Exception exception)
        {
            // Details are the exception's full ToString on a new line, stack trace included. On
            // screen they appear only with ScreenShowAdditionalDetails. The file always gets them,
            // after the level, operation and phase, for example "Error [Build End] Build failed:
            // ...".
            var details = exception == null ? string.Empty : Environment.NewLine + exception;
            if (LogToScreen)
            {
                (isError ? Console.Error : Console.Out).WriteLine(message + (ScreenShowAdditionalDetails ? details : string.Empty));
            }
            WriteInternal($"{(isError ? "Error" : "Info")} [{operation} {duration}] {message}{details}");
        }

        /// <summary>
        /// Each line is stamped with the local time in the sortable "s" format.
        /// </summary>
        private void WriteInternal(string text) => _internalLog?.WriteLine($"{DateTime.Now:s} {text}");
    }
}
