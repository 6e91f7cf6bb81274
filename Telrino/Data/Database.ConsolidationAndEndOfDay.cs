/*
 * Wraps the stored procedures and one inline update behind consolidated shipments, broker notices,
 * user localization, unit and currency aliases, shipping keys and end-of-day closing. Data-set
 * reads go through ExecuteAndReturnDataSet. Calls that need an output parameter, a scalar or a row
 * count open their own SqlConnection from ConnectionString and close it in a finally block.
 * Slow-changing lookups sit behind MethodCache and store only non-null results. Most methods log
 * failures through TelrinoLog and return a default such as null, an empty string, zero or false,
 * but several let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

using Telrino.Classes;
using Telrino.Classes.Logger;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {

    #region Consolidated Shipments

        /// <summary>
        /// Gets the consolidated shipment basic
        /// </summary>
        /// <param name="consolidatedShipmentID">The consolidated shipment ID.</param>
        /// <returns></returns>
        public DataSet GetConsolidatedShipmentBasic(int consolidatedShipmentID)
        {
            // Stays null when the procedure call throws, so callers must check for null before
            // reading its tables.
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@ConsolidatedShipmentID", consolidatedShipmentID) };
                dataSet = ExecuteAndReturnDataSet("GetConsolidatedShipmentBasic", parameters);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Asks the procedure for a reference string built from a destination address, carrier
        /// service, shipment date, user, payer type and account, and reads it back through an
        /// NVarChar output parameter; string.Empty is the result when any step throws, including
        /// opening the connection.
        /// </summary>
        public string GetConsolidatedShipmentPackageReference(
            string address1,
            string address2,
            string address3,
            string city,
            string region,
            string postalCode,
            string countryCode,
            int carrierServiceID,
            DateTime shipmentDate,
            string userName,
            int payerTypeID,
            string accountNumber)
        {
            SqlConnection sqlConnection = null;
            string value = string.Empty;

            try
            {
                // These must match the caller the create the connection
                sqlConnection = new SqlConnection(this.ConnectionString);

                SqlCommand comm = new SqlCommand("GetConsolidatedShipmentPackageReference", sqlConnection);
                comm.CommandType = CommandType.StoredProcedure;

                // Required fields go in through AddWithValue, so a null string leaves that
                // parameter without a value and the procedure falls back to its default or fails;
                // the optional Address2 and Address3 go through NullableSqlParameter.Create
                // instead.
                comm.Parameters.AddWithValue("@Address1", address1);
                comm.Parameters.Add(Database.NullableSqlParameter.Create("@Address2", address2));
                comm.Parameters.Add(Database.NullableSqlParameter.Create("@Address3", address3));
                comm.Parameters.AddWithValue("@City", city);
                comm.Parameters.AddWithValue("@Region", region);
                comm.Parameters.AddWithValue("@PostalCode", postalCode);
                comm.Parameters.AddWithValue("@CountryCode", countryCode);
                comm.Parameters.AddWithValue("@CarrierServiceID", carrierServiceID);
                comm.Parameters.Add(Database.NullableSqlParameter.Create("@ShipmentDate", shipmentDate, true));
                comm.Parameters.AddWithValue("@UserName", userName);
                comm.Parameters.AddWithValue("@PayerTypeID", payerTypeID);
                comm.Parameters.AddWithValue("@AccountNumber", accountNumber);

                // An output parameter of this type needs a declared size, and 100 characters
                // bounds the reference that can be read back.
                comm.Parameters.Add("@ConsolidatedPackageReference", SqlDbType.NVarChar, 100).Direction = ParameterDirection.Output;

                sqlConnection.Open();
                comm.ExecuteNonQuery();

                // A NULL output arrives as DBNull.Value, whose ToString() is the empty string, so
                // a missing reference and a failed call both yield string.Empty.
                value = comm.Parameters["@ConsolidatedPackageReference"].Value.ToString();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                // The null check covers a failure in the SqlConnection constructor, when there is
                // nothing to close; Close on a connection that never opened does nothing.
                if (sqlConnection != null)
                {
                    // Force close the connection
                    sqlConnection.Close();
                }
            }
            return value;
        }

        /// <summary>
        /// Returns the ID column of every row in the first result table as an int array; the array
        /// is empty, never null, when the set is null, has no tables or the call fails.
        /// </summary>
        public int[] GetShipmentIDsByConsolidatedShipmentID(int consolidatedShipmentID)
        {
            ArrayList shipmentIDs = new ArrayList();

            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@ConsolidatedShipmentID", consolidatedShipmentID) };

                DataSet dataSet = ExecuteAndReturnDataSet("GetShipmentIDsByConsolidatedShipmentID", parameters);
                // Each guard avoids a null or index error on an empty result, and only Tables[0]
                // is read even if the procedure returns more tables.
                if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
                {
                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        DataRowReader dataRow = new DataRowReader(row);
                        // IDs are kept in result order; if a row throws partway, the IDs read
                        // before it are still returned after the exception is logged.
                        shipmentIDs.Add(dataRow.GetInt("ID"));
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            // ToArray(typeof(int)) copies the boxed values into a typed array, which the as cast
            // exposes as int[].
            return shipmentIDs.ToArray(typeof(int)) as int[];
        }
    #endregion

    #region Transactional Address List

        /// <summary>
        /// Fetches one transactional address by ID as a raw DataSet, or null after a logged
        /// failure.
        /// </summary>
        public DataSet GetTransactionalAddress(int transactionalAddressID)
        {
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@TransactionalAddressID", transactionalAddressID) };
                dataSet = ExecuteAndReturnDataSet("GetTransactionalAddress", parameters);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        #endregion

    #region Broker

        /// <summary>
        /// Sets the shipment broker notification sent.
        /// </summary>
        /// <param name="shipmentID">The shipment ID.</param>
        /// <returns></returns>
        public bool SetShipmentBrokerNotificationSent(int shipmentID)
        {
            // Holds the affected-row count; it is reset to 0 in the catch so a failure reports
            // false.
            int RowCount = 0;
            SqlConnection con = null;
            try
            {
                // These must match the caller the create the connection
                con = new SqlConnection(this.ConnectionString);

                SqlCommand comm = new SqlCommand("SetShipmentBrokerNotificationSent", con);
                comm.CommandType = CommandType.StoredProcedure;

                comm.Parameters.AddWithValue("@ShipmentID", shipmentID);
                
                con.Open();
                RowCount = comm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                RowCount = 0;
            }
            finally
            {
                if (con != null)
                {
                    // Force close the connection
                    con.Close();
                }
            }

            // True only when exactly one row was affected: zero rows, several rows, a procedure
            // running with SET NOCOUNT ON (which makes ExecuteNonQuery return -1) or an exception
            // all give false.
            return (RowCount == 1);
        }

        /// <summary>
        /// Sets the Monitor Destinations confirmation email to 1 based on supplied packageID
        /// </summary>
        /// <param name="packageID">The package ID.</param>
        /// <returns></returns>
        public int SetPackageConfirmationEmailSent(int packageID)
        {
            // Unlike the broker flag above, the raw affected-row count is returned, so 0 means no
            // package had that ID and 1 means the flag was set on one row.
            int RowCount = 0;
            SqlConnection con = null;
            try
            {
                // These must match the caller the create the connection
                string UpdateMonitoredAddress = "UPDATE [Packages] SET [ConfirmationEmailSent] = 1 WHERE [ID] = @PackageID";
                con = new SqlConnection(this.ConnectionString);

                // Inline parameterized SQL rather than a stored procedure; the package ID travels
                // as @PackageID and is never concatenated into the text.
                SqlCommand comm = new SqlCommand(UpdateMonitoredAddress, con);
                comm.CommandType = CommandType.Text;
                comm.Parameters.AddWithValue("@PackageID", packageID);

                con.Open();
                RowCount = comm.ExecuteNonQuery();
            }
            catch
            {
                // Exceptions are rethrown unchanged, so callers see the failure while the finally
                // block still closes the connection.
                throw;
            }
            finally
            {
                if (con != null)
                {
                    con.Close();
                }
            }
            return RowCount;
        }

        /// <summary>
        /// Integers to string.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <returns></returns>
        private static string IntToString(int i)
        {
            // int.ToString() formats with the current thread culture, which for an int affects
            // only the negative sign.
            return i.ToString();
        }

        /// <summary>
        /// Gets the package by shipment ID and email address.
        /// </summary>
        /// <param name="shipmentID">The shipment ID.</param>
        /// <param name="emailAddress">The email address.</param>
        /// <returns></returns>
        public DataSet GetPackageByShipmentIDAndEmailAddress(int shipmentID, string emailAddress)
        {
            // Both the shipment ID and the email address are sent, and a failure yields null after
            // logging.
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[]
                    {
                        new SqlParameter("@ShipmentID", shipmentID),
                        new SqlParameter("@EmailAddress", emailAddress)
                    };
                dataSet = ExecuteAndReturnDataSet("GetPackageByShipmentIDAndEmailAddress", parameters);
            }
            catch (Exception ex)
            {
                Telrino.Classes.Logger.TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Gets the shipment by email address.
        /// </summary>
        /// <param name="emailAddress">The email address.</param>
        /// <returns></returns>
        public DataSet GetShipmentByEmailAddress(string emailAddress)
        {
            // Null after a logged failure; the email address goes to the procedure as given, with
            // no trimming or case change here.
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@EmailAddress", emailAddress) };
                dataSet = ExecuteAndReturnDataSet("GetShipmentByEmailAddress", parameters);
            }
            catch (Exception ex)
            {
                Telrino.Classes.Logger.TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Gets the uncontacted email addresses.
        /// </summary>
        /// <param name="dayCount">The day count.</param>
        /// <returns></returns>
        public DataSet GetUncontactedEmailAddresses(int dayCount)
        {
            DataSet dataSet = null;

            try
            {
                // dayCount goes to the procedure unchanged, with no range check, so zero or
                // negative values reach it as they are.
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@DayCount", dayCount) };
                dataSet = ExecuteAndReturnDataSet("GetUncontactedEmailAddresses", parameters);
            }
            catch (Exception ex)
            {
                Telrino.Classes.Logger.TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Gets the broker bill of lading report.
        /// </summary>
        /// <param name="shipmentID">The shipment ID.</param>
        /// <returns></returns>
        public DataSet GetBrokerBillOfLadingReport(int shipmentID)
        {
            DataSet dataSet = null;

            try
            {
                // Report data for one shipment's broker bill of lading, or null after a logged
                // failure.
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@ShipmentID", shipmentID) };
                dataSet = ExecuteAndReturnDataSet("GetBrokerBillOfLadingReport", parameters);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        #endregion

    #region Broker Monitor

        /// <summary>
        /// Gets the uncontacted broker shipments.
        /// </summary>
        /// <returns></returns>
        public DataSet GetUncontactedBrokerShipments()
        {
            DataSet dataSet = null;

            try
            {
                // Uses the ExecuteAndReturnDataSet overload without parameters, since the
                // procedure is called without arguments.
                dataSet = ExecuteAndReturnDataSet("GetUncontactedBrokerShipments");
            }
            catch (Exception ex)
            {
                Telrino.Classes.Logger.TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }
        #endregion
    #region Localization

        /// <summary>
        /// Gets the localization by user name.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        public DataSet GetLocalizationByUserName(string userName)
        {
            // Null after a logged failure, and also when the procedure returned nothing.
            DataSet dataSet = null;

            try
            {
                // The cache entry is built from the shared Cache, this instance's CacheKey, the
                // method name and the user name; a hit skips the database entirely.
                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "GetLocalizationByUserName", userName);
                object value = cache.Get();
                if (value != null)
                {
                    dataSet = (DataSet)value;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@UserName", userName) };
                    dataSet = ExecuteAndReturnDataSet("GetLocalizationByUserName", parameters);
                    // A null result is not cached, so after a failed call the next call goes back
                    // to the database.
                    if (dataSet != null)
                    {
                        cache.Insert(dataSet, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Rewrites a date from the current user's culture into toCultureName (en-US by default) by
        /// reformatting its date part; the Culture column of the localization row for this.Username
        /// picks the source short-date pattern, and the time of day is carried over unchanged.
        /// </summary>
        public DateTime ConvertFromUserDateTime(DateTime dateTime, string toCultureName = "en-US")
        {
            DataSet dataSet = GetLocalizationByUserName(this.Username);
            DataRowReader row = new DataRowReader(dataSet);

            string sourceCulture = row.GetString("Culture");
			// An empty culture name returns the input unchanged.
			if (!string.IsNullOrEmpty(sourceCulture))
			{
                // GetCultureInfo throws CultureNotFoundException for an unknown name, here or for
                // toCultureName below, and nothing in this method catches it.
                var x = System.Globalization.CultureInfo.GetCultureInfo(sourceCulture);
                // Only the pattern comes from the source culture; dateTime.ToString below uses the
                // thread's current culture for the date separator that '/' stands for, while
                // ParseExact reads with the target culture's separator.
                string sourceDatePattern = x.DateTimeFormat.ShortDatePattern;
                // Example: with source pattern dd/MM/yyyy and target pattern M/d/yyyy, day 5 of
                // month 3 is written as 05/03 and the year and read back as day 3 of month 5; day
                // 13 of any month cannot be read as a month and throws.
                var y = System.Globalization.CultureInfo.GetCultureInfo(toCultureName);
                // The date is written out in the user's short date pattern and read back with the
                // target culture's pattern, so this only succeeds when the two patterns match in
                // shape; a mismatch throws FormatException, which this method does not catch. The
                // time of day is kept.
                return DateTime.ParseExact(dateTime.ToString(sourceDatePattern), y.DateTimeFormat.ShortDatePattern, y).Add(dateTime.TimeOfDay);
			}
            return dateTime;
        }
        #endregion

    #region Measurement Unit

        /// <summary>
        /// Gets the name of the measurement unit by.
        /// </summary>
        /// <param name="alias">The alias.</param>
        /// <returns></returns>
        public string GetMeasurementUnitByAlias(string alias)
        {
            // string.Empty is returned after any failure or NULL output, and it is never cached,
            // so the next call queries again.
            string measurementUnit = string.Empty;

            try
            {
                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "GetMeasurementUnitByAlias", alias);
                // The outer try covers the cache calls and the cast of a cached value; the inner
                // one covers the database round trip.
                object measurementUnitValue = cache.Get();
                if (measurementUnitValue != null)
                {
                    measurementUnit = (string)measurementUnitValue;
                }
                else
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        // These must match the caller the create the connection
                        sqlConnection = new SqlConnection(this.ConnectionString);

                        SqlCommand comm = new SqlCommand("GetMeasurementUnitByAlias", sqlConnection);
                        comm.CommandType = CommandType.StoredProcedure;

                        comm.Parameters.AddWithValue("@Alias", alias);
                        // The NVarChar output parameters are sized -1 (max), as an output
                        // parameter of size 0 makes the command throw.
                        comm.Parameters.Add("@MeasurementUnit", SqlDbType.NVarChar, -1).Direction = ParameterDirection.Output;

                        sqlConnection.Open();
                        comm.ExecuteNonQuery();

                        // A NULL output arrives as DBNull.Value rather than null, so the check
                        // passes and the string cast throws; the inner catch logs it and the
                        // method returns string.Empty without caching.
                        measurementUnitValue = comm.Parameters["@MeasurementUnit"].Value;
                        if (measurementUnitValue != null)
                        {
                            measurementUnit = (string)measurementUnitValue;
                            cache.Insert(measurementUnit, MethodCache.SlidingExpiration.Long);
                        }
                    }
                    catch (Exception ex)
                    {
                        TelrinoLog.WriteException(ex);
                    }
                    finally
                    {
                        if (sqlConnection != null)
                        {
                            // Force close the connection
                            sqlConnection.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Telrino.Classes.Logger.TelrinoLog.WriteException(ex);
            }

            return measurementUnit;
        }

        /// <summary>
        /// Gets the name of the currency code by.
        /// </summary>
        /// <param name="alias">The currency code.</param>
        /// <returns></returns>
        public string GetCurrencyCodeByAlias(string alias)
        {
            // Mirrors GetMeasurementUnitByAlias: a cached lookup by alias, an NVarChar(max) output
            // and string.Empty on failure.
            string currencyCode = string.Empty;

            try
            {
                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "GetCurrencyCodeByAlias", alias);
                object currencyCodeValue = cache.Get();
                if (currencyCodeValue != null)
                {
                    currencyCode = (string)currencyCodeValue;
                }
                else
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        // These must match the caller the create the connection
                        sqlConnection = new SqlConnection(this.ConnectionString);

                        SqlCommand comm = new SqlCommand("GetCurrencyCodeByAlias", sqlConnection);
                        comm.CommandType = CommandType.StoredProcedure;

                        comm.Parameters.AddWithValue("@Alias", alias);
                        comm.Parameters.Add("@CurrencyCode", SqlDbType.NVarChar, -1).Direction = ParameterDirection.Output;

                        sqlConnection.Open();
                        comm.ExecuteNonQuery();

                        // Same DBNull behaviour as the measurement-unit lookup: a NULL currency
                        // code is logged as a cast failure and string.Empty is returned uncached.
                        currencyCodeValue = comm.Parameters["@CurrencyCode"].Value;
                        if (currencyCodeValue != null)
                        {
                            currencyCode = (string)currencyCodeValue;
                            cache.Insert(currencyCode, MethodCache.SlidingExpiration.Long);
                        }
                    }
                    catch (Exception ex)
                    {
                        TelrinoLog.WriteException(ex);
                    }
                    finally
                    {
                        if (sqlConnection != null)
                        {
                            // Force close the connection
                            sqlConnection.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return currencyCode;
        }

        #endregion

        #region EOD Routines

        /// <summary>
        /// Reads end-of-day records for a carrier, with account and identifier sent through
        /// NullableSqlParameter.Create and latestOnly sent as a bit; there is no try/catch, so
        /// database errors reach the caller instead of being logged.
        /// </summary>
        public DataSet GetEndOfDayByCarrier(int carrierID, int accountID, bool latestOnly, string Identifier)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@CarrierID", carrierID));
            parameters.Add(NullableSqlParameter.Create("@AccountID", accountID));
            parameters.Add(new SqlParameter("@LatestOnly", latestOnly));
            parameters.Add(NullableSqlParameter.Create("@Identifier", Identifier));
            return this.ExecuteAndReturnDataSet("GetEndOfDayByCarrier", parameters);
        }

        /// <summary>
        /// Reads one end-of-day record by ID, or null after a logged failure.
        /// </summary>
        public DataSet GetEndOfDayByID(int endOfDayID)
        {
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@EndOfDayID", endOfDayID) };
                dataSet = ExecuteAndReturnDataSet("GetEndOfDayByID", parameters);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Same carrier and account parameters as GetEndOfDayByCarrier but for documents; here
        /// failures are logged and give null instead of throwing.
        /// </summary>
        public DataSet GetEndOfDayDocumentsByCarrier(int carrierID, int accountID)
        {
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[]
                    {
                        new SqlParameter("@CarrierID", carrierID),
                        NullableSqlParameter.Create("@AccountID", accountID)
                    };
                dataSet = ExecuteAndReturnDataSet("GetEndOfDayDocumentsByCarrier", parameters);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Documents for one end-of-day ID, or null after a logged failure.
        /// </summary>
        public DataSet GetEndOfDayDocumentsByID(int endOfDayID)
        {
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@EndOfDayID", endOfDayID) };
                dataSet = ExecuteAndReturnDataSet("GetEndOfDayDocumentsByID", parameters);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Queries a date window ending on fromDate and reaching numberOfDays whole days back, with
        /// both bounds converted through DateTimeOffsetInUserTimeZone; errors are not caught here.
        /// </summary>
        public DataSet GetEndOfDayByDate(DateTime fromDate, int numberOfDays, int accountID, bool latestOnly, string language)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // numberOfDays becomes whole days in a TimeSpan: 7 moves the start back 7 × 24 hours
            // with fromDate's time of day kept, 0 starts on fromDate itself, and a negative count
            // puts the start after fromDate.
            TimeSpan span = new TimeSpan(numberOfDays, 0, 0, 0);
            parameters.Add(new SqlParameter("@FromDate", DateTimeOffsetInUserTimeZone(fromDate.Subtract(span))));
            parameters.Add(Database.NullableSqlParameter.Create("@AccountID", accountID));
            // The end bound is fromDate passed through SetTime(23, 59), so both bounds come from
            // the same fromDate and only the start moves with numberOfDays.
            parameters.Add(new SqlParameter("@EndDate", DateTimeOffsetInUserTimeZone(fromDate.SetTime(23, 59))));
            parameters.Add(new SqlParameter("@LatestOnly", latestOnly));
            parameters.Add(new SqlParameter("@Language", language));

            return this.ExecuteAndReturnDataSet("GetEndOfDayByDate", parameters);
        }

        /// <summary>
        /// Document variant of GetEndOfDayByDate with the same date window and no latestOnly flag;
        /// failures are logged and give null.
        /// </summary>
        public DataSet GetEndOfDayDocumentsByDate(DateTime fromDate, int numberOfDays, int accountID, string language)
        {
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[]
                    {
                        new SqlParameter("@FromDate", DateTimeOffsetInUserTimeZone(fromDate.Subtract(new TimeSpan(numberOfDays, 0, 0, 0)))),
                        NullableSqlParameter.Create("@AccountID", accountID),
                        new SqlParameter("@EndDate", DateTimeOffsetInUserTimeZone(fromDate.SetTime(23, 59))),
                        new SqlParameter("@Language", language)
                    };
                dataSet = ExecuteAndReturnDataSet("GetEndOfDayDocumentsByDate", parameters);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Same window and parameters as GetEndOfDayDocumentsByDate, sent to the consolidated
        /// shipment document procedure.
        /// </summary>
        public DataSet GetConsolidatedShipmentDocumentsByDate(DateTime fromDate, int numberOfDays, int accountID, string language)
        {
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[]
                    {
                        new SqlParameter("@FromDate", DateTimeOffsetInUserTimeZone(fromDate.Subtract(new TimeSpan(numberOfDays, 0, 0, 0)))),
                        NullableSqlParameter.Create("@AccountID", accountID),
                        new SqlParameter("@EndDate", DateTimeOffsetInUserTimeZone(fromDate.SetTime(23, 59))),
                        new SqlParameter("@Language", language)
                    };
                dataSet = ExecuteAndReturnDataSet("GetConsolidatedShipmentDocumentsByDate", parameters);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// The ID goes through NullableSqlParameter.Create, unlike the plain SqlParameter IDs used
        /// by the end-of-day lookups by ID.
        /// </summary>
        public DataSet GetConsolidatedShipmentDocumentsByID(int consolidatedShipmentID)
        {
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[]
                    {
                        NullableSqlParameter.Create("@ConsolidatedShipmentID", consolidatedShipmentID)
                    };
                dataSet = ExecuteAndReturnDataSet("GetConsolidatedShipmentDocumentsByID", parameters);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Lists the consolidated shipment types.
        /// </summary>
        /// <returns></returns>
        public DataSet ListConsolidatedShipmentTypes()
        {
            // No try/catch: failures propagate to the caller.
            return this.ExecuteAndReturnDataSet("ListConsolidatedShipmentTypes");
        }

        /// <summary>
        /// Gets the name of the end of day carriers for user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        public DataSet ListEndOfDayCarriers(string userName)
        {
            // The carriers come back for the given user name; errors propagate to the caller.
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@UserName", userName) };
            return this.ExecuteAndReturnDataSet("ListEndOfDayCarriers", parameters);
        }

        /// <summary>
        /// Gets the auto close settings for the account and user.
        /// </summary>
        /// <param name="accountID">The account ID.</param>
        /// <param name="userID">The user ID.</param>
        /// <returns></returns>
        public DataSet GetAutoCloseAccount(int accountID, int userID)
        {
            // Both IDs are plain parameters here, unlike the nullable account ID of the end-of-day
            // lookups; errors propagate.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@AccountID", accountID));
            parameters.Add(new SqlParameter("@UserID", userID));

            return this.ExecuteAndReturnDataSet("GetAutoCloseAccount", parameters);
        }

        /// <summary>
        /// Asks whether an end-of-day batch includes international shipments; false comes back for
        /// no rows, a NULL, a non-bit value or a thrown error, so false does not tell "none" from a
        /// failure.
        /// </summary>
        public bool AnyInternationalShipments(int endOfDayID)
        {
            SqlConnection sqlConnection = null;
            try
            {
                // These must match the caller the create the connection
                sqlConnection = new SqlConnection(this.ConnectionString);

                SqlCommand comm = new SqlCommand("AnyInternationalShipments", sqlConnection);
                comm.CommandType = CommandType.StoredProcedure;

                comm.Parameters.AddWithValue("@EndOfDayID", endOfDayID);

                sqlConnection.Open();
                // ExecuteScalar gives the first column of the first row, or null when the
                // procedure returns no rows.
                object value = comm.ExecuteScalar();
                if (value != null)
                {
                    // The cast needs a boxed bool, which is what a SQL bit gives; DBNull or an int
                    // throws, is logged and falls through to the false below, and the finally
                    // block still closes the connection after this return.
                    return (bool)value;
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    // Force close the connection
                    sqlConnection.Close();
                }
            }

            return false;
        }

        public int AddEndOfDay(int userID, int carrierID, int accountID, int shippingKeyID, bool live, DateTime dateClosed, string identifier)
        {
            int endOfDayID = 0;
            SqlConnection sqlConnection = null;
            try
            {
                // These must match the caller the create the connection
                sqlConnection = new SqlConnection(this.ConnectionString);

                SqlCommand comm = new SqlCommand("AddEndOfDay", sqlConnection);
                comm.CommandType = CommandType.StoredProcedure;

                comm.Parameters.AddWithValue("@UserID", userID);
                comm.Parameters.AddWithValue("@CarrierID", carrierID);
                comm.Parameters.Add(NullableSqlParameter.Create("@AccountID", accountID));
                comm.Parameters.Add(NullableSqlParameter.Create("@ShippingKeyID", shippingKeyID));
                comm.Parameters.AddWithValue("@Live", live);
                // dateClosed is converted with DateTimeOffsetInUserTimeZone before it is sent, as
                // the date-window queries do for their bounds.
                comm.Parameters.AddWithValue("@DateClosed", DateTimeOffsetInUserTimeZone(dateClosed));
                comm.Parameters.Add(NullableSqlParameter.Create("@Identifier", identifier));

                comm.Parameters.Add("@EndOfDayID", SqlDbType.Int).Direction = ParameterDirection.Output;

                sqlConnection.Open();
                comm.ExecuteNonQuery();

                // Unboxing needs a non-null int; a NULL output throws, is logged and leaves
                // endOfDayID at 0.
                endOfDayID = (int)comm.Parameters["@EndOfDayID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    // Force close the connection
                    sqlConnection.Close();
                }
            }

            return endOfDayID;
        }

        /// <summary>
        /// Records one progress step, a state ID plus an optional description, against an
        /// end-of-day ID and returns the new progress row ID, or 0 after a logged failure.
        /// </summary>
        public int AddEndOfDayProgress(int endOfDayID, int endOfDayStateID, string description)
        {
            int endOfDayProgressID = 0;
            SqlConnection sqlConnection = null;
            try
            {
                // These must match the caller the create the connection
                sqlConnection = new SqlConnection(this.ConnectionString);

                SqlCommand comm = new SqlCommand("AddEndOfDayProgress", sqlConnection);
                comm.CommandType = CommandType.StoredProcedure;

                comm.Parameters.AddWithValue("@EndOfDayID", endOfDayID);
                comm.Parameters.AddWithValue("@EndOfDayStateID", endOfDayStateID);
                comm.Parameters.Add(NullableSqlParameter.Create("@Description", description));

                comm.Parameters.Add("@EndOfDayProgressID", SqlDbType.Int).Direction = ParameterDirection.Output;

                sqlConnection.Open();
                comm.ExecuteNonQuery();

                endOfDayProgressID = (int)comm.Parameters["@EndOfDayProgressID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    // Force close the connection
                    sqlConnection.Close();
                }
            }

            return endOfDayProgressID;
        }
        #endregion
        /// <summary>
        /// Gets the shipping key ID.
        /// </summary>
        /// <param name="shippingKey">The shipping key.</param>
        /// <returns></returns>
        public int GetShippingKeyID(string shippingKey)
        {
            // Looks up the ID for a shipping key string and caches results that were found; 0
            // comes back when no row matches (ExecuteScalar returns null) or the call fails, and
            // that 0 is not cached.
            int shippingKeyID = 0;
            try
            {
                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "GetShippingKeyID", shippingKey);
                object shippingKeyIDValue = cache.Get();
                if (shippingKeyIDValue != null)
                {
                    shippingKeyID = (int)shippingKeyIDValue;
                }
                else
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        // These must match the caller the create the connection
                        sqlConnection = new SqlConnection(this.ConnectionString);

                        SqlCommand comm = new SqlCommand("GetShippingKeyID", sqlConnection);
                        comm.CommandType = CommandType.StoredProcedure;

                        comm.Parameters.AddWithValue("@ShippingKey", shippingKey);

                        sqlConnection.Open();
                        shippingKeyIDValue = comm.ExecuteScalar();
                        if (shippingKeyIDValue != null)
                        {
                            // A found ID is cached even when its value is 0; a DBNull scalar fails
                            // the cast and is logged.
                            shippingKeyID = (int)shippingKeyIDValue;
                            cache.Insert(shippingKeyID, MethodCache.SlidingExpiration.Long);
                        }
                    }
                    catch (Exception ex)
                    {
                        TelrinoLog.WriteException(ex);
                    }
                    finally
                    {
                        if (sqlConnection != null)
                        {
                            // Force close the connection
                            sqlConnection.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return shippingKeyID;
        }
        /// <summary>
        /// Gets the next group ID.
        /// </summary>
        /// <returns></returns>
        public int GetNextGroupID()
        {
            // Calls GetMaxGroupID and returns its @MaxGroupID output as the procedure sets it; 0
            // after a logged failure or a NULL output.
            int nextGroupID = 0;
            SqlConnection sqlConnection = null;
            try
            {
                // These must match the caller the create the connection
                sqlConnection = new SqlConnection(this.ConnectionString);

                SqlCommand comm = new SqlCommand("GetMaxGroupID", sqlConnection);
                comm.CommandType = CommandType.StoredProcedure;

                comm.Parameters.Add("@MaxGroupID", SqlDbType.Int).Direction = ParameterDirection.Output;

                sqlConnection.Open();
                comm.ExecuteNonQuery();
                nextGroupID = (int)comm.Parameters["@MaxGroupID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    // Force close the connection
                    sqlConnection.Close();
                }
            }

            return nextGroupID;
        }


        /// <summary>
        /// Stores a return-to address for an order; nothing is returned and failures are only
        /// logged, so a caller cannot tell whether the row was written.
        /// </summary>
        public void AddOrderReturnTo(int orderID, string organization, string contactName, string address1, string address2, string address3,
            string city, string region, string postalCode, string countryCode, string phone, string email)
        {
            SqlConnection sqlConnection = null;
            try
            {
                // These must match the caller the create the connection
                sqlConnection = new SqlConnection(this.ConnectionString);

                SqlCommand comm = new SqlCommand("AddOrderReturnTo", sqlConnection);
                comm.CommandType = CommandType.StoredProcedure;

                // Organization, contact, address lines, phone and email go through
                // NullableSqlParameter.Create, while city, region, postal code and country use
                // AddWithValue and so need non-null values.
                comm.Parameters.AddWithValue("@OrderID", orderID);
                comm.Parameters.Add(NullableSqlParameter.Create("@Organization", organization));
                comm.Parameters.Add(NullableSqlParameter.Create("@ContactName", contactName));
                comm.Parameters.Add(NullableSqlParameter.Create("@Address1", address1));
                comm.Parameters.Add(NullableSqlParameter.Create("@Address2", address2));
                comm.Parameters.Add(NullableSqlParameter.Create("@Address3", address3));
                comm.Parameters.AddWithValue("@City", city);
                comm.Parameters.AddWithValue("@Region", region);
                comm.Parameters.AddWithValue("@PostalCode", postalCode);
                comm.Parameters.AddWithValue("@CountryCode", countryCode);
                comm.Parameters.Add(NullableSqlParameter.Create("@Phone", phone));
                comm.Parameters.Add(NullableSqlParameter.Create("@Email", email));

                sqlConnection.Open();
                comm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    // Force close the connection
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// waitForAllShipsBeforeClose is sent as a bit; the result is null after a logged failure.
        /// </summary>
        public DataSet GetPendingEOD(bool waitForAllShipsBeforeClose)
        {
            DataSet dataSet = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@WaitForAllShipsBeforeClose", waitForAllShipsBeforeClose) };
                dataSet = ExecuteAndReturnDataSet("GetPendingEOD", parameters);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Checks by user name whether a hazardous helpline contact exists, through a cached bit
        /// output, and returns false after any failure.
        /// </summary>
        public bool HasHazardousHelplineContact(string userName)
        {
            bool hasHazardousHelplineContact = false;
            try
            {
                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "HasHazardousHelplineContact", userName);
                object hasHazardousHelplineContactValue = cache.Get();
                if (hasHazardousHelplineContactValue != null)
                {
                    hasHazardousHelplineContact = (bool)hasHazardousHelplineContactValue;
                }
                else
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        // These must match the caller the create the connection
                        sqlConnection = new SqlConnection(this.ConnectionString);

                        SqlCommand comm = new SqlCommand("HasHazardousHelplineContact", sqlConnection);
                        comm.CommandType = CommandType.StoredProcedure;

                        comm.Parameters.AddWithValue("@UserName", userName);

                        // A Bit output needs no size, unlike the NVarChar outputs above.
                        comm.Parameters.Add("@HasHazardousHelplineContact", SqlDbType.Bit).Direction = ParameterDirection.Output;

                        sqlConnection.Open();
                        comm.ExecuteNonQuery();

                        hasHazardousHelplineContactValue = comm.Parameters["@HasHazardousHelplineContact"].Value;
                        // A false result is a boxed bool, not null, so false is cached as well as
                        // true and later calls read it from the cache; a NULL output arrives as
                        // DBNull, fails the cast and is logged without caching.
                        if (hasHazardousHelplineContactValue != null)
                        {
                            hasHazardousHelplineContact = (bool)hasHazardousHelplineContactValue;
                            cache.Insert(hasHazardousHelplineContact, MethodCache.SlidingExpiration.Long);
                        }
                    }
                    catch (Exception ex)
                    {
                        TelrinoLog.WriteException(ex);
                    }
                    finally
                    {
                        if (sqlConnection != null)
                        {
                            // Force close the connection
                            sqlConnection.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers the cache calls and the cast of a cached value, leaving
                // the result false.
                TelrinoLog.WriteException(ex);
            }

            return hasHazardousHelplineContact;
        }
    }
}
