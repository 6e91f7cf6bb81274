using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;

namespace Telrino.Data {
    /// <summary>
    /// Provides a common interface for all exceptions.
    /// </summary>
    public class DatabaseException : TelrinoException {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">Custom message brief for exception.</param>
        /// <param name="inner">The original Exception that caused the issue.</param>
        private DatabaseException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Builds a message with the SQL error details and the command with its parameter values,
        /// and keeps the original exception as the inner exception.
        /// </summary>
        public static DatabaseException Create(Exception ex, SqlCommand sqlCommand) {
            const string msgFmt = "DATABASE EXCEPTION OCCURRED!";
            var sb = new System.Text.StringBuilder(msgFmt);

            // See http://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlerror.aspx
            // errors with severity of 20 or higher
            // stops the execution of T-SQL batch and closes database connection
            // also, internal error in the SQL Server database engine
            // message = Fatal error {2} has occurred at {1} of connection {4}.
            // See sys.messages for database engine errors

            // See http://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlerror.aspx
            // message = Rule violation with severity {2} was raised by {1} procedure in procedure {4}, line {3}.
            // message = An error occurred while executing batch. Error message is: {0}.
            var sqlErr = ex as SqlException;
            if (sqlErr != null) {
                // Every error in the collection is listed, not only the first, because one batch
                // can raise several.
                for (var i = 0; i < sqlErr.Errors.Count; i++) {
                    sb.AppendLine(sqlErr.Errors[i].Message);
                }

                if (sqlErr.Procedure.Length > 0)
                    sb.AppendLine("Procedure: " + sqlErr.Procedure);

                // -1 means SQL Server reported no line for the error.
                if (sqlErr.LineNumber > -1)
                    sb.AppendLine("LineNumber: " + sqlErr.LineNumber);

                if (sqlErr.Server.Length > 0)
                    sb.AppendLine("Server: " + sqlErr.Server);
            }

            if (sqlCommand != null) {

                sb.AppendLine("SqlCmd: " + sqlCommand.CommandText);
                if (sqlCommand.Parameters != null) {
                    if (sqlCommand.Parameters.Count == 0)
                        sb.AppendLine("Params Count: 0");
                    else {
                        // Parameter values are written in plain text, so whatever the parameters
                        // hold ends up in the log.
                        for (var i = 0; i < sqlCommand.Parameters.Count; i++)
                            sb.AppendLine("Params: " + sqlCommand.Parameters[i].ParameterName + " -> " +
                                          sqlCommand.Parameters[i].Value);
                    }
                }
                else {
                    sb.AppendLine("No SQL parameters passed to this procedure.");
                }
            }
            else {
                sb.AppendLine("No sql command passed");
            }

            return new DatabaseException(sb.ToString(), ex);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="info">SerializationInfo.</param>
        /// <param name="context">StreamingContext.</param>
        protected DatabaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
