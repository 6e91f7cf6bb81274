namespace Telrino.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Telrino.Classes;
    using Telrino.Classes.Logger;
    using Telrino.Data;
    using Telrino.Models;

    /// <summary>
    /// Database interaction class.
    /// </summary>
    public partial class Database : DatabaseCore
    {

        /// <summary>
        /// Logs a request.
        /// </summary>
        /// <param name="logRequestID">The unique identifier associated with the log entry.</param>
        /// <param name="transactionID">The unique transaction identifier.</param>
        /// <param name="description">A description of the log entry.</param>
        /// <param name="type">The type of log item.</param>
        /// <param name="request">The request associated with the log entry.</param>
        /// <param name="response">The response associated with the log entry.</param>
        /// <param name="start">The starting date and time of the operation.</param>
        /// <param name="stop">The ending date and time of the operation.</param>
        /// <param name="level">The priority level of the log entry.</param>
        /// <param name="success">Indicates whether the operation succeeded or failed.</param>
        /// <returns>Returns the unique <c>int</c> identifier for the log entry.</returns>
        public int SetLogRequest(int logRequestID, int transactionID, object description, string type, string request, string response, DateTime start, DateTime stop, LogLevel level, bool? success)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // ID Parameter
            // Make the ID parameter an InputOutput param so it can be used for the update method.
            SqlParameter paraLogId = new SqlParameter("@LogRequestID", logRequestID);
            // InputOutput lets one procedure handle both cases. The caller's ID goes in, and the
            // procedure writes back the ID of the row it inserted or updated. Passing 0 is read
            // here as a request for a new row, so the returned value is the new row's ID.
            paraLogId.Direction = ParameterDirection.InputOutput;
            parameters.Add(paraLogId);

            // description is typed object so any value can be logged through its ToString(). A
            // null description throws NullReferenceException before the command runs.
            parameters.Add(NullableSqlParameter.Create("@Description", description.ToString()));
            parameters.Add(NullableSqlParameter.Create("@LogTransactionID", transactionID));
            parameters.Add(NullableSqlParameter.Create("@Request", request));
            parameters.Add(NullableSqlParameter.Create("@Response", response));
            parameters.Add(NullableSqlParameter.Create("@Type", type));
            // Level is sent as the enum member's name, not its number. Renaming a LogLevel member
            // therefore changes the stored text.
            parameters.Add(new SqlParameter("@Level", level.ToString()));
            // The false argument is passed the same way for every non-nullable DateTime in this
            // class, including Stop. Its meaning lives in NullableSqlParameter.Create.
            parameters.Add(NullableSqlParameter.Create("@Start", start, false));
            parameters.Add(NullableSqlParameter.Create("@Stop", stop, false));
            parameters.Add(NullableSqlParameter.Create("@Success", success));

            if (ExecuteCmd("SetLogRequest", parameters, false))
            {
                // The procedure may leave the output NULL, for example when nothing was written.
                // That case maps to 0, the same value returned when the command fails, so callers
                // cannot tell the two apart.
                if (paraLogId.Value == DBNull.Value)
                {
                    return 0;
                }
                // The unboxing cast requires the procedure to return an int. A bigint or decimal
                // output would throw InvalidCastException here rather than convert.
                return (int)paraLogId.Value;
            }

            return 0;
        }

        /// <summary>
        /// Gets the carrier's name from the database based upon the given carrier's ID.
        /// </summary>
        /// <param name="xmlNode">The xml node containing the carrier's (internal) id.</param>
        /// <returns>The carrier name.</returns>
        public string GetCarrierName(XmlNode xmlNode)
        {
            // A missing node yields an empty string and the database is not queried. Callers
            // therefore get "" both for an absent node and for whatever the reader returns on no
            // match.
            if (xmlNode != null)
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                // The node's raw InnerText is sent as the ID with no conversion. Any type mismatch
                // is resolved by SQL Server when it converts the value for the procedure
                // parameter.
                parameters.Add(new SqlParameter("@CarrierID", xmlNode.InnerText));
                DataSet result = ExecuteAndReturnDataSet("GetCarrier", parameters, false);

                DataRowReader row = new DataRowReader(result);
                // Only the first row of the first table is expected. How an empty result is
                // handled depends on DataRowReader.
                return row.GetString("CarrierName");
            }

            return string.Empty;
        }

        /// <summary>
        /// Same pattern as GetCarrierName, keyed by carrier service ID and reading the Description
        /// column.
        /// </summary>
        public string GetServiceName(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@CarrierServiceID", xmlNode.InnerText));
                DataSet result = ExecuteAndReturnDataSet("GetCarrierService", parameters, false);

                DataRowReader row = new DataRowReader(result);
                return row.GetString("Description");
            }

            return string.Empty;
        }

        /// <summary>
        /// Same pattern as GetCarrierName, keyed by rate group ID and reading the Description
        /// column.
        /// </summary>
        public string GetRateGroupName(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@RateGroupID", xmlNode.InnerText));
                DataSet result = ExecuteAndReturnDataSet("GetRateGroup", parameters, false);

                DataRowReader row = new DataRowReader(result);
                return row.GetString("Description");
            }

            return string.Empty;
        }


        /// <summary>
        /// Gets a user based upon a given email address.
        /// </summary>
        /// <param name="email">The email address of the user.</param>
        /// <returns>A <c>DataSet</c> containing the given user information.</returns>
        public DataSet GetUserByEmail(string email)
        {
            SqlParameter parameter = new SqlParameter("@Email", email);
            return ExecuteAndReturnDataSet("GetUserByEmail", parameter, false);
        }

        /// <summary>
        /// The procedure's integer return value is cast straight to CreateUserStatus. The enum's
        /// numeric values must stay in step with the codes the procedure returns. userId goes in as
        /// the user to update and comes back as the procedure sets it.
        /// </summary>
        public CreateUserStatus SetUser(int userId, string username, string phoneNumber, string jobTitle,
            string department, int? locationId, string profileToken, bool enabled, bool isGroup,
            bool hazardousEnabled, string fullname, int? profileId, string email, int? costCenterID, int role,
            bool isNewUser, int? accountCodeID, int? companyCodeID, int? timezoneID, int? localizationID, string ipAddress,
            DateTime lastActivity, bool? hazardousShowNotification = null)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Information
            parameters.Add(new SqlParameter("@Username", username));
            parameters.Add(NullableSqlParameter.Create("@Email", email));
            parameters.Add(new SqlParameter("@PhoneNumber", phoneNumber));
            parameters.Add(new SqlParameter("@JobTitle", jobTitle));
            parameters.Add(new SqlParameter("@Department", department));
            parameters.Add(new SqlParameter("@FullName", fullname));
            parameters.Add(new SqlParameter("@Enabled", enabled));
            parameters.Add(new SqlParameter("@IsGroup", isGroup));
            parameters.Add(new SqlParameter("@HazardousEnabled", hazardousEnabled));
            parameters.Add(NullableSqlParameter.Create("@ProfileID", profileId));
            parameters.Add(NullableSqlParameter.Create("@LocationID", locationId));
            parameters.Add(NullableSqlParameter.Create("@ProfileToken", profileToken));
            parameters.Add(NullableSqlParameter.Create("@CostCenterID", costCenterID));
            // role is a plain int, so this never produces NULL here; it only shares the helper
            // with the nullable IDs.
            parameters.Add(NullableSqlParameter.Create("@Role", role));

            // Change Status
            parameters.Add(new SqlParameter("@IsNewUser", isNewUser));

            // Default Settings
            parameters.Add(NullableSqlParameter.Create("@AccountCodeID", accountCodeID));
            parameters.Add(NullableSqlParameter.Create("@CompanyCodeID", companyCodeID));
            parameters.Add(NullableSqlParameter.Create("@TimezoneID", timezoneID));
            parameters.Add(NullableSqlParameter.Create("@LocalizationID", localizationID));
            // The optional argument defaults to null, so callers that omit it send whatever Create
            // produces for a null bool?.
            parameters.Add(NullableSqlParameter.Create("@HazardousShowNotification", hazardousShowNotification));

            parameters.Add(NullableSqlParameter.Create("@IPAddress", ipAddress));
            parameters.Add(NullableSqlParameter.Create("@LastActivity", lastActivity, false));

            // Result Parameter
            SqlParameter userResultParam = new SqlParameter("@Result", SqlDbType.Int);
            // ReturnValue captures the procedure's RETURN statement, not a result set.
            // ExecuteCmdAndReturnResult is expected to read it from here.
            userResultParam.Direction = ParameterDirection.ReturnValue;
            parameters.Add(userResultParam);

            // UserId Parameter
            SqlParameter userIdParam = new SqlParameter("@UserId", userId);
            // Set to InputOutput so the procedure can hand back the ID it assigned.
            userIdParam.Direction = ParameterDirection.InputOutput;
            parameters.Add(userIdParam);

            // An undefined return code does not throw on this cast. It becomes an unnamed
            // CreateUserStatus value.
            CreateUserStatus result = (CreateUserStatus)ExecuteCmdAndReturnResult("SetUser", parameters, false);
            return result;
        }

        public void BulkImportData(DataTable dataTable, int notifyAfter)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    // CheckConstraints makes SQL Server enforce the Users table's check and
                    // foreign key constraints during the copy; without it they are skipped. The
                    // copy runs inside the caller-owned transaction, so every batch is undone
                    // together on failure.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.CheckConstraints, transaction))
                    {
                        // set bulk copy mappings - add more or less columns as needed
                        bulkCopy.ColumnMappings.Add(0, "UserName");
                        bulkCopy.ColumnMappings.Add(1, "FullName");
                        bulkCopy.ColumnMappings.Add(2, "Phone");
                        bulkCopy.ColumnMappings.Add(3, "IsGroup");
                        bulkCopy.ColumnMappings.Add(4, "Enabled");
                        bulkCopy.ColumnMappings.Add(5, "Email");
                        bulkCopy.ColumnMappings.Add(6, "JobTitle");
                        bulkCopy.ColumnMappings.Add(7, "Department");
                        bulkCopy.ColumnMappings.Add(8, "MemorableQuestion");
                        bulkCopy.ColumnMappings.Add(9, "MemorableAnswer");
                        bulkCopy.ColumnMappings.Add(10, "Password");
                        bulkCopy.ColumnMappings.Add(11, "ProfileID");
                        bulkCopy.ColumnMappings.Add(12, "LocationID");
                        bulkCopy.ColumnMappings.Add(13, "HazardousEnabled");
                        bulkCopy.DestinationTableName = "Users";
                        // With BatchSize 100, 250 rows go over in three batches. All three still
                        // commit or roll back as one unit because of the external transaction.
                        // NotifyAfter sets how many rows pass between SqlRowsCopied events; 0
                        // disables them.
                        bulkCopy.NotifyAfter = notifyAfter;
                        bulkCopy.BatchSize = 100;
                        bulkCopy.SqlRowsCopied += new SqlRowsCopiedEventHandler(OnBulkCopyRowsAdded);

                        try
                        {
                            // write the data in the "dataTable"
                            bulkCopy.WriteToServer(dataTable);
                            // Commit happens only after every row is written. A failure partway
                            // leaves no rows behind.
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            // Rollback discards all batches already sent. The exception is logged
                            // and then rethrown, so callers see that the import failed.
                            transaction.Rollback();

                            #region Exception Handling
                            string exceptionString = string.Empty;
                            exceptionString = exceptionString + "Database: " + connection.Database + Environment.NewLine;
                            exceptionString = exceptionString + "SQL Bulk Copy to Users " + Environment.NewLine;
                            exceptionString += Environment.NewLine;

                            TelrinoLog.WriteExceptionMessage(exceptionString, e);

                            #endregion

                            throw;
                        }
                        finally
                        {
                            // Close runs on both paths. The enclosing using blocks would also
                            // dispose the connection.
                            connection.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets a user's password question and password answer.
        /// </summary>
        /// <param name="username">The user name of the user.</param>
        /// <param name="question">The security question.</param>
        /// <param name="answer">The answer to the question.</param>
        /// <returns>Returns a boolean flag indicating the success of the operation.</returns>
        public bool SetPasswordQuestionAndAnswer(string username, string question, string answer)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@UserName", username));
            parameters.Add(new SqlParameter("@Question", question));
            parameters.Add(new SqlParameter("@Answer", answer));

            return ExecuteCmd("SetPasswordQuestionAndAnswer", parameters, false);
        }

        private void OnBulkCopyRowsAdded(object sender, SqlRowsCopiedEventArgs e)
        {
            // The handler is copied-free and checked before raising, so with no subscriber the
            // bulk-copy progress event is simply dropped.
            if (this.OnBulkCopyComplete != null)
            {
                this.OnBulkCopyComplete(this, e);
            }
        }

        /// <summary>
        /// The subscribers of the public BulkCopyRowsAdded event, which adds and removes them here;
        /// null while it has none.
        /// </summary>
        private SqlRowsCopiedEventHandler OnBulkCopyComplete;

        /// <summary>
        /// Sets a user's password.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="hashedNewPassword">The hashed version of the new password.</param>
        /// <returns>Returns a boolean flag indicating the success of the operation.</returns>
        public bool SetPassword(string username, string hashedNewPassword)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@UserName", username));
            parameters.Add(new SqlParameter("@NewPassword", hashedNewPassword));

            return ExecuteCmd("SetUserPassword", parameters, false);
        }

        public bool DeleteUser(string username)
        {
            SqlParameter param = new SqlParameter("@UserName", username);
            // Returns the result reported by ExecuteDeleteQuery for this single username.
            return ExecuteDeleteQuery("DeleteUser", param, false);
        }

        /// <summary>
        /// Gets all the users within the system.
        /// </summary>
        /// <returns>A <c>DataSet</c> containing all users.</returns>
        public DataSet GetAllUsers()
        {
            return ExecuteAndReturnDataSet("GetUsers", false);
        }

        /// <summary>
        /// Gets a profile based upon the profile id.
        /// </summary>
        /// <param name="profileId">The profile Id.</param>
        /// <returns>A <c>DataSet</c> containing the profile.</returns>
        public DataSet GetProfile(int? profileId)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A null profileId is sent as NULL.
            parameters.Add(NullableSqlParameter.Create("@ProfileID", profileId, true));

            // and null for the Activation token to fill the spot of the outputed variable.
            parameters.Add(NullableSqlParameter.Create("@ActivationToken", string.Empty));

            return ExecuteAndReturnDataSet("GetProfile", parameters, false);
        }

        public DataSet GetTemplateCacheData(string templateName)
        {
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@templateName", templateName) };
            return this.ExecuteAndReturnDataSet("GetTemplateCacheData", parameters, false);
        }

        /// <summary>
        /// Get a list of 3 party names and ids
        /// </summary>
        /// <param name="thirdPartyTypeId">Type of Third Party</param>
        /// <returns>Dataset</returns>
        public DataSet GetThirdParties(int thirdPartyTypeId)
        {
            // NullableSqlParameter.Create is used with a non-nullable int, so the ID is always
            // sent as a value.
            SqlParameter[] parameters = new SqlParameter[] {
                   DatabaseCore.NullableSqlParameter.Create("@ThirdPartyTypeID", thirdPartyTypeId)
               };

            return this.ExecuteAndReturnDataSet("GetThirdParties", parameters, false);
        }

        /// <summary>
        /// Get a list of accounts and ids
        /// </summary>
        /// <returns>Dataset</returns>
        public DataSet GetAccounts()
        {
            // The carrier ID is fixed at 13 for every call, so the account list is always filtered
            // to that one carrier.
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@CarrierID", 13) };
            return this.ExecuteAndReturnDataSet("GetAccounts", parameters, false);
        }

        /// <summary>
        /// Get a list of outputs and ids
        /// </summary>
        /// <param name="carrierID">If of carrier to filter result by</param>
        /// <returns>Dataset</returns>
        public DataSet GetOutputs(int carrierID)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@CarrierID", carrierID));
            // An empty username is sent rather than omitted, because the procedure takes both
            // parameters.
            parameters.Add(NullableSqlParameter.Create("@UserName", string.Empty));

            return ExecuteAndReturnDataSet("GetOutputs", parameters, false);
        }

        /// <summary>
        /// Gets a list of Packages for a specified EndOfDay
        /// </summary>
        /// <param name="endOfDayID">The id of the EOD requested</param>
        /// <returns>Dataset</returns>
        public DataSet GetEndOfDayPackages(int endOfDayID, int accountID)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@EndOfDayID", endOfDayID));
            parameters.Add(NullableSqlParameter.Create("@AccountID", accountID));

            return ExecuteAndReturnDataSet("GetEndOfDayPackages", parameters, false);
        }

        /// <summary>
        /// Gets a list of shipments that are not on an EOD yet for a specified shipping account
        /// </summary>
        /// <param name="accountID">The id of the account wanted</param>
        /// <returns>Dataset</returns>
        public DataSet GetShipmentsToManifestGeneric(int accountID)
        {
            SqlParameter[] parameters = new SqlParameter[] {
                DatabaseCore.NullableSqlParameter.Create("AccountID", accountID),
               };

            return this.ExecuteAndReturnDataSet("GetShipmentsToManifestGeneric", parameters, false);
        }

        public DataSet GetCarrierShipmentsUsingThirdPartyHazardous(int accountID, int carrierID, int hazardousThirdPartyCarriedID, DateTime shipDate)
        {
            SqlParameter[] parameters = new SqlParameter[] {
                DatabaseCore.NullableSqlParameter.Create("AccountID", accountID),
                DatabaseCore.NullableSqlParameter.Create("CarrierID", carrierID),
                DatabaseCore.NullableSqlParameter.Create("HazardousThirdPartyCarriedID", hazardousThirdPartyCarriedID),
                DatabaseCore.NullableSqlParameter.Create("ShipDate", shipDate, false)
            };

            return this.ExecuteAndReturnDataSet("GetCarrierShipmentsUsingThirdPartyHazardous", parameters, false);
        }

        /// <summary>
        /// Gets a list of package ids that are not on an EOD yet for a specified account
        /// </summary>
        /// <param name="accountID">The id of the account wanted</param>
        /// <returns>Dataset</returns>
        public DataSet GetPackagesToManifestGeneric(int accountID, DateTime shipDate)
        {
            SqlParameter[] parameters = new SqlParameter[] {
                DatabaseCore.NullableSqlParameter.Create("AccountID", accountID),
                DatabaseCore.NullableSqlParameter.Create("ShipDate", shipDate,false),
               };

            return this.ExecuteAndReturnDataSet("GetPackagesToManifestGeneric", parameters, false);
        }
        /// <summary>
        /// Gets the id for a given Carrier and Output Type
        /// </summary>
        /// <param name="carrierId">The id of the Carrier</param>
        /// <param name="outputTypeId">The id of the Output format. 1 = Label, 2 = Commercial Invoice, 3 = Zpl Label</param>
        /// <returns>ouptut id </returns>
        public int GetOutputID(int carrierId, int outputTypeId)
        {
            // The outputs are fetched from the database and filtered in memory. Each call makes
            // one round trip regardless of output type.
            DataSet ds = this.GetOutputs(carrierId);
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
            {
                // Filter returns null when no row has the type. The result is then whatever
                // DataRowReader gives for a null row, which is expected to be 0.
                DataRow drInfo = this.Filter(outputTypeId, ds.Tables[0]);
                DataRowReader row = new DataRowReader(drInfo);
                return row.GetInt("ID");
            }

            return 0;
        }

        /// <summary>
        /// Finds the first output row of the given output type.
        /// </summary>
        /// <param name="type">The output type id.</param>
        /// <param name="outputs">The table of outputs.</param>
        /// <returns>The first matching row, otherwise null.</returns>
        private DataRow Filter(int type, DataTable outputs)
        {
            // Select() with no filter copies all rows into an array for the generic filter below.
            System.Data.DataRow[] allrows = outputs.Select();
            System.Data.DataRow[] result = this.Filter(allrows, "OutputTypeID", type, true);
            if (result.Length > 0)
            {
                return result[0];
            }
            return null;
        }

        /// <summary>
        /// useEqual is accepted but not read; every call keeps only the matching rows.
        /// </summary>
        private DataRow[] Filter(DataRow[] unfiltered, string columnName, object columnValue, bool useEqual)
        {
            System.Collections.ArrayList filteredRows = new System.Collections.ArrayList();
            foreach (System.Data.DataRow row in unfiltered)
            {
                // Equals on the boxed cell value matches only when the column's runtime type is
                // the same as the value's. An int argument only matches an Int32 column, and
                // DBNull never matches.
                if (row[columnName].Equals(columnValue))
                {
                    filteredRows.Add(row);
                }
            }
            return (System.Data.DataRow[])filteredRows.ToArray(typeof(System.Data.DataRow));
        }

        /// <summary>
        /// gets a list of different accounts that need an end of day shipment closed
        /// </summary>
        /// <returns></returns>
        public DataSet GetPendingEOD()
        {
            // A missing setting falls back to "True". Convert.ToBoolean throws FormatException for
            // any stored text other than true or false, ignoring case.
            bool waitForAllShipsBeforeEod = Convert.ToBoolean(GetSetting(SettingType.WaitForAllShipsBeforeClose, "True"));

            SqlParameter param = new SqlParameter("@WaitForAllShipsBeforeClose", waitForAllShipsBeforeEod);
            return this.ExecuteAndReturnDataSet("GetPendingEOD", param, false);
        }

        /// <summary>
        /// Gets the batch track times defined in the database server.
        /// </summary>
        /// <returns>
        /// Returns an array of three integers containing the batch track times defined in the database server settings.
        /// A time that is not set is returned as -1; all are 0 if the server has no settings row.
        /// </returns>
        public int[] GetBatchTrackTimes()
        {
            // The array starts as zeros. If GetServer returns no row, all three entries stay 0,
            // which callers must not confuse with a set time of 0.
            int[] retVal = new int[3];

            DataSet dsSetting = this.ExecuteAndReturnDataSet("GetServer", false);

            if (dsSetting != null && dsSetting.Tables.Count > 0 && dsSetting.Tables[0].Rows.Count > 0)
            {
                DataRow dr = dsSetting.Tables[0].Rows[0];

                // A NULL column maps to -1, keeping "not set" apart from a stored 0.
                if (dr["BatchTrackTime1"] != DBNull.Value)
                {
                    retVal[0] = Convert.ToInt32(dr["BatchTrackTime1"]);
                }
                else
                {
                    retVal[0] = -1;
                }

                if (dr["BatchTrackTime2"] != DBNull.Value)
                {
                    retVal[1] = Convert.ToInt32(dr["BatchTrackTime2"]);
                }
                else
                {
                    retVal[1] = -1;
                }

                if (dr["BatchTrackTime3"] != DBNull.Value)
                {
                    retVal[2] = Convert.ToInt32(dr["BatchTrackTime3"]);
                }
                else
                {
                    retVal[2] = -1;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Set Manifest Delivered
        /// </summary>
        /// <param name="shipmentID"></param>
        public void SetManifestDelivered(int shipmentID)
        {
            SqlConnection dbConnection = null;
            try
            {
                dbConnection = new SqlConnection(this.ConnectionString);

                SqlCommand sqlCommand = new SqlCommand("SetManifestDelivered", dbConnection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                // The cast to object selects the AddWithValue overload; the parameter is inferred
                // as int.
                sqlCommand.Parameters.AddWithValue("@ShipmentID", (object)shipmentID);

                // The connection opens only after the command is built, so a construction error
                // never leaves an open connection. The finally block closes it either way.
                dbConnection.Open();
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// Get list of organizations with manifests not completely delivered
        /// </summary>
        /// <returns></returns>
        public DataRowCollection GetOrganizationsWithUndeliveredManifests()
        {
            DataSet ds = ExecuteAndReturnDataSet("GetOrganizationsWithUndeliveredManifests", false);
            // Assumes the procedure always returns at least one table. An empty DataSet would
            // throw IndexOutOfRangeException here.
            return ds.Tables[0].Rows;
        }

        /// <summary>
        /// Get the undelivered manifest information that will be e-mailed.
        /// </summary>
        /// <param name="organizationID"></param>
        /// <returns></returns>
        public DataRow GetUndeliveredManifestInformation(int organizationID)
        {
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@OrganizationID", organizationID) };

            DataSet ds = ExecuteAndReturnDataSet("GetUndeliveredManifestInformation", parameters, false);
            // Only the first row is returned, even if the organization has several.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0];
            }
            else
            {
                // No row is treated as an error instead of a null return. The message names
                // GetManifestInformation, not the procedure that was called.
                throw new ApplicationException("Stored procedure GetManifestInformation returned no rows.");
            }
        }

        /// <summary>
        /// Gets a list of pending/active Tasks in the system, Server Side Background Tasks
        /// </summary>
        /// <returns>A list containing the pending/active Tasks in the system, empty if there are no Tasks.</returns>
        public List<Task> GetTasks()
        {
            List<Task> tasks = new List<Task>();
            // An ID of 0 asks the shared GetTasks procedure for the full list, while a positive ID
            // narrows it to one task.
            SqlParameter param = DatabaseCore.NullableSqlParameter.Create("@ID", 0);
            DataSet ds = ExecuteAndReturnDataSet("GetTasks", param, false);

            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    tasks.Add(new Task(row));
                }
            }
            return tasks;
        }

        /// <summary>
        /// Gets a Task based on id
        /// </summary>
        /// <returns>A Task object containing the fetched Task from the get call, otherwise null if no Task exists for Id.</returns>
        public Task GetTask(int taskId)
        {
            SqlParameter param = new SqlParameter("@ID", taskId);
            DataSet ds = ExecuteAndReturnDataSet("GetTasks", param, false);

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return new Task(ds.Tables[0].Rows[0]);
            }

            return null;
        }

        /// <summary>
        /// Gets a TaskType based on id
        /// </summary>
        /// <returns>A TaskType object containing the fetched TaskType from the get call, otherwise null if no TaskType exists for Id.</returns>
        public Task.TaskType GetTaskType(int id)
        {
            DataSet ds = ExecuteAndReturnDataSet("GetTaskTypes", false);

            if (ds != null && ds.Tables.Count > 0)
            {
                // The int is formatted into the Select filter, so only numeric IDs can reach the
                // expression. The whole task type list is loaded and filtered in memory.
                DataRow[] rows = ds.Tables[0].Select("ID=" + id);

                if (rows.Length > 0)
                    return new Task.TaskType(rows[0]);
            }

            return null;
        }
        
        /// <summary>
        /// Adds/Updates a TaskHistory
        /// </summary>
        /// <returns>The ID of the updated/inserted TaskHistory</returns>
        public int SetTaskHistory(int id, int taskid, string serverName, DateTime started, DateTime? finished, int? duration)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            SqlParameter paraTaskHistoryId = new SqlParameter("@ID", id);
            paraTaskHistoryId.Direction = ParameterDirection.InputOutput;
            parameters.Add(paraTaskHistoryId);

            parameters.Add(NullableSqlParameter.Create("@TaskID", taskid));
            // Both times are converted to the user's time zone before saving. Finished may be null
            // while the task is still running.
            parameters.Add(NullableSqlParameter.Create("@Started", DateInUserTimeZone(started), false));
            parameters.Add(NullableSqlParameter.Create("@Finished", DateInUserTimeZone(finished), true, false));
            parameters.Add(NullableSqlParameter.Create("@Duration", duration));            
            parameters.Add(NullableSqlParameter.Create("@ServerName", serverName));

            if (ExecuteCmd("SetTaskHistory", parameters, false))
            {
                // Unlike SetLogRequest, a NULL output ID is not handled here. A DBNull value would
                // make this cast throw.
                return (int)paraTaskHistoryId.Value;
            }

            return 0;
        }
            
        /// <summary>
        /// Gets the last shipment for a given user
        /// </summary>
        /// <param name="userName">The username of the user.</param>
        /// <returns>A DataSet containing the last shipment.</returns>
        public DataSet GetLastShipment(string userName)
        {
            SqlParameter parameter = DatabaseCore.NullableSqlParameter.Create("@UserName", userName);
            return ExecuteAndReturnDataSet("GetLastShipment", parameter, false);
        }

        /// <summary>
        /// Gets a dataset containing the active user count within the given number of minutes (3 if zero).
        /// </summary>
        /// <returns>A DataSet containing the number of active users within the system in the given number of minutes.</returns>
        public DataSet GetActiveUserCount(int numberOfMinutes)
        {
            // 0 means "use the default": 0 becomes 3 minutes. Negative values pass through
            // unchanged.
            numberOfMinutes = numberOfMinutes.Equals(0) ? 3 : numberOfMinutes;
            SqlParameter parameter = new SqlParameter("@NumberOfMinutes", numberOfMinutes);
            return ExecuteAndReturnDataSet("GetActiveUserCount", parameter, false);
        }

        /// <summary>
        /// Gets the weekly shipping totals.
        /// </summary>
        /// <returns>Collection of weekly shipping totals.</returns>
        public DataSet GetShippingTotals()
        {
            return ExecuteAndReturnDataSet("GetShippingTotals", false);
        }

        public DataSet GetArchivedShippingTotals()
        {
            return ExecuteAndReturnDataSet("GetArchivedShippingTotals", false);
        }

        public DataSet GetPendingCount()
        {
            return ExecuteAndReturnDataSet("GetPendingCount", false);
        }

        /// <summary>
        /// Gets the total shipments queued with errors for the current day.
        /// </summary>
        /// <returns>Returns a collection of todaysqueued shipments with errors.</returns>
        public DataSet GetPendingErrorsCount()
        {
            return ExecuteAndReturnDataSet("GetPendingErrorsCount", false);
        }

        /// <summary>
        /// Gets the current average processing time of queued shipments.
        /// </summary>
        /// <returns>Returns the average processing time of queued shipments within the given number of hours.</returns>
        public DataSet GetAverageProcessingTime(int numberOfHours)
        {
            SqlParameter parameter = new SqlParameter("@NumberOfHours", numberOfHours);
            DataSet retVal = ExecuteAndReturnDataSet("GetAverageProcessingTime", parameter, false);

            if (retVal != null && retVal.Tables.Count > 0)
            {
                foreach (DataRow dr in retVal.Tables[0].Rows)
                {
                    DataRowReader data = new DataRowReader(dr);
                    if (data.GetIsNull("AverageProcessingTime"))
                    {
                        // NULL averages, such as when nothing was processed in the window, are
                        // rewritten to 0 in the returned table, so callers never see DBNull here.
                        dr["AverageProcessingTime"] = 0;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets the number of shipments based on the given number of days.
        /// </summary>
        /// <param name="numberOfDays"></param>
        /// <returns>Returns the volume of shipments in the past given number of days.</returns>
        public DataSet GetShippingVolume(int numberOfDays)
        {
            // 0 becomes a 7-day window; any other value, including negatives, is sent as given.
            numberOfDays = numberOfDays.Equals(0) ? 7 : numberOfDays;
            SqlParameter parameter = new SqlParameter("@NumberOfDays", numberOfDays);
            return ExecuteAndReturnDataSet("GetShippingVolume", parameter, false);
        }

        /// <summary>
        /// Gets the total amount of shipments per carrier per week
        /// </summary>
        /// <returns>Returns the a collection of shipments per carrier per week.</returns>
        public DataSet GetCarrierBreakdown()
        {
            return ExecuteAndReturnDataSet("GetCarrierBreakdown", false);
        }

        /// <summary>
        /// Sets a boolean flag as to whether or not multi-selection is enabled on a project. 
        /// </summary>
        /// <param name="projectID">The unique project identifier.</param>
        /// <param name="multiSelect">A boolean flag indicating whether or not multi-selection is enabled.</param>
        public void SetSearchMultiSelect(int projectID, bool? multiSelect)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@ProjectID", projectID));
            // A null multiSelect is sent as NULL.
            parameters.Add(NullableSqlParameter.Create("@MultiSelect", multiSelect));
            ExecuteCmd("SetSearchMultiSelect", parameters, false);
        }

        /// <summary>
        /// Gets the project pages.
        /// </summary>
        /// <param name="szXML">The sz XML.</param>
        /// <param name="pageType">Type of the page.</param>
        /// <returns></returns>
        private DataSet GetProjectPages(string szXML, int pageType)
        {
            try
            {
                // Single quotes are doubled so the XML stays inside the quoted T-SQL literal; a
                // null input becomes an empty string.
                string safeXml = (szXML ?? string.Empty).Replace("'", "''");
                // The page type is formatted with the current culture. For an int that gives plain
                // digits with a leading '-' when negative.
                string queryString = "EXEC GetProjectPages @ProjectIDs='" + safeXml + "', @PageType=" + pageType.ToString();
                return ExecuteSQLAndReturnDataSet(queryString, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            // Any failure is logged and reported as null, and callers treat that the same as "no
            // pages".
            return null;
        }

        /// <summary>
        /// Gets a boolean flag as to whether or not multi-selection is enabled on a project. 
        /// </summary>
        /// <param name="projectID">The unique project identifier.</param>
        /// <returns>A boolean flag indicating whether or not multi-selection is enabled.</returns>
        public bool GetProjectSearchPageMultiSelect(int projectID)
        {
            try
            {
                // Builds <ProjectIDs><ProjectID id="n"/></ProjectIDs>, the one-project form of the
                // XML list GetProjectPages takes.
                StringBuilder szXml = new StringBuilder(200);
                szXml.Append("<ProjectIDs>");
                szXml.Append("<ProjectID id=\"");
                szXml.Append(projectID.ToString());
                szXml.Append("\"/>");
                szXml.Append("</ProjectIDs>");

                // 16 is the page type whose row carries the MultiSelect flag.
                DataSet ds = GetProjectPages(szXml.ToString(), 16);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Only the first row is read. Convert.ToBoolean throws on DBNull, and that
                    // exception is caught below and turned into false.
                    bool retVal = Convert.ToBoolean(ds.Tables[0].Rows[0]["MultiSelect"]);
                    return retVal;
                }

            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            // false is returned both when no page exists and on any error.
            return false;
        }

        /// <summary>
        /// Gets the page layout.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <returns></returns>
        public DataSet GetPageLayout(int projectId)
        {
            SqlParameter parameter = new SqlParameter("@ProjectID", projectId);
            return ExecuteAndReturnDataSet("GetDeploymentPages", parameter, false);
        }

        /// <summary>
        /// Gets the data view layout.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <returns></returns>
        public DataSet GetDataViewLayout(int projectId)
        {
            SqlParameter parameter = new SqlParameter("@ProjectID", projectId);
            return ExecuteAndReturnDataSet("GetLayouts", parameter, false);
        }

        public int SetDataviewLayout(int DataViewID, int ProjectID, int LayoutType, bool ShowTabs, bool ShowResults, int RightPanelWidth, int ItemsPanelHeight, int DataPanelHeight, int SearchPanelHeight, int LeftPanelWidth, int layoutID)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            SqlParameter paraLayoutId = new SqlParameter("@LayoutId", layoutID);
            paraLayoutId.Direction = ParameterDirection.InputOutput;
            parameters.Add(paraLayoutId);
            parameters.Add(new SqlParameter("@DataViewID", DataViewID));
            parameters.Add(new SqlParameter("@ProjectID", ProjectID));
            parameters.Add(new SqlParameter("@LayoutType", LayoutType));
            parameters.Add(new SqlParameter("@ShowTabs", ShowTabs));
            parameters.Add(new SqlParameter("@ShowResults", ShowResults));
            parameters.Add(new SqlParameter("@RightPanelWidth", RightPanelWidth));
            parameters.Add(new SqlParameter("@ItemsPanelHeight", ItemsPanelHeight));
            parameters.Add(new SqlParameter("@DataPanelHeight", DataPanelHeight));
            parameters.Add(new SqlParameter("@SearchPanelHeight", SearchPanelHeight));
            parameters.Add(new SqlParameter("@LeftPanelWidth", LeftPanelWidth));

            if (ExecuteCmd("SetLayoutJson", parameters, false))
            {
                // Like SetTaskHistory, this assumes the procedure writes a non-NULL int back to
                // @LayoutId.
                return (int)paraLayoutId.Value;
            }

            return 0;
        }

        /// <summary>
        /// Sets a pages layout to the the database. 
        /// </summary>
        /// <param name="isDataView">if set to <c>true</c> [is data view].</param>
        /// <param name="pageId">The page id.</param>
        /// <param name="tabOrder">The tab order.</param>
        /// <param name="name">The name.</param>
        /// <param name="pageType">Type of the page.</param>
        /// <param name="panelType">Type of the panel.</param>
        /// <param name="panelHeight">Height of the panel.</param>
        /// <param name="panelWidth">Width of the panel.</param>
        public void SetPageLayout(bool isDataView, int dataViewID, int? parentDataViewId, int pageId, int tabOrder, string name, int pageType, int panelType, int panelHeight, int panelWidth)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@IsDataView", isDataView));
            parameters.Add(new SqlParameter("@DataViewID", dataViewID));
            // The parent is optional; a null parentDataViewId lets Create build the parameter for
            // a missing parent.
            parameters.Add(NullableSqlParameter.Create("@ParentDataViewID", parentDataViewId));
            parameters.Add(new SqlParameter("@PageID", pageId));
            parameters.Add(new SqlParameter("@TabOrder", tabOrder));
            parameters.Add(new SqlParameter("@Name", name));
            parameters.Add(new SqlParameter("@PageType", pageType));
            parameters.Add(new SqlParameter("@PanelType", panelType));
            parameters.Add(new SqlParameter("@PanelHeight", panelHeight));
            parameters.Add(new SqlParameter("@PanelWidth", panelWidth));

            ExecuteCmd("SetDeploymentPages", parameters, false);
        }

        /// <summary>
        /// Sets the message queue.
        /// </summary>
        /// <param name="functionID">The function ID.</param>
        /// <param name="disabled"></param>
        /// <returns></returns>
        public int SetMessageQueue(int functionID, bool disabled)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@FunctionID", functionID));
            parameters.Add(new SqlParameter("@Disabled", disabled));

            // The success flag is mapped to 1 or 0 as an int; no row count or ID from the
            // procedure is returned.
            return ExecuteCmd("SetMessageQueue", parameters, false)
                ? 1
                : 0;
        }
    }
}
