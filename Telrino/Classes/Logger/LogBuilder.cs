using System;
using System.Linq;
using System.Text;

namespace Telrino.Classes.Logger
{
    /// <summary>
    /// Logbuilder that writes to it's own logger instance;
    /// </summary>
    public class LogBuilder
    {
        /// <summary>
        /// The string buffer the transaction writes to.
        /// </summary>
        private StringBuilder _sb;

        /// <summary>
        /// The log level required to write the logbuilder via the logger instance.
        /// </summary>
        private LogLevel _level;

        /// <summary>
        /// The logger.
        /// </summary>
        private TelrinoLog _logger;

        /// <summary>
        /// Stores the time stamp value for each write.
        /// </summary>
        private DateTime timeStamp = DateTime.Now;

        /// <summary>
        /// Used for storing the last created date of the object.
        /// </summary>
        private DateTime timeStarted = DateTime.Now;

        /// <summary>
        /// Whether to clear the string buffer when writing to a logger instance.
        /// </summary>
        private bool _clearOnWrite = true;

        /// <summary>
        /// Creates a new instance object with an active buffer at error level.
        /// </summary>
        public LogBuilder()
        {
            _sb = new StringBuilder();
            _level = LogLevel.Error;
            _clearOnWrite = true;
        }

        /// <summary>
        /// Creates a new instance object using the logger and level.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="level"></param>
        /// <param name="clearOnWrite"></param>
        public LogBuilder(TelrinoLog logger, LogLevel level, Boolean clearOnWrite = true)
        {
            _logger = logger;
            _level = level;
            _clearOnWrite = clearOnWrite;

            // The buffer exists only when the level is enabled on the logger; every append checks
            // for null, so disabled levels cost nothing.
            if (logger != null && level <= logger.Level)
                _sb = new StringBuilder();
        }


        /// <summary>
        /// Creates a new instance object using the tenant and level.
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="level"></param>
        /// <param name="clearOnWrite"></param>
        public LogBuilder(TenantContext tenant, LogLevel level, Boolean clearOnWrite = true)
        {
            // A null tenant leaves the buffer null and the builder inactive.
            if (tenant != null)
            {
                _logger = tenant.Logger;
                _level = level;
                _clearOnWrite = clearOnWrite;

                if (level <= _logger.Level)
                    _sb = new StringBuilder();
            }
        }

        /// <summary>
        /// Appends a datatable to the buffer (not dispsosed).
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="dt"></param>
        /// <param name="maximumRowsToWrite"></param>
        public void AppendLine(String commandText, System.Data.DataTable dt, int maximumRowsToWrite = 15)
        {
            if (_sb != null && dt != null)
            {
                try
                {
                    var dtStringBuilder = new StringBuilder();
                    // A maximum of zero or less shows all rows in both passes below, though the
                    // header count reports zero.
                    var writeCount = dt.Rows.Count > maximumRowsToWrite ? maximumRowsToWrite : dt.Rows.Count;
                    dtStringBuilder.AppendFormat("{0} ({1} of {2} shown):{3}", commandText, writeCount, dt.Rows.Count, Environment.NewLine);

                    // Get the register with bigger space for all columns
                    int[] columnSizes = new int[dt.Columns.Count];
                    int i = 0;
                    int rowCounter = 0;
                    foreach (System.Data.DataColumn dc in dt.Columns)
                    {
                        columnSizes[i] = dc.ColumnName.Length;
                        rowCounter = 0;
                        // Column widths are measured over the same rows that are printed, so
                        // unprinted long values do not widen the table.
                        foreach (System.Data.DataRow dr in dt.Rows)
                        {
                            if (!dr.IsNull(i))
                            {
                                int compareLength = dr[i].ToString().Length;
                                if (compareLength > columnSizes[i])
                                {
                                    columnSizes[i] = compareLength;
                                }
                            }
                            if (maximumRowsToWrite > 0)
                            {
                                if (++rowCounter >= maximumRowsToWrite)
                                {
                                    rowCounter = 0;
                                    break;
                                }
                            }
                        }
                        i++;
                    }

                    // First the column separator
                    dtStringBuilder.AppendLine();

                    // Then the message header
                    for (int col = 0; col < dt.Columns.Count; col++)
                    {
                        // Each column is padded to its widest value plus two spaces of gap.
                        dtStringBuilder.Append(dt.Columns[col].ColumnName.PadRight(columnSizes[col] + 2));
                    }
                    dtStringBuilder.AppendLine();

                    // Then the message body
                    rowCounter = 0;
                    foreach (System.Data.DataRow dtrow in dt.Rows)
                    {
                        for (int col = 0; col < dt.Columns.Count; col++)
                        {
                            if (!dtrow.IsNull(col))
                            {
                                dtStringBuilder.Append(dtrow[col].ToString().PadRight(columnSizes[col] + 2));
                            }
                            else
                            {
                                // Null cells are printed as blanks of the full column width to
                                // keep alignment.
                                dtStringBuilder.Append(new String(' ', columnSizes[col] + 2));
                            }
                        }
                        dtStringBuilder.AppendLine();

                        if (maximumRowsToWrite > 0)
                        {
                            if (++rowCounter >= maximumRowsToWrite)
                            {
                                rowCounter = 0;
                                break;
                            }
                        }
                    }
                    this.AppendLine(dtStringBuilder.ToString());
                }
                catch (Exception ex)
                {
                    var message = string.Format("{0}: {1}", ex.GetType().Name, ex.Message);
                    this.AppendLine(message);
                }
            }
        }

