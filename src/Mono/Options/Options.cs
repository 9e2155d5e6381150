/*
 * Parses command-line arguments against registered options and prints their help text. Each Option
 * holds its names, whether it needs a value, a description and a callback. OptionSet.Parse turns
 * the arguments into one OptionContext per occurrence, and Option.Invoke later hands that
 * context's value to the callback. Parse only matches and collects, so no callback runs while
 * arguments are still being read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace NationalInstruments.PackageBuilder.Mono.Options
{
	public enum CommandLineInvocationStage
	{
		RunFirst,
		RunLast
	}

	public class Option
	{
		private readonly Action<string> _callback;

		/// <param name="prototype">Names separated by '|'; a trailing '=' means the option requires a value.</param>
		public Option(string prototype, string description, Action<string> callback,
			CommandLineInvocationStage commandLineInvocationStage = CommandLineInvocationStage.RunFirst)
		{
			// Example: "o|open=" gives the names o and open with a Required value, while "help"
			// gives None.
			OptionValueType = prototype.EndsWith("=") ? OptionValueType.Required : OptionValueType.None;
			Names = prototype.TrimEnd('=').Split('|');
			Description = description;
			_callback = callback;
			CommandLineInvocationStage = commandLineInvocationStage;
		}

		public string[] Names { get; }
		public OptionValueType OptionValueType { get; }
		public string Description { get; }
		public CommandLineInvocationStage CommandLineInvocationStage { get; }

		public void Invoke(OptionContext context) => _callback(context.OptionValue);
	}

	public class OptionContext
	{
		public OptionContext(Option option, string optionValue)
		{
			Option = option;
			OptionValue = optionValue;
		}

		public Option Option { get; }
		public string OptionValue { get; }
	}

	public class OptionException : Exception
	{
		public OptionException(string message) : base(message) { }
	}

	public class OptionSet : List<Option>
	{
		/// <summary>Returns one context per option given, in command-line order: -o=V, --open=V, -o V.</summary>
		public List<OptionContext> Parse(IEnumerable<string> arguments)
		{
			var contexts = new List<OptionContext>();
			using (var argument = arguments.GetEnumerator())
			{
				while (argument.MoveNext())
				{
					// Group 1 is the name and group 3 is the text after the first '='.
					// "--export-schema=" gives an empty value that still counts as given, so the
					// next argument is not consumed; a word without a leading dash fails the match
					// and is reported as unknown.
					var match = Regex.Match(argument.Current, "^--?([^=]+)(=(.*))?$", RegexOptions.Singleline);
					// The first option in list order whose names contain the name wins, and one or
					// two dashes are accepted for any name.
					var option = this.FirstOrDefault(o => match.Success && o.Names.Contains(match.Groups[1].Value))
						?? throw new OptionException($"Unknown option: {argument.Current}");
					var value = match.Groups[3].Success ? match.Groups[3].Value : null;
					if (option.OptionValueType == OptionValueType.Required && value == null)
					{
						value = argument.MoveNext() ? argument.Current
							: throw new OptionException($"Missing value for option {match.Value}");
					}
					contexts.Add(new OptionContext(option, value));
				}
			}
			return contexts;
		}

		public void WriteOptionDescriptions(TextWriter writer)
		{
			foreach (var option in this)
			{
				// Example: the names o and open with a required value print as "-o, --open=VALUE",
				// padded to 30 columns.
				var forms = string.Join(", ", option.Names.Select(name => (name.Length == 1 ? "-" : "--") + name));
				var value = option.OptionValueType == OptionValueType.Required ? "=VALUE" : string.Empty;
				writer.WriteLine("  {0,-30}{1}", forms + value, option.Description);
			}
		}
	}
}
