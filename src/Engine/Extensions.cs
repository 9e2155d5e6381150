/*
 * Holds small helpers used across the engine: the exit codes that operations return, a typed
 * listing of enum values, ordinal string comparison, and tests that group exception types for
 * catch filters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace NationalInstruments.PackageBuilder.Engine
{
    public enum ExitCode
    {
        /// <summary>
        /// ToBoolean treats only Success as true; every other code counts as failure.
        /// </summary>
        Success = 0,
        Error = 3,
        BadInput = 4,
        SolutionLoadError = 5,
        SolutionPersistenceError = 6
    }

    public static class EnumExtensions
    {
        public static IEnumerable<T> GetValues<T>() => Enum.GetValues(typeof(T)).Cast<T>();
    }

    public static class Extensions
    {
        public static bool OrdinalEquals(this string value, string other, bool ignoreCase) =>
            string.Equals(value, other, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

        /// <summary>
        /// Accepts SecurityException as well as every type that IO accepts.
        /// </summary>
        public static bool Registry(this Exception exception) => exception is SecurityException || exception.IO();

        public static bool IO(this Exception exception) => exception is IOException || exception is UnauthorizedAccessException;

        public static bool ToBoolean(this ExitCode exitCode) => exitCode == ExitCode.Success;
    }
}
