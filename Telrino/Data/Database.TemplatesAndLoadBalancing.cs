/*
 * Adds calls for product templates, hazardous templates, legacy charges and load-balanced servers
 * to the Database partial class. Most public methods build a list of SqlParameters from their
 * arguments and pass it with a stored procedure name to ExecuteCmd or ExecuteAndReturnDataSet.
 * ExecuteCmd reports success as a bool; ExecuteAndReturnDataSet returns the rows.
 * AddProductTemplate, AddHazardousTemplate and UpdateLoadBalancedServer read an ID back through an
 * InputOutput parameter after a successful call and return 0 when the call fails. The three
 * load-balanced transaction methods share GetTransactionIdentifiers, which routes one identifier
 * into either the shipment parameter or the consolidated parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        public int AddProductTemplate(int? id, int? currentUser, string templateName, string templateData, int permissionType, string templateType)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            // A null id carries no type to infer, so DbType is set explicitly on this InputOutput
            // parameter. After the call, its value is the ID the procedure left in it.
            var idParm = new SqlParameter("@ID", id);
            idParm.Direction = System.Data.ParameterDirection.InputOutput;
            idParm.DbType = System.Data.DbType.Int32;
            parms.Add(idParm);
            parms.Add(NullableSqlParameter.Create("@EditedBy", currentUser));
            // The edit time comes from the application server's clock, with its UTC offset, not
            // from the database.
            parms.Add(new SqlParameter("@EditTimeStamp", DateTimeOffset.Now));
            parms.Add(new SqlParameter("@TemplateName", templateName));
            parms.Add(new SqlParameter("@TemplateData", templateData));
            parms.Add(new SqlParameter("@PermissionType", permissionType));
            parms.Add(new SqlParameter("@TemplateType", templateType));

            if (this.ExecuteCmd("AddProductTemplate", parms, false))
            {
                // Reached only when ExecuteCmd reports success. A failure returns 0 instead, so 0
                // is the failure signal for callers.
                return (int)idParm.Value;
            }

            return 0;
        }

        public DataSet GetProductTemplates(int? id, string templateName, string userName, int recordCount, int recordStart)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(NullableSqlParameter.Create("@ID", id));
            parms.Add(NullableSqlParameter.Create("@TemplateName", templateName));
            parms.Add(new SqlParameter("@UserName", userName));
            parms.Add(new SqlParameter("@RecordCount", recordCount));
            parms.Add(new SqlParameter("@RecordStart", recordStart));

            // The procedure name is singular (GetProductTemplate), while this method and the list
            // method are plural.
            return this.ExecuteAndReturnDataSet("GetProductTemplate", parms, false);
        }

        public DataSet ListProductTemplates(string userName)
        {
            // Passes no ID, an empty template name, a RecordCount of 100 and a RecordStart of 0.
            // Changing these values changes the result for every caller of this list.
            return this.GetProductTemplates(null, string.Empty, userName, 100, 0);
        }

        public bool DeleteProductTemplate(int id)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@ID", id));

            return this.ExecuteCmd("DeleteProductTemplate", parms, false);
        }

        /// <summary>
        /// Sends two parallel sets of amounts, the plain set and the Customer-prefixed set, with
        /// one ISO currency code for both. The ExecuteCmd result is not returned to the caller.
        /// </summary>
        public void SetLegacyCharge(int shipmentID, int packageID, double shippingCharge, double accessorialCharge, double otherCharge, double totalCharge, double netRate, string quoteID, string optionID, double customerShippingCharge, double customerAccessorialCharge, double customerOtherCharge, double customerTotalCharge, double customerNetRate, int isoCurrency)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));
            parms.Add(NullableSqlParameter.Create("@PackageID", packageID));
            parms.Add(new SqlParameter("@ShippingCharge", shippingCharge));
            parms.Add(new SqlParameter("@AccessorialCharge", accessorialCharge));
            parms.Add(new SqlParameter("@OtherCharge", otherCharge));
            parms.Add(new SqlParameter("@TotalCharge", totalCharge));
            parms.Add(new SqlParameter("@NetRate", netRate));
            parms.Add(NullableSqlParameter.Create("@QuoteID", quoteID));
            parms.Add(NullableSqlParameter.Create("@OptionID", optionID));
            parms.Add(new SqlParameter("@CustomerShippingCharge", customerShippingCharge));
            parms.Add(new SqlParameter("@CustomerAccessorialCharge", customerAccessorialCharge));
            parms.Add(new SqlParameter("@CustomerOtherCharge", customerOtherCharge));
            parms.Add(new SqlParameter("@CustomerTotalCharge", customerTotalCharge));
            parms.Add(new SqlParameter("@CustomerNetRate", customerNetRate));
            parms.Add(new SqlParameter("@ISOCurrency", isoCurrency));
            this.ExecuteCmd("SetLegacyCharge", parms, false);
        }
        public int AddHazardousTemplate(int? id, int carrierId, int? carrierServiceId, int? carrierServiceTypeId, int? currentUser, string templateName, string templateData, int permissionType)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            // Same pattern as AddProductTemplate: pass a null id to create a template, get the
            // saved ID back, or get 0 when the call fails.
            var idParm = new SqlParameter("@ID", id);
            idParm.Direction = System.Data.ParameterDirection.InputOutput;
            idParm.DbType = System.Data.DbType.Int32;
            parms.Add(idParm);
            // CarrierID is always sent as a value, while the service and service type IDs may be
            // null.
            parms.Add(new SqlParameter("@CarrierID", carrierId));
            parms.Add(NullableSqlParameter.Create("@CarrierServiceID", carrierServiceId));
            parms.Add(NullableSqlParameter.Create("@CarrierServiceTypeID", carrierServiceTypeId));            
            parms.Add(NullableSqlParameter.Create("@EditedBy", currentUser));
            parms.Add(new SqlParameter("@EditTimeStamp", DateTimeOffset.Now));
            parms.Add(new SqlParameter("@TemplateName", templateName));
            parms.Add(new SqlParameter("@TemplateData", templateData));
            parms.Add(new SqlParameter("@PermissionType", permissionType));
            

            if (this.ExecuteCmd("AddHazardousTemplate", parms, false))
            {
                return (int)idParm.Value;
            }

            return 0;
        }

        /// <summary>
        /// Every filter except userName and the two record values is nullable. The parameters go
        /// one-to-one to the GetHazardousTemplate procedure.
        /// </summary>
        public DataSet GetHazarousTemplates(int? id, int? carrierId, int? carrierServiceId, int? carrierServiceTypeId, string templateName, string userName, int recordCount, int recordStart)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(NullableSqlParameter.Create("@ID", id));
            parms.Add(NullableSqlParameter.Create("@CarrierID", carrierId));
            parms.Add(NullableSqlParameter.Create("@CarrierServiceID", carrierServiceId));
            parms.Add(NullableSqlParameter.Create("@CarrierServiceTypeID", carrierServiceTypeId));
            parms.Add(NullableSqlParameter.Create("@TemplateName", templateName));
            parms.Add(new SqlParameter("@UserName", userName));
            parms.Add(new SqlParameter("@RecordCount", recordCount));
            parms.Add(new SqlParameter("@RecordStart", recordStart));

            return this.ExecuteAndReturnDataSet("GetHazardousTemplate", parms, false);

        }

        public bool DeleteHazardousTemplate(int id)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@ID", id));

            return this.ExecuteCmd("DeleteHazardousTemplate", parms, false);
        }

        public DataSet ListHazardousShippingTemplates(string userName)
        {
            // Same fixed window as ListProductTemplates: no ID or carrier filters, an empty name,
            // 100 records from start 0.
            return this.GetHazarousTemplates(null, null, null, null, string.Empty, userName, 100, 0);
        }

        public DataSet GetAccountServerPools(int accountId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(NullableSqlParameter.Create("@AccountID", accountId));
            
            return this.ExecuteAndReturnDataSet("GetAccountServerPools", parms, false);
        }

        public int CreateAccountMeterServerMapping(int id, int accountID, int meterID, int serverID, bool active)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@ID", id));
            parms.Add(new SqlParameter("@AccountID", accountID));
            // meterID is sent as @ShippingKeyID, as in the load-balanced transaction methods
            // below. The result is 1 or 0 from ExecuteCmd's success, not an ID, because no
            // parameter here is an output.
            parms.Add(new SqlParameter("@ShippingKeyID", meterID));
            parms.Add(new SqlParameter("@ServerID", serverID));
            parms.Add(new SqlParameter("@Active", active));
            if (this.ExecuteCmd("CreateAccountMeterServerMapping", parms, false))
                return 1;
            else return 0;
        }

        public DataSet GetLoadBalancedServers()
        {
            return this.ExecuteAndReturnDataSet("GetLoadBalancedServers", false);
        }

        public int DeleteLoadBalancedServer(int ID)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(NullableSqlParameter.Create("@ServerID", ID));

            // Returns the ID it was given when the call succeeds and 0 when it fails, so a delete
            // of ID 0 always reads as a failure.
            if (this.ExecuteCmd("DeleteLoadBalancedServer", parms, false))
                return ID;
            else return 0;
        }

        public int UpdateLoadBalancedServer(int id, bool active, string defaultImageDirectory, bool deleteImageFiles, int endOfDayRetryAttempts, string etdImageDirectory, string hostName, long labelServerTimeout, string password, int portNumber, string productID, string productVersion, long receiveTimeout, int socketRetryAttempts, string userName, bool useSSL)
        {
            var parms = new List<SqlParameter>();
            // id is a non-nullable int, so its SQL type is inferred and no DbType is set, unlike
            // in the template methods. The value is read back only after success.
            var idParm = new SqlParameter("@ID", id);
            idParm.Direction = System.Data.ParameterDirection.InputOutput;
            parms.Add(idParm);
            parms.Add(new SqlParameter("@Active", active));
            parms.Add(new SqlParameter("@DefaultImageDirectory", defaultImageDirectory));
            parms.Add(new SqlParameter("@DeleteImageFiles", deleteImageFiles));
            parms.Add(new SqlParameter("@EndOfDayRetryAttempts", endOfDayRetryAttempts));
            parms.Add(new SqlParameter("@ETDImageDirectory", etdImageDirectory));
            parms.Add(new SqlParameter("@HostName", hostName));
            // labelServerTimeout and receiveTimeout are long, so they go to the database as 64-bit
            // integers.
            parms.Add(new SqlParameter("@LabelServerTimeout", labelServerTimeout));
            parms.Add(NullableSqlParameter.Create("@Password", password));
            parms.Add(new SqlParameter("@PortNumber", portNumber));
            parms.Add(new SqlParameter("@ProductID", productID));
            parms.Add(new SqlParameter("@ProductVersion", productVersion));
            parms.Add(new SqlParameter("@ReceiveTimeout", receiveTimeout));
            parms.Add(new SqlParameter("@SocketRetryAttempts", socketRetryAttempts));
            parms.Add(NullableSqlParameter.Create("@UserName", userName));
            parms.Add(new SqlParameter("@UseSSL", useSSL));

            if (this.ExecuteCmd("UpdateLoadBalancedServer", parms, false))
                return (int)idParm.Value;

            return 0;
        }

        public bool SetLoadbalancedTransactionDetails(int accountID, int meterID, int loadbalancedServerID, int carrierID, int serviceID, string requestType, string transactionIdentifier, bool isConsolidated)
        {
            bool outcome = true;

            var parms = new List<SqlParameter>();
            string shipmentIdentifier = string.Empty, consolidatedShipmentIdentifier = string.Empty;
            // Routes transactionIdentifier into exactly one of the two identifier parameters and
            // sets the other to an empty string.
            this.GetTransactionIdentifiers(transactionIdentifier, out shipmentIdentifier, out consolidatedShipmentIdentifier, isConsolidated);

            parms.Add(new SqlParameter("@AccountID", accountID));
            parms.Add(new SqlParameter("@ShippingKeyID", meterID));
            parms.Add(new SqlParameter("@ServerID", loadbalancedServerID));
            parms.Add(new SqlParameter("@CarrierID", carrierID));
            parms.Add(new SqlParameter("@ServiceID", serviceID));
            parms.Add(new SqlParameter("@RequestType", requestType));
            parms.Add(NullableSqlParameter.Create("@ShipmentIdentifier", shipmentIdentifier));
            parms.Add(NullableSqlParameter.Create("@ConsolidatedIdentifier", consolidatedShipmentIdentifier));

            outcome = this.ExecuteCmd("AddLoadBalanceTransactionDetails", parms, false);
            return outcome;
        }

        /// <summary>
        /// Sends the same parameters as SetLoadbalancedTransactionDetails, but to
        /// AddLoadBalanceErrorDetails. Keep the two parameter lists in step when changing either.
        /// </summary>
        public bool SetLoadbalancedTransactionErrorDetails(int accountID, int meterID, int loadbalancedServerID, int carrierID, int serviceID, string requestType, string transactionIdentifier, bool isConsolidated)
        {
            bool outcome = true;

            var parms = new List<SqlParameter>();
            string shipmentIdentifier = string.Empty, consolidatedShipmentIdentifier = string.Empty;
            this.GetTransactionIdentifiers(transactionIdentifier, out shipmentIdentifier, out consolidatedShipmentIdentifier, isConsolidated);

            parms.Add(new SqlParameter("@AccountID", accountID));
            parms.Add(new SqlParameter("@ShippingKeyID", meterID));
            parms.Add(new SqlParameter("@ServerID", loadbalancedServerID));
            parms.Add(new SqlParameter("@CarrierID", carrierID));
            parms.Add(new SqlParameter("@ServiceID", serviceID));
            parms.Add(new SqlParameter("@RequestType", requestType));
            parms.Add(NullableSqlParameter.Create("@ShipmentIdentifier", shipmentIdentifier));
            parms.Add(NullableSqlParameter.Create("@ConsolidatedIdentifier", consolidatedShipmentIdentifier));

            outcome = this.ExecuteCmd("AddLoadBalanceErrorDetails", parms, false);
            return outcome;
        }

        public DataSet GetNextLoadbalancedServerInstance(int accountID, string transactionName, string transactionIdentifier, bool isConsolidated)
        {
            var parms = new List<SqlParameter>();
            string shipmentIdentifier = string.Empty, consolidatedShipmentIdentifier = string.Empty;
            this.GetTransactionIdentifiers(transactionIdentifier, out shipmentIdentifier, out consolidatedShipmentIdentifier, isConsolidated);

            parms.Add(new SqlParameter("@AccountID", accountID));
            // transactionName is sent as @TransactionType.
            parms.Add(new SqlParameter("@TransactionType", transactionName));
            parms.Add(NullableSqlParameter.Create("@ShipmentIdentifier", shipmentIdentifier));
            parms.Add(NullableSqlParameter.Create("@ConsolidatedIdentifier", consolidatedShipmentIdentifier));

            return this.ExecuteAndReturnDataSet("GetNextLoadbalancedServerInstance", parms, false);
        }

        public DataSet GetLoadBalancedServerByID(int serverPoolID)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@ServerPoolID", serverPoolID));

            // Unlike the other reads here, this call passes a MethodCache sliding-expiration
            // setting, so repeated calls for the same serverPoolID may be answered from the cache.
            return this.ExecuteAndReturnDataSet("GetLoadBalancedServerByID", parms, false, Telrino.Data.MethodCache.SlidingExpiration.VeryLong);
        }

        /// <summary>
        /// This procedure returns list of servers for EOD manifests
        /// </summary>
        public DataSet GetEODLoadBalancedServerInstances(DateTime manifestShipDate, int accountID, string symbol)
        {
            var parms = new List<SqlParameter>();

            // manifestShipDate is sent as @ManifestDate, and symbol goes through unchanged.
            parms.Add(new SqlParameter("@ManifestDate", manifestShipDate));
            parms.Add(new SqlParameter("@AccountID", accountID));
            parms.Add(new SqlParameter("@Symbol", symbol));            

            return this.ExecuteAndReturnDataSet("GetEODLoadBalancedServerInstances", parms, false);
        }

        public int GetConsolidatedLoadbalancedServerInstance(int consolidatedShipmentID)
        {
            var parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@ConsolidatedShipmentID", consolidatedShipmentID));
            // An output-only parameter with an explicit SqlDbType.Int, since no input value exists
            // to infer a type from. Its value is read only after success; otherwise the method
            // returns 0.
            SqlParameter serverIDparam = new SqlParameter("@ServerID", System.Data.SqlDbType.Int);
            serverIDparam.Direction = System.Data.ParameterDirection.Output;
            parms.Add(serverIDparam);

            if (this.ExecuteCmd("GetConsolidatedLoadbalancedServerInstance", parms, false))
            {
                return (int)serverIDparam.Value;
            }

            return 0;
        }

        public int ArchiveLoadBalancedConsolidatedDetails(int consolidatedShipmentID)
        {
            int outcome = 0;
            var parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@ConsolidatedShipmentID", consolidatedShipmentID));

            // Turns ExecuteCmd's success into 1 and failure into 0.
            if (this.ExecuteCmd("ArchiveLoadBalancedConsolidatedDetails", parms, false))
            {
                outcome = 1;
            }

            return outcome;
        }

        /// <summary>
        /// Example: with "SHP1" and isConsolidated false, shipmentIdentifier is "SHP1" and
        /// consolidatedShipmentIdentifier is empty. With isConsolidated true, the two swap. Both
        /// out values are assigned on every path.
        /// </summary>
        private void GetTransactionIdentifiers(string transactionIdentifier, out string shipmentIdentifier, out string consolidatedShipmentIdentifier, bool isConsolidated)
        {
            if (isConsolidated)
            {
                consolidatedShipmentIdentifier = transactionIdentifier;
                shipmentIdentifier = string.Empty;
            }
            else
            {
                shipmentIdentifier = transactionIdentifier;
                consolidatedShipmentIdentifier = string.Empty;
            }
        }
    }
}
