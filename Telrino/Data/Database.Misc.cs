/*
 * Miscellaneous data access for the shared Database class. It covers content material exemptions,
 * shipment and package requisitions, output items, pending items, record identifiers, output
 * extensions, users and security credentials, plus static helpers for XML namespaces and a
 * configured server address. Most methods bind their arguments to a stored procedure of the same
 * name, either through base helpers such as ExecuteAndReturnDataSet and ExecuteCmd or on a
 * connection they open and close themselves, and read any output parameters back afterwards. Many
 * methods log exceptions through TelrinoLog and return null, zero or the caller's input;
 * AppendOutputItemContent rethrows instead, and the AddOutputItem overloads,
 * SetShipmentRequisition and GetShipmentRequisition catch nothing themselves. GetEndOfDayCarriers,
 * GetOutputExtensions and GetUser keep results in a MethodCache keyed per method and argument.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using Telrino.Classes.Logger;
using System.Xml;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore, IDatabase
    {
        /// <summary>
        /// Any failure is logged and null is returned, so callers must handle a null DataSet.
        /// </summary>
        public DataSet GetContentMaterialExemptions(int contentMaterialID)
        {
            DataSet result = null;
            try
            {
                SqlParameter[] parms = new SqlParameter[] { NullableSqlParameter.Create("@ContentMaterialID", contentMaterialID) };
                result = ExecuteAndReturnDataSet("GetContentMaterialExemptions", parms);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return result;
        }

        public int AddPackageRequisition(int shipmentRequisitionID, int packageRequisitionID, int customStorageID, string referenceNumber, int historyStateID, string packageXml, string externalTrackingID, int packageIndex)
        {
            SqlConnection conn = null;
            try
            {
                // The connection starts as null and is created inside the try, so the finally
                // block can tell whether there is anything to close.
                conn = new SqlConnection(base.ConnectionString);
                SqlCommand command = new SqlCommand("AddPackageRequisition", conn);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(new SqlParameter("@ShipmentRequisitionID", shipmentRequisitionID));
                command.Parameters.Add(new SqlParameter("@PackageReferenceNumber", referenceNumber));
                // The reference number, XML, index and history state are plain SqlParameters,
                // while the external tracking ID and custom storage ID go through
                // NullableSqlParameter.Create.
                command.Parameters.Add(NullableSqlParameter.Create("@ExternalTrackingID", externalTrackingID));
                command.Parameters.Add(new SqlParameter("@PackageXml", packageXml));
                command.Parameters.Add(new SqlParameter("@PackageIndex", packageIndex));
                command.Parameters.Add(NullableSqlParameter.Create("@CustomStorageID", customStorageID));
                command.Parameters.Add(new SqlParameter("@HistoryStateID", historyStateID));
                // InputOutput lets the caller's ID reach the procedure and the procedure's value
                // come back in the same parameter. The parameter must keep this name, because its
                // value is read back by name below.
                SqlParameter sqlParameter = new SqlParameter("@PackageRequisitionID", packageRequisitionID);
                sqlParameter.Direction = ParameterDirection.InputOutput;
                command.Parameters.Add(sqlParameter);
                command.Connection.Open();
                command.ExecuteNonQuery();
                // If the procedure leaves this parameter as DBNull, the cast throws; the exception
                // is logged and the caller's original ID is returned.
                packageRequisitionID = (int)command.Parameters["@PackageRequisitionID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return packageRequisitionID;
        }

        /// <summary>
        /// Submits a whole shipment requisition to AddShipmentRequisition. It returns the
        /// requisition ID, and through the out parameters it also returns the custom storage ID,
        /// the new and previous history state IDs, and whether the procedure flagged the
        /// requisition as new.
        /// </summary>
        public int AddShipmentRequisition(int shipmentRequisitionID, int packageCount, string senderName, string senderAccount, string senderPhone, string senderEmail, string senderMailStop, string senderBuilding, string senderFloor, string senderDepartment, string receiverName, string receiverOrganization, string receiverAddress1, string receiverAddress2, string receiverAddress3, string receiverCity, string receiverRegion, string receiverPostalCode, string receiverCountryCode, string receiverPhone, string receiverEmail, bool receiverResidential, string shippingInstructions, string userName, int carrierID, int carrierServiceTypeID, DateTime deliveryDateStart, DateTime deliveryDateEnd, int costCenterID, string packages, string externalRequisitionID, int historyStateID, string customStorageData, int bulkListID, string shipForUserName, string companyCode, string accountCode, string costCenterCode, string packageReference, out int customStorageID, out int newHistoryStateID, out int previousHistoryStateID, out bool isNewRequisition)
        {
            SqlConnection conn = null;
            // The out parameters get their defaults before the try so they are set on every path.
            // The three IDs start at 0 and isNewRequisition starts as true, and these are the
            // values the caller sees after a failure.
            customStorageID = 0;
            newHistoryStateID = 0;
            previousHistoryStateID = 0;
            isNewRequisition = true;
            try
            {
                conn = new SqlConnection(base.ConnectionString);
                SqlCommand command = new SqlCommand("AddShipmentRequisition", conn);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(new SqlParameter("@PackageCount", packageCount));
                command.Parameters.Add(NullableSqlParameter.Create("@SenderName", senderName));
                command.Parameters.Add(NullableSqlParameter.Create("@SenderAccount", senderAccount));
                command.Parameters.Add(NullableSqlParameter.Create("@SenderPhone", senderPhone));
                command.Parameters.Add(NullableSqlParameter.Create("@SenderEmail", senderEmail));
                command.Parameters.Add(NullableSqlParameter.Create("@SenderMailStop", senderMailStop));
                command.Parameters.Add(NullableSqlParameter.Create("@SenderBuilding", senderBuilding));
                command.Parameters.Add(NullableSqlParameter.Create("@SenderFloor", senderFloor));
                command.Parameters.Add(NullableSqlParameter.Create("@SenderDepartment", senderDepartment));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverName", receiverName));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverOrganization", receiverOrganization));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverAddress1", receiverAddress1));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverAddress2", receiverAddress2));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverAddress3", receiverAddress3));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverCity", receiverCity));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverRegion", receiverRegion));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverPostalCode", receiverPostalCode));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverCountryCode", receiverCountryCode));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverPhone", receiverPhone));
                command.Parameters.Add(NullableSqlParameter.Create("@ReceiverEmail", receiverEmail));
                command.Parameters.AddWithValue("@ReceiverResidential", receiverResidential);
                command.Parameters.Add(NullableSqlParameter.Create("@ShippingInstructions", shippingInstructions));
                command.Parameters.Add(NullableSqlParameter.Create("@UserName", userName));
                command.Parameters.Add(NullableSqlParameter.Create("@CarrierID", carrierID));
                command.Parameters.Add(NullableSqlParameter.Create("@CarrierServiceID", carrierServiceTypeID));
                // Both delivery dates are passed through DateInUserTimeZone before binding, so the
                // converted values are sent rather than the arguments as given.
                command.Parameters.Add(NullableSqlParameter.Create("@DeliveryDateStart", DateInUserTimeZone(deliveryDateStart)));
                command.Parameters.Add(NullableSqlParameter.Create("@DeliveryDateEnd", DateInUserTimeZone(deliveryDateEnd)));
                command.Parameters.Add(NullableSqlParameter.Create("@CostCenterID", costCenterID));
                command.Parameters.Add(NullableSqlParameter.Create("@Packages", packages));
                command.Parameters.Add(NullableSqlParameter.Create("@ExternalReceiverID", externalRequisitionID));
                command.Parameters.Add(NullableSqlParameter.Create("@CustomStorageData", customStorageData));
                command.Parameters.Add(NullableSqlParameter.Create("@BulkListID", bulkListID));
                command.Parameters.Add(NullableSqlParameter.Create("@ShipForUserName", shipForUserName));
                command.Parameters.Add(NullableSqlParameter.Create("@CompanyCode", companyCode));
                command.Parameters.Add(NullableSqlParameter.Create("@AccountCode", accountCode));
                command.Parameters.Add(NullableSqlParameter.Create("@CostCenterCode", costCenterCode));
                command.Parameters.Add(NullableSqlParameter.Create("@PackageReference", packageReference));
                // Output-only parameters are created with an explicit SqlDbType because they have
                // no input value from which SqlClient could infer a type.
                var CustomStorageIDParameter = new SqlParameter("@CustomStorageID", SqlDbType.Int);
                CustomStorageIDParameter.Direction = ParameterDirection.Output;
                command.Parameters.Add(CustomStorageIDParameter);
                // The shipment requisition ID and history state ID are InputOutput: the caller's
                // values go in, and the values the procedure leaves are read back afterwards.
                var shipmentRequisitionIDParameter = new SqlParameter("@ShipmentRequisitionID", shipmentRequisitionID);
                shipmentRequisitionIDParameter.Direction = ParameterDirection.InputOutput;
                command.Parameters.Add(shipmentRequisitionIDParameter);
                var HistoryStateIDParameter = new SqlParameter("@HistoryStateID", historyStateID);
                HistoryStateIDParameter.Direction = ParameterDirection.InputOutput;
                command.Parameters.Add(HistoryStateIDParameter);
                var PreviousHistoryStateIDParameter = new SqlParameter("@PreviousHistoryStateID", SqlDbType.Int);
                PreviousHistoryStateIDParameter.Direction = ParameterDirection.Output;
                command.Parameters.Add(PreviousHistoryStateIDParameter);
                var IsNewRequisitionParameter = new SqlParameter("@IsNewRequisition", SqlDbType.Bit);
                IsNewRequisitionParameter.Direction = ParameterDirection.Output;
                command.Parameters.Add(IsNewRequisitionParameter);
                command.Connection.Open();
                command.ExecuteNonQuery();
                // This read has no DBNull check. A DBNull here makes the cast throw; the exception
                // is logged, the caller's input ID is returned, and every out value keeps its
                // default.
                shipmentRequisitionID = (int)command.Parameters["@ShipmentRequisitionID"].Value;
                // Each optional output is copied only when the procedure set it. For example, a
                // DBNull @PreviousHistoryStateID leaves previousHistoryStateID at 0, and a DBNull
                // @IsNewRequisition leaves isNewRequisition true.
                if (command.Parameters["@CustomStorageID"].Value != DBNull.Value)
                    customStorageID = (int)command.Parameters["@CustomStorageID"].Value;
                if (command.Parameters["@HistoryStateID"].Value != DBNull.Value)
                    newHistoryStateID = (int)command.Parameters["@HistoryStateID"].Value;
                if (command.Parameters["@PreviousHistoryStateID"].Value != DBNull.Value)
                    previousHistoryStateID = (int)command.Parameters["@PreviousHistoryStateID"].Value;
                if (command.Parameters["@IsNewRequisition"].Value != DBNull.Value)
                    isNewRequisition = (bool)command.Parameters["@IsNewRequisition"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return shipmentRequisitionID;
        }

        /// <summary>
        /// Passes the four IDs to SetShipmentRequisition through ExecuteCmd. This method catches
        /// nothing itself and returns no result.
        /// </summary>
        public void SetShipmentRequisition(int shipmentRequisitionID, int shipmentID, int packageRequisitionID, int packageID)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            param.Add(NullableSqlParameter.Create("@ShipmentRequisitionID", shipmentRequisitionID));
            param.Add(NullableSqlParameter.Create("@PackageID", packageID));
            param.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));
            param.Add(NullableSqlParameter.Create("@PackageRequisitionID", packageRequisitionID));

            this.ExecuteCmd("SetShipmentRequisition", param);
        }

        /// <summary>
        /// Uses the single-parameter overload of ExecuteAndReturnDataSet and catches nothing
        /// itself.
        /// </summary>
        public DataSet GetShipmentRequisition(int shipmentRequisitionID)
        {
            SqlParameter param = new SqlParameter("@ShipmentRequisitionID", shipmentRequisitionID);
            return this.ExecuteAndReturnDataSet("GetShipmentRequisition", param);
        }

        /// <summary>
        /// Gets the End of Day Carriers from the cache or the Database
        /// </summary>
        /// <returns>An array of Carrier IDs</returns>
        public int[] GetEndOfDayCarriers()
        {
            int[] result = null;
            try
            {
                // The key has no argument part, so one cached array is shared by all callers.
                // There is no flag to bypass the cache, so database changes show up only once the
                // cached entry is gone.
                MethodCache cache = new MethodCache(Cache, CacheKey, "GetEndOfDayCarriers");

                object methodCache = cache.Get();
                if (methodCache != null)
                {
                    result = (int[])methodCache;
                }
                else
                {
                    DataSet ds = ExecuteAndReturnDataSet("GetEndOfDayCarriers");

                    // When the DataSet is null or has no tables, result stays null and nothing is
                    // cached, so the next call queries again. An empty first table gives a
                    // zero-length array, and that array is cached.
                    if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                    {
                        DataTable dataTable = ds.Tables[0];

                        // The ID column is located by name once and reused for every row. For
                        // example, rows with ID 4, 7 and 9 give {4, 7, 9} in row order.
                        int ID = dataTable.Columns.IndexOf("ID");

                        result = new int[dataTable.Rows.Count];

                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            result[i] = Convert.ToInt32(dataTable.Rows[i][ID]);
                        }

                        // The int array is cached rather than the DataSet, so a cache hit skips
                        // the table conversion.
                        cache.Insert(result, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return result;
        }

        public void AddOutputItem(int packageID, int outputID, int outputType, int outputFormat, string mimeType, byte[] content, int groupID, string tag)
        {
            AddOutputItem(
                packageID,
                0,
                0,
                0,
                0,
                0,
                0,
                0,
                0,
                outputID,
                outputType,
                outputFormat,
                mimeType,
                content,
                0,
                groupID,
                tag
            );
        }

        public Guid AddOutputItem(int packageID, int shipmentID, int shipmentRequisitionID, int pendingID, int packItemID, int contentID, int endOfDayID, int consolidatedShipmentID, int insuranceID, int outputID, int outputType, int outputFormat, string mimeType, byte[] content, int worldEaseID)
        {
            return AddOutputItem(
                packageID,
                shipmentID,
                shipmentRequisitionID,
                pendingID,
                packItemID,
                contentID,
                endOfDayID,
                consolidatedShipmentID,
                insuranceID,
                outputID,
                outputType,
                outputFormat,
                mimeType,
                content,
                worldEaseID,
                null
            );
        }




        public Guid AddOutputItem(
            int packageID, int shipmentID, int shipmentRequisitionID, int pendingID, int packItemID, 
            int contentID, int endOfDayID, int consolidatedShipmentID, int insuranceID, 
            int outputID, int outputType, int outputFormat, string mimeType, byte[] content, int worldEaseID, 
            int? GroupID, string tag = null)
        {
            // All record IDs go through NullableSqlParameter.Create, while the output ID, type and
            // format are bound as plain SqlParameters.
            List<SqlParameter> spList = new List<SqlParameter>();
            spList.Add(NullableSqlParameter.Create("@PackageID", packageID));
            spList.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));
            spList.Add(NullableSqlParameter.Create("@ShipmentRequisitionID", shipmentRequisitionID));
            spList.Add(NullableSqlParameter.Create("@PendingID", pendingID));
            spList.Add(NullableSqlParameter.Create("@PackItemID", packItemID));
            spList.Add(NullableSqlParameter.Create("@ContentID", contentID));
            spList.Add(NullableSqlParameter.Create("@EndOfDayID", endOfDayID));
            spList.Add(NullableSqlParameter.Create("@ConsolidatedShipmentID", consolidatedShipmentID));
            spList.Add(NullableSqlParameter.Create("@InsuranceID", insuranceID));
            spList.Add(new SqlParameter("@OutputID", outputID));
            spList.Add(new SqlParameter("@OutputTypeID", outputType));
            spList.Add(new SqlParameter("@OutputFormatID", outputFormat));
            spList.Add(NullableSqlParameter.Create("@MimeType", mimeType));
            spList.Add(NullableSqlParameter.Create("@Content", content));
            spList.Add(NullableSqlParameter.Create("@WorldEaseID", worldEaseID));
            // GroupID is nullable here, so a missing value is written explicitly as DBNull.Value.
            if (GroupID.HasValue)
                spList.Add(new SqlParameter("@GroupID", GroupID.Value));
            else
                spList.Add(new SqlParameter("@GroupID", DBNull.Value));
            spList.Add(NullableSqlParameter.Create("@Tag", tag));
            // A reference to the output parameter is kept so its Value can be read once ExecuteCmd
            // has run with this list.
            var guidParam = new SqlParameter("@Guid", SqlDbType.UniqueIdentifier);
            guidParam.Direction = ParameterDirection.Output;
            spList.Add(guidParam);
            ExecuteCmd("AddOutputItem", spList);
            // The cast assumes the procedure filled @Guid; a DBNull value would make it throw, and
            // nothing in this method catches that.
            return (Guid)guidParam.Value;
        }

        /// <summary>
        /// Adds more bytes to an output item already created by AddOutputItem, looked up by the
        /// Guid that method returned. Failures are logged and then rethrown to the caller.
        /// </summary>
        public void AppendOutputItemContent(Guid guid, byte[] content)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(base.ConnectionString);
                SqlCommand command = new SqlCommand("AppendOutputItemContent", conn);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@Guid", guid);
                command.Parameters.AddWithValue("@Content", content);
                command.Connection.Open();
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // throw; keeps the original stack trace, and the finally block still closes the
                // connection before the exception leaves the method.
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Gets a PendingItem
        /// </summary>
        /// <param name="pendingID">An Integer value representing the Pending ID of the Pending Item.</param>
        /// <returns></returns>
        public DataSet GetPendingItem(int pendingID)
        {
            // Any failure is logged and null is returned.
            DataSet result = null;
            try
            {
                SqlParameter[] parms = new SqlParameter[] {
                        new SqlParameter("@PendingID", pendingID)
                    };
                result = this.ExecuteAndReturnDataSet("GetPendingItem", parms);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return result;
        }

        /// <summary>
        /// Sends one pending item's flag to SetPendingItem. Failures are only logged, so the caller
        /// gets no signal that the update did not happen.
        /// </summary>
        public void SetPendingItem(int pendingID, bool manualShipPrinted)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(base.ConnectionString);
                SqlCommand command = new SqlCommand("SetPendingItem", conn);

                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("@PendingID", pendingID);
                command.Parameters.AddWithValue("@ManualShipPrinted", manualShipPrinted);
                command.Connection.Open();
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        public DataSet GetRecordIdentifiers(int shipmentID, int packageID, int eeiFilingID, int contentID, int packItemID, int pendingID, int orderID, int pickListID)
        {
            DataSet result = null;
            try
            {
                // All eight IDs go through NullableSqlParameter.Create in a fixed order; any
                // failure is logged and null is returned.
                SqlParameter[] parms = new SqlParameter[] {
                    NullableSqlParameter.Create("@ShipmentID", shipmentID),
                    NullableSqlParameter.Create("@PackageID", packageID),
                    NullableSqlParameter.Create("@EEIFilingID", eeiFilingID),
                    NullableSqlParameter.Create("@ContentID", contentID),
                    NullableSqlParameter.Create("@PackItemID", packItemID),
                    NullableSqlParameter.Create("@PendingID", pendingID),
                    NullableSqlParameter.Create("@OrderID", orderID),
                    NullableSqlParameter.Create("@PickListID", pickListID)
                };
                result = this.ExecuteAndReturnDataSet("GetRecordIdentifiers", parms);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return result;
        }

        public DataSet GetOutputExtensions(int outputId)
        {
            DataSet result = null;
            try
            {
                // The key's argument part is the output ID, so 42 gives "42"; this method has no
                // flag to bypass the cache.
                MethodCache cache = new MethodCache(Cache, CacheKey, "GetOutputExtensions", outputId.ToString());
                object methodCache = cache.Get();
                if (methodCache != null)
                {
                    result = (DataSet)methodCache;
                }
                else
                {
                    SqlParameter[] parms = new SqlParameter[] {
                        new SqlParameter("@OutputID", outputId)
                    };
                    DataSet ds = this.ExecuteAndReturnDataSet("GetOutputExtensions", parms);

                    // Only a DataSet with at least one table is cached. A null or table-less
                    // result is still returned, but it will be fetched again on the next call.
                    if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                    {
                        cache.Insert(ds, MethodCache.SlidingExpiration.Long);
                    }
                    // result is assigned whether or not ds was cached, so a null ds reaches the
                    // caller as null.
                    result = ds;
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return result;
        }

        /// <summary>
        /// Checks for required address information.
        /// Required are: Address1, City, Region, PostalCode and Country
        /// </summary>
        /// <param name="address1"></param>
        /// <param name="addressCity"></param>
        /// <param name="addressRegion"></param>
        /// <param name="postalCode"></param>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        private static bool IsAddressValid(string address1, string addressCity, string addressRegion, string postalCode, string countryCode)
        {
            // Each field is trimmed first, so whitespace-only text such as "  " counts as missing.
            // A null argument makes Trim throw instead of returning false. The checks run in this
            // order and stop at the first missing field.
            if (address1.Trim().Length == 0)
                return false;
            if (addressCity.Trim().Length == 0)
                return false;
            if (addressRegion.Trim().Length == 0)
                return false;
            if (postalCode.Trim().Length == 0)
                return false;
            if (countryCode.Trim().Length == 0)
                return false;

            return true;
        }

        public DataSet GetUser(string logOnName, bool useCache = false)
        {
            // A null or empty name returns null before the cache or the database is touched.
            if (string.IsNullOrEmpty(logOnName))
                return null;
            DataSet ds = null;
            // Keyed per logon name, so each user has a separate entry.
            MethodCache cache = new MethodCache(Cache, CacheKey, "GetUser", logOnName);

            object methodCache = null;
            // With useCache false, which is the default, the database is always queried, but the
            // result is still inserted below, so later cached calls see this fresh copy.
            if (useCache)
                methodCache = cache.Get();
            if (methodCache != null)
            {
                ds = (DataSet)methodCache;
            }
            else
            {
                try
                {
                    SqlParameter[] parms = new SqlParameter[] {
                        NullableSqlParameter.Create("@UserName", logOnName)
                    };
                    ds = this.ExecuteAndReturnDataSet("GetUser", parms);

                    // Only non-null results are cached; when the query throws, ds stays null and
                    // is returned after logging.
                    if (ds != null)
                    {
                        cache.Insert(ds, MethodCache.SlidingExpiration.Long);
                    }
                }
                catch (Exception ex)
                {
                    TelrinoLog.WriteException(ex);
                }
            }

            return ds;
        }

        public int SetSecurityCredentials(int securityCredentialId, string description, int carrierId, string identifier, string password, bool isDefault)
        {

            // Check that identifier and password are not null. Return an error code is they are,
            // (since neither one can be null in a valid securityCredential.)
            if (identifier == null || password == null)
                return -1;
            // Similarly, identifier and password cannot be too wide.
            if (identifier.Length > 100 || password.Length > 100)
                return -1;

            // If the description is empty, just use the identifier as the description.
            if (description == null || description.Length == 0)
                description = identifier;

            // Validation above happens before any connection is made. A 100-character identifier
            // passes and a 101-character one returns -1. A whitespace-only description is kept,
            // since only null or empty is replaced.
            SqlConnection conn = new SqlConnection();
            int result = 0;
            try
            {
                conn.ConnectionString = base.ConnectionString;
                SqlCommand command = new SqlCommand("SetSecurityCredentials", conn);
                command.CommandType = CommandType.StoredProcedure;
                // @ID is InputOutput with an explicit Int type: securityCredentialId goes in, and
                // whatever the procedure leaves in it becomes the result.
                var IDParameter = new SqlParameter("@ID", SqlDbType.Int);
                IDParameter.Direction = ParameterDirection.InputOutput;
                IDParameter.Value = securityCredentialId;
                command.Parameters.Add(IDParameter);
                command.Parameters.Add(NullableSqlParameter.Create("@Description", description));
                command.Parameters.Add(new SqlParameter("@CarrierID", carrierId));
                command.Parameters.Add(NullableSqlParameter.Create("@Identifier", identifier));
                command.Parameters.Add(NullableSqlParameter.Create("@Password", password));
                command.Parameters.Add(new SqlParameter("@IsDefault", isDefault));
                command.Connection.Open();

                command.ExecuteNonQuery();

                // A DBNull in @ID makes this cast throw; the exception is logged and result stays
                // 0.
                result = (int)command.Parameters["@ID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                // Close runs even when Open failed, because closing a SqlConnection that was never
                // opened does not throw.
                conn.Close();
            }

            return result;

        }


        #region Certificate of Assurance 

        /// <summary>
        /// Strips the namespace from the xml document
        /// </summary>
        /// <param name="oldDom">The Xml Document</param>
        /// <returns></returns>
        private static XmlDocument StripDocumentNamespace(XmlDocument oldDom)
        {
            // Only a root element with a namespace is rewritten; otherwise the same instance is
            // returned as it is.
            if (oldDom.DocumentElement.NamespaceURI.Length > 0)
            {
                // The root's xmlns attribute is blanked, then the document is serialized and
                // reparsed into a new XmlDocument, which is what gets returned. The passed
                // document keeps the changed attribute.
                oldDom.DocumentElement.SetAttribute("xmlns", "");
                XmlDocument newDom = new XmlDocument();
                newDom.LoadXml(oldDom.OuterXml);
                return newDom;
            }
            return oldDom;
        }

        /// <summary>
        /// The setting is read from app settings on every access. A missing setting, or any
        /// exception such as a value that is not a valid absolute URI for the Uri constructor,
        /// falls back to the fixed default address below.
        /// </summary>
        public static Uri EndiciaServerUrl
        {
            get
            {
                try
                {
                    String endiciaServerUrl = ConfigurationManager.AppSettings["EndiciaServerUrl"];
                    if (endiciaServerUrl != null)
                    {
                        // Exactly one trailing slash or backslash is removed. For example, a value
                        // ending in "/api/" ends in "/api" afterwards, while one ending in
                        // "/api//" keeps one slash.
                        if (endiciaServerUrl.EndsWith("/") || endiciaServerUrl.EndsWith("\\"))
                        {
                            endiciaServerUrl = endiciaServerUrl.Substring(0, endiciaServerUrl.Length - 1);
                        }
                        return new Uri(endiciaServerUrl);
                    }
                }
                catch (Exception)
                {
                }
                return new Uri("https://www.envmgr.com");
            }
        }
        #endregion
    }
}
