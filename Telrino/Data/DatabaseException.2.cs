/*
 * Wraps an exception from a SQL command in a DatabaseException whose message gives the command
 * type, the command text and the original error. When the command has parameters, the message also
 * lists each one with its direction, DbType and value. Without a command, only the original
 * message is kept. The original exception is always kept as the inner exception.
 */
using System;
using System.Data.SqlClient;
using System.Text;

namespace Telrino.Data
{
	/// <summary>
	/// A class to hold all the information about a commands execution.
	/// If an exception is thrown, this class is the payload.
	/// </summary>
	public class DatabaseException : Exception
	{
		public DatabaseException(string message) : base(message) { }

		public DatabaseException(string message, Exception innerException) : base(message, innerException) { }

		public static DatabaseException Create(Exception e, SqlCommand command = null)
		{
			if (command != null)
			{
				var builder = new StringBuilder();

                builder.AppendFormat("{0} '{1}'{2}{3}", command.CommandType, command.CommandText, Environment.NewLine, e.Message);
				builder.AppendLine();

				if (command.Parameters.Count > 0)
				{
					var direction = string.Empty;

					builder.AppendLine();
					builder.AppendFormat("Parameters ({0}):{1}", command.Parameters.Count, Environment.NewLine);

					foreach (SqlParameter param in command.Parameters)
					{
						// Values are quoted, so 42 becomes '42'. A .NET null and DBNull are
						// labelled differently so the two cases can be told apart.
						direction = string.Format("'{0}'", param.Value);

						if (param.Value == null)
						{
							direction = "NULL (.NET)";
						}
						else if (param.Value == DBNull.Value)
						{
							direction = "NULL (SQL)";
						}

						builder.AppendFormat("\t{0} [{1} {2}] {3}", param.ParameterName, param.Direction, param.DbType, direction);
						builder.AppendLine();
					}

					builder.AppendLine();
				}

				return new DatabaseException(builder.ToString(), e);
			}

			return new DatabaseException(e.Message, e);
		}
	}
}
