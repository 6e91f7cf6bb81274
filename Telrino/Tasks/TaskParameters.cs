/*
 * Holds the fields every task shares and converts them to and from a command-line style string of
 * name='value' entries. The string and array constructors run Parse. Parse keeps the raw array in
 * Arguments, splits each entry at its first '=', strips single quotes from the value and passes
 * the pair to the virtual ParseArgument. Subclasses handle their own names there and defer the
 * rest to this class. ToString produces the matching text, and ToDebugString renders the arguments
 * again with double quotes.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace Telrino.Tasks
{
	[KnownType(typeof(EndOfDayParameters))]
	[KnownType(typeof(ConsolidatedCloseParameters))]
	public class TaskParameters
	{
		public TaskParameters()
		{
		}

		public TaskParameters(string[] args)
		{
			Parse(args);
		}

		public TaskParameters(string parameters) : this(SplitArguments(parameters))
		{
		}

		private static string[] SplitArguments(string parameters)
		{
			// Splits on a closing quote followed by a space, so "id='1' tenantid='2' " yields
			// "id='1" and "tenantid='2", and the trailing empty piece is dropped. A value that
			// itself contains a quote followed by a space would be split in two.
			return Regex.Split(parameters, @"' ").Where(s => s != string.Empty).ToArray();
		}

        public string[] Arguments { get; private set; }

		public string ServerName { get; set; }

		public int ID { get; set; }

		public int UserID { get; set; }

		public int AccountID { get; set; }

		public int TaskTypeID { get; set; }

		public int TaskID { get; set; }

		public int TenantID { get; set; }

		public int LogID { get; set; }

		public bool UseProxyIfConfigured { get; set; }

		public bool UseServiceCredentials { get; set; }

		public override string ToString()
		{
			var s = string.Empty;

			s += FormatExeArgument("id", ID.ToString()) + " ";
			s += FormatExeArgument("tenantid", TenantID.ToString()) + " ";
			s += FormatExeArgument("taskid", TaskID.ToString()) + " ";
			s += FormatExeArgument("tasktypeid", TaskTypeID.ToString()) + " ";
			s += FormatExeArgument("userid", UserID.ToString()) + " ";
			s += FormatExeArgument("accountid", AccountID.ToString()) + " ";
			s += FormatExeArgument("logid", LogID.ToString()) + " ";
			s += FormatExeArgument("useproxyifconfigured", UseProxyIfConfigured.ToString()) + " ";
			s += FormatExeArgument("useservicecredentials", UseServiceCredentials.ToString()) + " ";

			// ServerName is written only when it is set, so parsing the output leaves it null,
			// just as it was.
			if (ServerName != null)
			{
				s += FormatExeArgument("servername", ServerName) + " ";
			}

			return s;
		}

		protected string FormatExeArgument(string paramName, string paramValue, string delimiterCharacter = "'")
		{
			if (paramValue == null)
			{
				paramValue = string.Empty;
			}

			// With the default delimiter, ("id", "5") becomes id='5', and a null value becomes
			// id=''.
			return string.Format("{0}={1}{2}{1}", paramName, delimiterCharacter, paramValue);
		}

		protected string ToIsoDate(DateTime dt)
		{
			// Month and day are zero-padded to two digits, but the year is written as is.
			return dt.Year + "-" + dt.Month.ToString("00") + "-" + dt.Day.ToString("00");
		}

		/// <summary>
		/// Gets rid of delimiters and other artifacts that might come with arguments passed into the program
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private string Cleanse(string s)
		{
			if (s == null)
			{
				s = string.Empty;
			}

			// Removes every single quote, including any inside the value, not only the delimiters.
			return s.Replace("'", string.Empty);
		}

		public string ToDebugString()
		{
			var s = new StringBuilder();

			// When the object was not built from arguments, the arguments are taken from ToString.
			var args = Arguments ?? SplitArguments(ToString());

			// Entries without '=' are skipped here, whereas Parse rejects them.
			foreach (var arg in args)
			{
				var key = string.Empty;
				var val = string.Empty;

				SplitArgument(arg, ref key, ref val);

				if (!string.IsNullOrEmpty(key))
				{
					s.Append(FormatExeArgument(key, val, "\""));
					s.Append(" ");
				}
			}

			return s.ToString().TrimEnd();
		}

		/// <summary>
		/// Parse the values out
		/// </summary>
		/// <param name="argName"></param>
		/// <param name="argValue"></param>
		protected virtual void ParseArgument(string argName, string argValue)
		{
			// Names are matched case-sensitively, and an unknown name is ignored.
			switch (argName)
			{
				case "useproxyifconfigured": UseProxyIfConfigured = Convert.ToBoolean(argValue); break;
				case "useservicecredentials": UseServiceCredentials = Convert.ToBoolean(argValue); break;
				case "tenantid": TenantID = Convert.ToInt32(argValue); break;
				case "taskid": TaskID = Convert.ToInt32(argValue); break;
				case "tasktypeid": TaskTypeID = Convert.ToInt32(argValue); break;
				case "id": ID = Convert.ToInt32(argValue); break;
				case "userid": UserID = Convert.ToInt32(argValue); break;
				case "servername": ServerName = argValue; break;
				case "accountid": AccountID = Convert.ToInt32(argValue); break;
				case "logid": LogID = Convert.ToInt32(argValue); break;
			}
		}

		private void Parse(string[] args)
		{
			// Arguments keeps the raw entries, quotes included, and ToDebugString uses them in
			// preference to ToString.
			Arguments = args;

			foreach (var arg in args)
			{
				var argumentName = string.Empty;
				var argumentValue = string.Empty;

				SplitArgument(arg, ref argumentName, ref argumentValue);

				if (string.IsNullOrEmpty(argumentName))
				{
					// An entry with no '=' stops parsing with this exception. Fields set by
					// earlier entries keep their values.
					throw new ApplicationException("Error when parsing arguments.  The following argument was not in the expected format: " + arg + ".  Expected format is: paramName=\"paramValue\".");
				}

				try
				{
					ParseArgument(argumentName, Cleanse(argumentValue));
				}
				catch (FormatException)
				{
					// Only FormatException is converted. Other failures, such as OverflowException
					// from Convert.ToInt32, propagate unchanged.
					throw new ApplicationException("Error when parsing arguments.  The following value was not of the expected data type: " + argumentValue);
				}
			}
		}

		private void SplitArgument(string arg, ref string argumentName, ref string argumentValue)
		{
			// Splits at the first '=', so a value may itself contain '='. For example,
			// "uriparameters='a=b" gives the name uriparameters and the value 'a=b. When there is
			// no '=', both ref arguments keep the values the caller passed in.
			var eqIndex = arg.IndexOf('=');

			if (eqIndex > -1)
			{
				argumentName = arg.Substring(0, eqIndex);
				argumentValue = arg.Substring(eqIndex + 1);
			}
		}
	}
}
