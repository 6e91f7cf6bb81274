/*
 * Wraps stored procedures as data-access methods on the partial Database class, for international
 * shipping defaults, routing rules and their routes, email transaction records, profile, address
 * and project lookups, and the data-source and data-view setup that defines tables, joins, primary
 * keys and sync fields. Each method builds SqlParameters and then does one of two things: it runs
 * the command on a SqlConnection it opens and closes itself, or it passes the parameters or a
 * ready SqlCommand to inherited helpers such as ExecuteCmd and the ExecuteAndReturnDataSet family.
 * Most methods catch exceptions, write them through TelrinoLog and return a sentinel (0, -1, false
 * or null) instead of rethrowing, so callers must check results. New row IDs come back through
 * output parameters, which are read only after the command has run. The database, data source,
 * data view and data view table IDs returned by the create and add methods are the values that the
 * later data-view methods take as arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using Telrino.Classes;
using Telrino.Classes.Logger;


namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        /// <summary>
        /// Writes international default
        /// </summary>
        /// <remarks>
        /// Default value should be Put into the database as NULL, so we pass in 
        /// zero
        /// </remarks>
        public int SetInternationalDefault(int internationalDefaultId, string description, int sedMethodId, string sedExemptNumber,
            int exportReasonId, int exportCodeId, int identificationTypeId, string identifier, int termsOfSaleTypeId, int dutyPayerTypeId,
            string dutyPayerAccountNumber, int B13AMethodId, string B13AStatementData, string canadaExportPermitNumber, string exportLicense,
            DateTime exportLicenseExpires, string importLicense, DateTime importLicenseExpires, DateTime exportLicenseStarts,
            int exportIdentificationTypeId, string exportIdentifier)
        {
            #region "MaxLength Check"
            // The length limits are checked before any connection is made. A null string passes,
            // and any string over its limit makes the method return 0 with nothing written and
            // nothing logged: a 51-character sedExemptNumber or a 101-character description each
            // return 0.
            if (sedExemptNumber != null && sedExemptNumber.Length > 50)
            {
                return 0;
            }
            if (identifier != null && identifier.Length > 50)
            {
                return 0;
            }
            if (exportLicense != null && exportLicense.Length > 100)
            {
                return 0;
            }
            if (importLicense != null && importLicense.Length > 100)
            {
                return 0;
            }
            if (description != null && description.Length > 100)
            {
                return 0;
            }
            if (dutyPayerAccountNumber != null && dutyPayerAccountNumber.Length > 100)
            {
                return 0;
            }
            #endregion
            // The connection is created outside the try so the finally block can always close it,
            // even if setting the connection string or opening it throws; Close on a connection
            // that never opened does not throw.
            SqlConnection dbConn = new SqlConnection();
            try
            {
                dbConn.ConnectionString = ConnectionString;

                SqlCommand dbCmd = new SqlCommand("SetInternationalDefault", dbConn);
                dbCmd.CommandType = CommandType.StoredProcedure;

                //Output paramenter
                SqlParameter parmID = new SqlParameter("@InternationalID", internationalDefaultId);
                // InputOutput sends the caller's ID in and carries back whatever value the
                // procedure leaves in @InternationalID, which becomes the method's result.
                parmID.Direction = ParameterDirection.InputOutput;
                dbCmd.Parameters.Add(parmID);
                //Input Paramters
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@Description", description));
                // @SEDMethodId is bound as a plain SqlParameter, so its value goes in exactly as
                // given, while the other IDs here go through NullableSqlParameter.Create.
                dbCmd.Parameters.Add(new SqlParameter("@SEDMethodId", sedMethodId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@SEDExemptNumber", sedExemptNumber));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@ExportReasonId", exportReasonId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@ExportCodeId", exportCodeId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@IdentificationTypeId", identificationTypeId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@Identifier", identifier));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@TermsOfSaleTypeId", termsOfSaleTypeId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@DutyPayerTypeId", dutyPayerTypeId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@DutyPayerAccountNumber", dutyPayerAccountNumber));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@B13AMethodId", B13AMethodId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@B13AStatementData", B13AStatementData));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@CanadaExportPermitNumber", canadaExportPermitNumber));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@ExportLicense", exportLicense));
                // Each license date is converted by DateInUserTimeZone before binding, and the
                // trailing false selects the Create overload that takes that extra flag.
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@ExportLicenseExpires", DateInUserTimeZone(exportLicenseExpires), false));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@ImportLicense", importLicense));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@ImportLicenseExpires", DateInUserTimeZone(importLicenseExpires), false));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@exportLicenseStarts", DateInUserTimeZone(exportLicenseStarts), false));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@ExportIdentificationTypeId", exportIdentificationTypeId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@ExportIdentifier", exportIdentifier));

                // The connection opens only after every parameter is attached, so a failure while
                // building parameters never leaves an open connection behind.
                dbConn.Open();
                dbCmd.ExecuteNonQuery();
                // The cast expects the procedure to leave an int in @InternationalID; a DBNull
                // there throws InvalidCastException, which the catch below logs and turns into 0.
                return (Int32)parmID.Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // Resetting the ID makes every failure return 0, the same value the length checks
                // return, rather than echoing back the ID the caller passed in.
                internationalDefaultId = 0;
            }
            finally { dbConn.Close(); }

            // Reached only through the catch, because a successful run returns from inside the
            // try.
            return internationalDefaultId;
        }

        /// <summary>
        /// Returns the name of the machine this code is running on, read from the environment
        /// rather than from the database.
        /// </summary>
        public string GetShipServerHostName()
        {
            return Environment.MachineName;
        }
        /// <summary>
        /// The host name comes from the stored settings through GetSetting, using the
        /// ConnectShipHostName key.
        /// </summary>
        public string GetConnectShipHostName()
        {
            return GetSetting(SettingType.ConnectShipHostName);
        }
        /// <summary>
        /// Returns the routes attached to one routing rule, with the rule ID as the procedure's
        /// only parameter.
        /// </summary>
        public DataSet GetRoutesByRoutingRule(int routingRuleID)
        {
            SqlParameter[] dbParams = new SqlParameter[1];
            dbParams[0] = new SqlParameter("@RoutingRuleID", routingRuleID);
            return ExecuteAndReturnDataSet("GetRoutesByRoutingRule", dbParams);
        }
        public int SetRoutingRule(int routeId, string name, string parameter1, string parameter2, string parameter3,
                                        double weightMinimum, double weightMaximum, int packageCountMinimum,
                                        int packageCountMaximum, double declaredValueMinimum, double declaredValueMaximum,
                                        bool enabled, string customerName, string customerIdentifier, int originLocationID, string destination)
        {
            SqlConnection dbConn = new SqlConnection();
            try
            {
                dbConn.ConnectionString = ConnectionString;

                SqlCommand dbCmd = new SqlCommand("SetRoutingRule", dbConn);
                dbCmd.CommandType = CommandType.StoredProcedure;
                // InputOutput lets the same parameter carry the caller's routeId in and the saved
                // rule's ID back out.
                SqlParameter parmID = new SqlParameter("@RoutingRuleID", routeId);
                parmID.Direction = ParameterDirection.InputOutput;
                dbCmd.Parameters.Add(parmID);
                // @Name and the numeric ranges are bound as plain parameters, while the optional
                // text fields, origin location and destination go through
                // NullableSqlParameter.Create.
                dbCmd.Parameters.Add(new SqlParameter("@Name", name));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@Parameter1", parameter1));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@Parameter2", parameter2));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@Parameter3", parameter3));
                dbCmd.Parameters.Add(new SqlParameter("@WeightMinimum", weightMinimum));
                dbCmd.Parameters.Add(new SqlParameter("@WeightMaximum", weightMaximum));
                dbCmd.Parameters.Add(new SqlParameter("@PackageCountMinimum", packageCountMinimum));
                dbCmd.Parameters.Add(new SqlParameter("@PackageCountMaximum", packageCountMaximum));
                dbCmd.Parameters.Add(new SqlParameter("@DeclaredValueMinimum", declaredValueMinimum));
                dbCmd.Parameters.Add(new SqlParameter("@DeclaredValueMaximum", declaredValueMaximum));
                dbCmd.Parameters.Add(new SqlParameter("@Enabled", enabled));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@CustomerName", customerName));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@CustomerIdentifier", customerIdentifier));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@OriginLocationID", originLocationID));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@Destination", destination));

                dbConn.Open();
                dbCmd.ExecuteNonQuery();
                // A non-int value left in @RoutingRuleID fails this cast, and the catch turns the
                // failure into -1.
                return (Int32)parmID.Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally { dbConn.Close(); }
            // Reached only through the catch, since a successful run returns inside the try.
            return -1;
        }
        public bool SetRoutingRuleDayOfWeek(int routingRuleDaysOfWeekID, int utilTime, int startTime)
        {
            SqlConnection dbConn = new SqlConnection();
            bool retVal = false;
            try
            {
                dbConn.ConnectionString = ConnectionString;

                SqlCommand dbCmd = new SqlCommand("SetRoutingRuleDayOfWeek", dbConn);
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.Add(new SqlParameter("@RoutingRuleDaysOfWeekID", routingRuleDaysOfWeekID));
                dbCmd.Parameters.Add(new SqlParameter("@UntilTime", utilTime));
                dbCmd.Parameters.Add(new SqlParameter("@StartTime", startTime));

                dbConn.Open();
                dbCmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally { dbConn.Close(); }
            return retVal;
        }
        /// <summary>
        /// Writes one route, keyed by routeId. There is no output parameter, so the only sign of
        /// success is that no exception was thrown.
        /// </summary>
        public bool SetRoutingRuleRoute(int routeId, int carrierId, int carrierServiceId, int billingPayerTypeID, string billingAccountNumber,
                                        bool insurance, string notes, int rateGroupID, string returnParameter, bool isDefault)
        {
            SqlConnection dbConn = new SqlConnection();
            bool retVal = false;
            try
            {
                dbConn.ConnectionString = ConnectionString;

                SqlCommand dbCmd = new SqlCommand("SetRoutingRuleRoute", dbConn);
                dbCmd.CommandType = CommandType.StoredProcedure;

                // @RouteID, @Insurance and @Default are bound as plain values; carrier, service,
                // payer, rate group and the text fields go through NullableSqlParameter.Create.
                dbCmd.Parameters.Add(new SqlParameter("@RouteID", routeId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@CarrierID", carrierId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@CarrierServiceID", carrierServiceId));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@BillingPayerTypeID", billingPayerTypeID));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@BillingAccountNumber", billingAccountNumber));
                dbCmd.Parameters.Add(new SqlParameter("@Insurance", insurance));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@Notes", notes));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@RateGroupID", rateGroupID));
                dbCmd.Parameters.Add(NullableSqlParameter.Create("@ReturnParameter", returnParameter));
                dbCmd.Parameters.Add(new SqlParameter("@Default", isDefault));

                dbConn.Open();
                dbCmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally { dbConn.Close(); }
            return retVal;
        }
        /// <summary>
        /// The shipment ID is the procedure's only input; which rows count as recent is decided by
        /// the procedure.
        /// </summary>
        public DataSet GetRecentShipments(int shipmentId)
        {
            SqlParameter[] dbParams = new SqlParameter[1];
            dbParams[0] = new SqlParameter("@shipmentID", shipmentId);
            return ExecuteAndReturnDataSet("GetRecentShipments", dbParams);
        }
        /// <summary>
        /// Takes no parameters and returns the procedure's result set as it stands.
        /// </summary>
        public DataSet ListHazardousPackagingTypes()
        {
            return ExecuteAndReturnDataSet("ListHazardousPackagingTypes");
        }
        public DataSet GetAllMessageQueues()
        {
            return ExecuteAndReturnDataSet("GetAllMessageQueues");
        }
        public int AddEmailTransaction(String sendTo, String sender, String CC, String BCC, String subject, String body, String application, String attachments, bool success)
        {
            SqlConnection dbConn = new SqlConnection();
            try
            {
                dbConn.ConnectionString = ConnectionString;
                List<SqlParameter> dbParams = new List<SqlParameter>();
                int ID = 0;
                // parmID is kept in its own variable so its Value can be read after ExecuteCmd
                // runs the command holding it.
                SqlParameter parmID = new SqlParameter("@ID", ID);
                parmID.Direction = ParameterDirection.Output;
                dbParams.Add(NullableSqlParameter.Create("@SendTo", sendTo));
                dbParams.Add(NullableSqlParameter.Create("@Sender", sender));
                dbParams.Add(NullableSqlParameter.Create("@CC", CC));
                dbParams.Add(NullableSqlParameter.Create("@BCC", BCC));
                dbParams.Add(NullableSqlParameter.Create("@Subject", subject));
                dbParams.Add(NullableSqlParameter.Create("@Body", body));
                dbParams.Add(NullableSqlParameter.Create("@Application", application));
                dbParams.Add(NullableSqlParameter.Create("@Attachment", attachments));
                dbParams.Add(new SqlParameter("@Success", success));
                dbParams.Add(parmID);
                dbConn.Open();

                // The DBNull check prevents the cast from throwing when the procedure leaves @ID
                // unset; in that case the result is 0.
                if (ExecuteCmd("AddEmailTransaction", dbParams, false))
                    return parmID.Value != System.DBNull.Value ? (int)parmID.Value : 0;
                else
                    return 0;

            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                return 0;
            }
            finally { dbConn.Close(); }
        }

        /// <summary>
        /// Sets the hyperlink mode and underline flag of one object. The result is whatever
        /// ExecuteCmd reports.
        /// </summary>
        public bool UpdateHyperlinkProperties(int objectID, int hyperlinkMode, bool underLine)
        {
            SqlParameter[] dbParams = new SqlParameter[3];

            dbParams[0] = new SqlParameter("@ObjectID", objectID);
            dbParams[1] = new SqlParameter("@HyperlinkMode", hyperlinkMode);
            dbParams[2] = new SqlParameter("@FontUnderline", underLine);

            return ExecuteCmd("UpdateHyperlinkProperties", dbParams);
        }
        public DataSet GetProfile(string activationToken)
        {
            SqlParameter[] dbParams = new SqlParameter[2];

            dbParams[0] = NullableSqlParameter.Create("@ProfileID", 0);
            dbParams[1] = NullableSqlParameter.Create("@ActivationToken", activationToken);

            return ExecuteCmdAndReturnDataSet("GetProfile", dbParams);

        }
        /// <summary>
        /// The search term is passed unchanged; any matching rules live in the procedure.
        /// </summary>
        public DataSet SearchAddresses(string searchTerm)
        {
            SqlParameter[] dbParams = new SqlParameter[1];
            dbParams[0] = new SqlParameter("@SearchTerm", searchTerm);
            return ExecuteCmdAndReturnDataSet("SearchAddresses", dbParams);
        }
        /// <summary>
        /// groups must not be null, because its Count is read outside any try.
        /// </summary>
        public DataSet GetAvailableProjects(String userName, StringCollection groups, string language)
        {
            // Builds one comma-separated list that starts with the user name and adds each group
            // in order: user u1 with groups g1 and g2 gives "u1, g1, g2", and with no groups it is
            // just "u1".
            string userGroups = userName;
            for (int i = 0; i < groups.Count; i++ )
            {
                userGroups = userGroups + ", " + groups[i];
            }
            SqlParameter[] dbParams = new SqlParameter[2];
            dbParams[0] = new SqlParameter("@UserGroupList", userGroups);
            dbParams[1] = NullableSqlParameter.Create("@Language", language);
            return ExecuteAndReturnDataSet("GetAvailableProjects", dbParams);
        }


        #region Data Views

        /// <summary>
        /// Runs the procedure as an EXEC text command with named parameters and reads the first
        /// column of the first row. It returns 0 on any error, including no rows: ExecuteScalar
        /// then returns null and unboxing it to int throws, which is logged.
        /// </summary>
        public int GetPrimaryKeyProviderType(int dataViewID, string fieldName)
        {
            SqlConnection dbConn = null;

            try
            {
                dbConn = new SqlConnection(ConnectionString);

                SqlCommand dbCmd = new SqlCommand("EXEC GetPrimaryKeyProviderType @DataViewID, @FieldName", dbConn);
                dbCmd.Parameters.AddWithValue("@DataViewID", dataViewID);
                dbCmd.Parameters.AddWithValue("@FieldName", fieldName);

                dbConn.Open();

                int result = (int)dbCmd.ExecuteScalar();

                // Closing here and again in finally is harmless, since SqlConnection.Close can be
                // called on a connection that is already closed.
                dbConn.Close();

                return result;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (dbConn != null)
                    dbConn.Close();
            }

            return 0;

        }

        /// <summary>
        /// Adds several primary-key fields in one transaction, pairing keyFields[i] with
        /// fieldProviderTypes[i]. fieldProviderTypes must be at least as long as keyFields; a
        /// shorter array throws IndexOutOfRangeException, which is logged and gives false. An empty
        /// keyFields commits an empty transaction and returns true.
        /// </summary>
        public bool AddDataViewPrimaryKeys(Int32 nPDEDataView, string[] keyFields, int[] fieldProviderTypes)
        {
            SqlConnection dbConn = null;
            bool success = true;

            try
            {
                dbConn = new SqlConnection(ConnectionString);

                // One command is built once and reused: only @FieldName and @ProviderType change
                // on each pass of the loop, and @DataViewID stays fixed.
                SqlCommand dbCmd = new SqlCommand("AddDataViewPrimaryKey", dbConn);
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.AddWithValue("@DataViewID", nPDEDataView);
                dbCmd.Parameters.Add("@FieldName", SqlDbType.NVarChar, 100);
                dbCmd.Parameters.Add("@ProviderType", SqlDbType.Int);
                dbCmd.Parameters.Add("@DataViewPrimaryKeyID", SqlDbType.Int).Direction = ParameterDirection.Output;

                dbConn.Open();
                // The transaction can only start after Open, and it must be assigned to the
                // command. SqlClient rejects a command on a connection with a pending local
                // transaction unless the command is enlisted in it.
                SqlTransaction trans = dbConn.BeginTransaction();

                dbCmd.Transaction = trans;

                for (int i = 0; i < keyFields.Length; i++)
                {
                    dbCmd.Parameters["@FieldName"].Value = keyFields[i];
                    dbCmd.Parameters["@ProviderType"].Value = fieldProviderTypes[i];

                    dbCmd.ExecuteNonQuery();

                    // The procedure signals a refused key by returning 0 as the new key ID. The
                    // first refusal stops the loop and everything before it is rolled back: for
                    // keys A, B, C where B returns 0, A is undone and C is never sent.
                    if ((int)dbCmd.Parameters["@DataViewPrimaryKeyID"].Value == 0)
                    {
                        success = false;
                        break;
                    }
                }

                if (success == true)
                {
                    trans.Commit();
                }
                else
                {
                    trans.Rollback();
                }

            }
            catch (Exception ex)
            {
                // On an exception the transaction is neither committed nor rolled back explicitly;
                // closing the connection in finally rolls back the pending local transaction.
                TelrinoLog.WriteException(ex);
                success = false;
            }
            finally
            {
                if (dbConn != null)
                    dbConn.Close();
            }

            return success;

        }

        public bool DeleteDataSource(int nPDEDatabase, int nPDEDataSource)
        {
            bool success = false;
            SqlConnection dbConn = null;

            try
            {
                dbConn = new SqlConnection(ConnectionString);

                SqlCommand dbCmd = new SqlCommand("DeleteDataSource", dbConn);
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.AddWithValue("@DatabaseID", nPDEDatabase);
                dbCmd.Parameters.AddWithValue("@DataSourceID", nPDEDataSource);
                dbCmd.Parameters.Add("@Success", SqlDbType.Bit).Direction = ParameterDirection.Output;

                dbConn.Open();

                dbCmd.ExecuteNonQuery();

                if ((bool)dbCmd.Parameters["@Success"].Value == true)
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (dbConn != null)
                    dbConn.Close();
            }

            return success;

        }

        /// <summary>
        /// Single-key form of AddDataViewPrimaryKeys. The command is built without a connection and
        /// handed to ExecuteCmd, and the output ID is then read from that same command object. No
        /// transaction wraps it, so the key stands on its own.
        /// </summary>
        public bool AddDataViewPrimaryKey(Int32 nPDEDataView, string keyField, int fieldProviderType)
        {
            bool success = true;

            try
            {
                SqlCommand dbCmd = new SqlCommand("AddDataViewPrimaryKey");
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.AddWithValue("@DataViewID", nPDEDataView);
                dbCmd.Parameters.Add("@FieldName", SqlDbType.NVarChar, 100);
                dbCmd.Parameters.Add("@ProviderType", SqlDbType.Int);
                dbCmd.Parameters.Add("@DataViewPrimaryKeyID", SqlDbType.Int).Direction = ParameterDirection.Output;
                dbCmd.Parameters["@FieldName"].Value = keyField;
                dbCmd.Parameters["@ProviderType"].Value = fieldProviderType;

                ExecuteCmd(dbCmd, false);

                // As in the batch method, a key ID of 0 means the procedure refused the key; an
                // exception, such as a DBNull output failing the cast, is logged and also returns
                // false.
                if ((int)dbCmd.Parameters["@DataViewPrimaryKeyID"].Value == 0)
                {
                    success = false;
                }

                return success;

            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;

        }

        /// <summary>
        /// Returns null after logging if the query throws, so callers must check for null before
        /// reading tables.
        /// </summary>
        public DataSet ListDataSources(int databaseID)
        {
            try
            {
                // The int is appended to the EXEC text, so databaseID 7 produces the statement
                // "EXEC ListDataSources @DatabaseID=7".
                return ExecuteSQLAndReturnDataSet("EXEC ListDataSources @DatabaseID=" + databaseID, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;

        }

        public DataSet GetDataViewFullPrimaryKeys(int dataViewID)
        {
            try
            {
                // The ID is passed by position as the procedure's first parameter, so 42 gives
                // "EXEC GetDataViewFullPrimaryKeys 42".
                string sqlString = @"EXEC GetDataViewFullPrimaryKeys " + dataViewID;

                return ExecuteSQLAndReturnDataSet(sqlString, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;

        }

        /// <summary>
        /// Returns the details for the connector with the given name, or null after logging any
        /// exception.
        /// </summary>
        public DataSet GetAvailableConnectorDetails(string szConnectorName)
        {
            try
            {
                SqlParameter[] dbParams = new SqlParameter[1];
                dbParams[0] = new SqlParameter("@Name", szConnectorName);
                return ExecuteCmdAndReturnDataSet("GetAvailableConnectorDetails", dbParams);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Lists connectors with no filter; any exception is logged and the result is null.
        /// </summary>
        public DataSet GetAvailableConnector()
        {
            try
            {
                return ExecuteAndReturnDataSet("GetAvailableConnector");
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the tables of one data view, or null after logging an exception, so callers must
        /// handle null as well as an empty set.
        /// </summary>
        public DataSet GetDataViewTables(int dataViewId)
        {
            try
            {
                SqlParameter[] dbParams = new SqlParameter[1];
                dbParams[0] = new SqlParameter("@DataViewID", dataViewId);
                return ExecuteCmdAndReturnDataSet("GetDataViewTables", dbParams);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;

        }

        public int CreateDataSourceConnector(Int32 nPDEDatabase, string szConnectorName, string szConnectorActivationURL, string szConnectorConnectString, string szUsername, string szPassword, bool bSyncDataSource)
        {
            try
            {
                SqlCommand dbCmd = new SqlCommand("CreateDataSourceConnector");
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.AddWithValue("@DatabaseID", nPDEDatabase);
                dbCmd.Parameters.AddWithValue("@DataSourceName", szConnectorName);
                dbCmd.Parameters.AddWithValue("@ConnectorName", szConnectorName);
                dbCmd.Parameters.AddWithValue("@ConnectorActivationURL", szConnectorActivationURL);
                dbCmd.Parameters.AddWithValue("@ConnectorConnectString", szConnectorConnectString);
                dbCmd.Parameters.AddWithValue("@Username", szUsername);
                dbCmd.Parameters.AddWithValue("@Password", szPassword);
                dbCmd.Parameters.AddWithValue("@Synchronize", bSyncDataSource);
                dbCmd.Parameters.Add("@DataSourceID", SqlDbType.Int).Direction = ParameterDirection.Output;


                ExecuteCmd(dbCmd, false);

                // The output is read only after ExecuteCmd has run the command; a DBNull here
                // fails the cast and the method returns 0.
                return (int)dbCmd.Parameters["@DataSourceID"].Value;

            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;

        }

        public int CreatePDEDataView(Int32 nPDEDatabase, string szDataViewName)
        {
            try
            {
                SqlCommand dbCmd = new SqlCommand("CreateDataView");
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.AddWithValue("@DatabaseID", nPDEDatabase);
                dbCmd.Parameters.AddWithValue("@DataViewName", szDataViewName);
                dbCmd.Parameters.Add("@DataViewID", SqlDbType.Int).Direction = ParameterDirection.Output;
                ExecuteCmd(dbCmd, false);

                return (int)dbCmd.Parameters["@DataViewID"].Value;

            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;

        }

        public int AddDataViewPrimaryTable(Int32 nPDEDataView, Int32 nPDEDataSource, string szTable)
        {
            try
            {


                SqlCommand dbCmd = new SqlCommand("AddDataViewPrimaryTable");
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.AddWithValue("@DataViewID", nPDEDataView);
                dbCmd.Parameters.AddWithValue("@DataSourceID", nPDEDataSource);
                dbCmd.Parameters.AddWithValue("@Table", szTable);

                dbCmd.Parameters.Add("@DataViewTableID", SqlDbType.Int).Direction = ParameterDirection.Output;

                ExecuteCmd(dbCmd, false);

                return (int)dbCmd.Parameters["@DataViewTableID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;

        }

        public int AddDataViewTable(Int32 nPDEDataView, Int32 nPDEDataSource, string szTable, Int32 JoinPDEDataViewTable, Int32 JoinType)
        {
            try
            {
                SqlCommand dbCmd = new SqlCommand("AddDataViewTable");
                dbCmd.CommandType = CommandType.StoredProcedure;

                dbCmd.Parameters.AddWithValue("@DataViewID", nPDEDataView);
                dbCmd.Parameters.AddWithValue("@DataSourceID", nPDEDataSource);
                dbCmd.Parameters.AddWithValue("@Table", szTable);
                dbCmd.Parameters.AddWithValue("@JoinDataViewTableID", JoinPDEDataViewTable);
                dbCmd.Parameters.AddWithValue("@JoinType", JoinType);
                dbCmd.Parameters.Add("@DataViewTableID", SqlDbType.Int).Direction = ParameterDirection.Output;

                ExecuteCmd(dbCmd, false);

                return (int)dbCmd.Parameters["@DataViewTableID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;

        }

        /// <summary>
        /// Registers a table or view name under a data source. Failures are only logged, and the
        /// void return gives the caller no way to tell whether the row was added.
        /// </summary>
        public void AddDataSourceTable(Int32 nPDEDataSource, string szTableOrViewName)
        {
            try
            {
                SqlCommand dbCmd = new SqlCommand("AddDataSourceTable");
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.AddWithValue("@DataSourceID", nPDEDataSource);
                dbCmd.Parameters.AddWithValue("@TableOrViewName", szTableOrViewName);

                ExecuteCmd(dbCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

        }

        public void SetDataViewTableJoinType(Int32 DataViewID, Int32 DataViewTableID, Int32 JoinType)
        {
            try
            {
                SqlCommand dbCmd = new SqlCommand("SetDataViewTableJoinType");
                dbCmd.CommandType = CommandType.StoredProcedure;

                dbCmd.Parameters.AddWithValue("@DataViewTableID", DataViewTableID);
                dbCmd.Parameters.AddWithValue("@JoinType", JoinType);

                ExecuteCmd(dbCmd, false);

            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

        }

        /// <summary>
        /// Sets the restricted flag on one data view; exceptions are logged and not reported to the
        /// caller.
        /// </summary>
        public void SetDataViewRestricted(Int32 DataViewID, Boolean Restricted)
        {
            try
            {
                SqlCommand dbCmd = new SqlCommand("SetDataViewRestricted");
                dbCmd.CommandType = CommandType.StoredProcedure;

                dbCmd.Parameters.AddWithValue("@DataViewID", DataViewID);
                dbCmd.Parameters.AddWithValue("@Restricted", Restricted);

                ExecuteCmd(dbCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

        }

        /// <summary>
        /// Sets whether a data source shows all of its tables; as with the other void setters,
        /// failures are only logged.
        /// </summary>
        public void SetDataSourceShowAllTables(Int32 DataSourceID, Boolean ShowAllTables)
        {
            try
            {
                SqlCommand dbCmd = new SqlCommand("SetDataSourceShowAllTables");
                dbCmd.CommandType = CommandType.StoredProcedure;

                dbCmd.Parameters.AddWithValue("@DataSourceID", DataSourceID);
                dbCmd.Parameters.AddWithValue("@ShowAllTables", ShowAllTables);

                ExecuteCmd(dbCmd, false);

            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

        }

        public Int32 AddDataViewTableSyncFields(Int32 PDEDataView, Int32 SourceDataViewTableID, string SourceFieldName, Int32 DestDataViewTableID, string DestFieldName)
        {
            try
            {
                SqlCommand dbCmd = new SqlCommand("AddDataViewTableSyncFields");
                dbCmd.CommandType = CommandType.StoredProcedure;

                dbCmd.Parameters.AddWithValue("@SourceDataViewTableID", SourceDataViewTableID);
                dbCmd.Parameters.AddWithValue("@SourceFieldName", SourceFieldName);
                dbCmd.Parameters.AddWithValue("@DestDataViewTableID", DestDataViewTableID);
                dbCmd.Parameters.AddWithValue("@DestFieldName", DestFieldName);
                dbCmd.Parameters.Add("@DataViewTableSyncFieldsID", SqlDbType.Int).Direction = ParameterDirection.Output;

                ExecuteCmd(dbCmd, false);

                return (int)dbCmd.Parameters["@DataViewTableSyncFieldsID"].Value;

            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;

        }

        /// <summary>
        /// Deletes one join criterion, identified within its database and data view, and returns
        /// whatever result set the procedure produces. An exception is logged and gives null.
        /// </summary>
        public DataSet DeleteDataViewJoinCriteria(Int32 nPDEDatabase, Int32 nPDEDataView, int DataViewJoinCriteriaID)
        {
            try
            {
                SqlParameter[] dbParams = new SqlParameter[3];
                dbParams[0] = new SqlParameter("@DatabaseID", nPDEDatabase);
                dbParams[1] = new SqlParameter("@DataViewID", nPDEDataView);
                dbParams[2] = new SqlParameter("@DataViewJoinCriteriaID", DataViewJoinCriteriaID);
                return ExecuteCmdAndReturnDataSet("DeleteDataViewJoinCriteria", dbParams);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;

        }

        #endregion
    }
}