        public void AppendLine(string commandText, System.Data.DataSet ds, int maximumRowsToWrite = 15)
        {
            if (_sb != null && ds != null && ds.Tables.Count > 0)
                this.AppendLine(commandText, ds.Tables[0], maximumRowsToWrite);
        }

        /// <summary>
        /// Appends the string onto the string buffer.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public void Append(String str)
        {
            if (_sb != null)
                _sb.Append(str);
        }

        /// <summary>
        /// Appends the string onto the string buffer using format.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public void AppendFormat(String str, params object[] args)
        {
            if (_sb != null)
                _sb.AppendFormat(str, args);
        }

        /// <summary>
        /// Appends string buffer onto the string buffer.
        /// </summary>
        /// <param name="stringBuilder"></param>
        /// <returns></returns>
        public void AppendLine(StringBuilder stringBuilder)
        {
            if (_sb != null && stringBuilder != null)
            {
                _sb.Append(stringBuilder.ToString());
                _sb.AppendLine();
            }
        }

        /// <summary>
        /// Appends an new line onto the string buffer.
        /// </summary>
        /// <returns></returns>
        public void AppendLine()
        {
            if (_sb != null)
                _sb.AppendLine();
        }

        /// <summary>
        /// Appends a string with a line and time stamp onto the string buffer.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public void AppendLine(String str)
        {
            if (_sb != null)
            {
                // Write the timestamp if the indicator is all or included
                if (TimeStamps == Logger.TimeStamps.All)
                {
                    // Each timestamped line also shows the milliseconds since the previous one;
                    // reading TimeStamp resets that timer.
                    _sb.AppendFormat("{0}: {1} ({2}ms).", FormatDateTime(DateTime.Now), str, TimeStamp);
                    _sb.AppendLine();
                }
                else
                {
                    _sb.AppendLine(str);
                }
            }
        }

        /// <summary>
        /// Appends a string with a line and time stamp onto the string buffer with custom format.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public void AppendFormatAndLine(String str, params object[] args)
        {
            if (_sb != null)
            {
                // Write the timestamp if the indicator is all or included
                if (TimeStamps == Logger.TimeStamps.All)
                {
                    _sb.AppendFormat("{0}: {1} ({2}ms).", FormatDateTime(DateTime.Now), string.Format(str, args), TimeStamp);
                }
                else
                {
                    _sb.AppendFormat(str, args);
                }
                _sb.AppendLine();
            }
        }

        private string FormatDateTime(DateTime dt)
        {
            // "yyy" gives at least three year digits, so a four-digit year prints in full.
            return dt.ToString("yyy/MM/dd HH:mm:ss.fff");
        }

        /// <summary>
        /// Writes the string buffer to the logger - emptying the buffer.
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public void WriteTransactionEvent(String description)
        {
            try
            {
                if (_sb != null && _logger != null)
                {
                    var transactionDetails = _sb.ToString();
                    if (!String.IsNullOrEmpty(transactionDetails))
                    {
                        // Write the time stamp at the end
                        transactionDetails += Environment.NewLine;
                        if (TimeStamps == Logger.TimeStamps.All || TimeStamps == Logger.TimeStamps.TotalOnly)
                        {
                            transactionDetails += String.Format("Time taken {0}(ms).", (DateTime.Now - timeStarted).TotalMilliseconds);
                        }

                        _logger.WriteTransactionEvent(transactionDetails, description, _level);

                        // With clearOnWrite false the same content is written again on the next
                        // call along with anything appended.
                        if (_clearOnWrite)
                            _sb.Clear();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Gets the time delta in milliseconds since the builder was created the last time the timer was used (and clears the timer).
        /// </summary>
        /// <returns>The value of the time taken since the last time used in milliseconds.</returns>
        private double TimeStamp
        {
            get
            {
                // This getter has a side effect: each read restarts the interval.
                var returnValue = (DateTime.Now - timeStamp).TotalMilliseconds;
                timeStamp = DateTime.Now;

                return returnValue;
            }
        }

        /// <summary>
        /// Returns the contents of the string buffer.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (_sb != null)
                return _sb.ToString();

            return String.Empty;
        }

        /// <summary>
        /// Indicates whether the string buffer exists.
        /// </summary>
        public bool IsActive
        {
            get { return _sb != null; }
        }

        /// <summary>
        /// Indication of whether to write the timestamps
        /// </summary>
        public TimeStamps TimeStamps { get; set; }
    }

    /// <summary>
    /// Wraps built in client inspectors to use new log builder.
    /// </summary>
    public class WCFClientLogger : System.ServiceModel.Dispatcher.IClientMessageInspector, System.ServiceModel.Description.IEndpointBehavior
    {
        public string Request { get; private set; }

        public TelrinoLog Logger { get; set; }

        public DateTime Start { get; set; }

        public string Description { get; set; }

        public LogLevel LogLevel { get; set; }

        public WCFClientLogger(TelrinoLog logger, string description, LogLevel logLevel)
        {
            Logger = logger;
            Description = description;
            LogLevel = logLevel;
        }

        #region IClientMessageInspector members
        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            // Nothing is logged unless BeforeSendRequest ran first on this instance; each call's
            // request and start time come back through its own correlation state.
            var state = correlationState as Tuple<string, DateTime>;
            var requestText = state != null ? state.Item1 : this.Request;
            var start = state != null ? state.Item2 : this.Start;
            if (reply != null && requestText != null && Logger != null)
            {
                Logger.WriteTransactionRequestAndResponse(this.Description, requestText, reply.ToString(), start, DateTime.Now, LogLevel, null);
            }
        }

        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, System.ServiceModel.IClientChannel channel)
        {
            // Message.ToString is taken before the message is sent, capturing the request text for
            // the pair logged on reply.
            var requestText = request.ToString();
            var start = DateTime.Now;
            Request = requestText;
            Start = start;
            return Tuple.Create(requestText, start);
        }
        #endregion IClientMessageInspector members

        #region IEndpointBehavior members
        public void AddBindingParameters(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        { }

        public void ApplyClientBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
        {
            // Registering the behavior adds this same instance as the inspector, so its state is
            // shared by every call on the endpoint.
            clientRuntime.MessageInspectors.Add(this);
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
        { }

        public void Validate(System.ServiceModel.Description.ServiceEndpoint endpoint)
        { }
        #endregion IEndpointBehavior members
    } // end class WCFClientLogger
}
