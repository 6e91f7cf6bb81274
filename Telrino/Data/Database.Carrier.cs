/*
 * Carrier data access for the shared Database class: deleting carriers and their functions,
 * reading custom code translations and carrier services, and adding or updating carrier rows. Each
 * method maps its arguments onto a stored procedure of the same name. The short methods hand off
 * to base helpers such as ExecuteDeleteQuery and ExecuteAndReturnDataSet, while AddCarrier and
 * SetCarrier open and close their own connection. Failures in AddCarrier, SetCarrier and
 * GetCarrierService are logged through TelrinoLog and reported as false or null rather than
 * thrown. GetCarrierService keeps its results in a MethodCache, and the caller can skip reading
 * from it with the useCache flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Telrino.Classes.Logger;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore, IDatabase
    {
        #region delete

        public bool DeleteCarrier(int carrierId)
        {
            // The helper's integer result becomes a bool, so any nonzero value gives true and 0 is
            // the only value reported as failure.
            return ExecuteDeleteQuery("DeleteCarrier", "@CarrierID", carrierId) != 0;
        }


        /// <summary>
        /// Removes a Function of a selected Carrier from the Database
        /// </summary>
        /// <param name="carrierId">The ID of the Carrier</param>
        /// <param name="functionId">The ID of the Carrier's Function</param>
        public bool DeleteCarrierFunction(int carrierId, int functionId)
        {
            // Both IDs are sent, so the procedure is asked about this one carrier and function
            // pairing only; the list overload of ExecuteDeleteQuery already returns the bool
            // passed back here.
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@CarrierID", carrierId));
            param.Add(new SqlParameter("@FunctionID", functionId));
            return ExecuteDeleteQuery("DeleteCarrierFunction", param);
        }

        #endregion

        #region get


        /// <summary>
        /// Retrieves the Custom Carrier Code List from the Database
        /// </summary>
        /// <param name="carrierId">The ID of the Carrier</param>
        /// <returns></returns>
        public DataSet GetCustomCarrierCodeTranslations(int carrierId)
        {
            // The ID goes through NullableSqlParameter.Create, whereas GetCarrierService binds its
            // ID with a plain SqlParameter.
            SqlParameter[] parms = new SqlParameter[] { NullableSqlParameter.Create("@CarrierID", carrierId) };
            return ExecuteAndReturnDataSet("GetCustomCarrierCodeTranslations", parms);
        }

        #endregion

        #region set
        /// <summary>
        /// Updates a carrier through the SetCarrier procedure and returns true unless something in
        /// the try block throws. Unlike AddCarrier, it sends no display order and no
        /// display-default flag, so only the fields listed here reach the procedure.
        /// </summary>
        public bool SetCarrier(int carrierId, string carrierName, bool disabled, bool display, bool requiresEndOfDay, bool isLtl, string carrierCode, string carrierSymbol, string labelSymbol, string internationalLabelSymbol, string endOfDayManifestSymbol)
        {

            SqlConnection conn = new SqlConnection();
            bool result = true;
            try
            {
                // The connection string is assigned inside the try, so a failure at this step is
                // also logged and reported as false instead of reaching the caller.
                conn.ConnectionString = base.ConnectionString;
                SqlCommand command = new SqlCommand("SetCarrier", conn);

                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("@CarrierID", carrierId);
                command.Parameters.AddWithValue("@CarrierName", carrierName);
                command.Parameters.AddWithValue("@Disabled", disabled);
                command.Parameters.AddWithValue("@RequiresEndOfDay", requiresEndOfDay);
                command.Parameters.AddWithValue("@IsLtl", isLtl);
                // The string fields are bound through NullableSqlParameter.Create, while the ID
                // and the flags use AddWithValue; keep that split when adding fields.
                command.Parameters.Add(NullableSqlParameter.Create("@EndOfDayManifestSymbol", endOfDayManifestSymbol));
                command.Parameters.Add(NullableSqlParameter.Create("@CarrierCode", carrierCode));
                command.Parameters.AddWithValue("@Display", display);
                command.Parameters.Add(NullableSqlParameter.Create("@Symbol", carrierSymbol));
                command.Parameters.Add(NullableSqlParameter.Create("@LabelSymbol", labelSymbol));
                command.Parameters.Add(NullableSqlParameter.Create("@InternationalLabelSymbol", internationalLabelSymbol));
                command.Connection.Open();
                command.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                result = false;
            }
            finally
            {
                // Close runs on every path, even when Open was never reached, because closing a
                // SqlConnection that was never opened does not throw.
                conn.Close();
            }

            return result;
        }



        /// <summary>
        /// Adds a new Carrier in the Carrier Table
        /// </summary>
        /// <returns>True if the record has been successfully inserted, false if not.</returns>
        public bool AddCarrier(int carrierId, string carrierName, bool disabled, int displayOrder, bool displayDefault, bool requiresEndOfDay, bool isLtl, string carrierCode, bool display, string symbol, string labelSymbol, string internationalLabelSymbol, string endOfDayManifestSymbol)
        {
            // Follows the same flow as SetCarrier and also sends display order and display
            // default. result starts as true and is set to false only in the catch, so the caller
            // gets true whenever ExecuteNonQuery returns, however many rows the procedure touched.
            SqlConnection conn = new SqlConnection();
            bool result = true;
            try
            {
                conn.ConnectionString = base.ConnectionString;
                SqlCommand command = new SqlCommand("AddCarrier", conn);

                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@CarrierID", carrierId);
                command.Parameters.AddWithValue("@CarrierName", carrierName);
                command.Parameters.AddWithValue("@Disabled", disabled);
                command.Parameters.AddWithValue("@DisplayOrder", displayOrder);
                command.Parameters.AddWithValue("@DisplayDefault", displayDefault);
                command.Parameters.AddWithValue("@RequiresEndOfDay", requiresEndOfDay);
                command.Parameters.Add(NullableSqlParameter.Create("@EndOfDayManifestSymbol", endOfDayManifestSymbol));
                command.Parameters.AddWithValue("@IsLtl", isLtl);
                command.Parameters.Add(NullableSqlParameter.Create("@CarrierCode", carrierCode));
                command.Parameters.AddWithValue("@Display", display);
                command.Parameters.Add(NullableSqlParameter.Create("@Symbol", symbol));
                command.Parameters.Add(NullableSqlParameter.Create("@LabelSymbol", labelSymbol));
                command.Parameters.Add(NullableSqlParameter.Create("@InternationalLabelSymbol", internationalLabelSymbol));
                command.Connection.Open();
                command.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                result = false;
            }
            finally
            {
                conn.Close();
            }

            return result;
        }
        #endregion

        #region Get

        /// <summary>
        /// The cache key combines carrierServiceID and language, so each language has its own entry.
        /// </summary>
        public DataSet GetCarrierService(int carrierServiceID, bool useCache, string language = null)
        {
            DataSet ds = null;
            // For example, ID 12 with language "fr" gives the argument part "12|fr". A null
            // language gives "12|", which is one entry shared by every call made without a
            // language.
            MethodCache cache = new MethodCache(Cache, CacheKey, "GetCarrierService", carrierServiceID.ToString() + "|" + language);

            object methodCache = null;
            // When useCache is false the cache read is skipped, but the fresh result is still
            // inserted below, so a non-cached call refreshes the entry that later cached calls
            // will see.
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
                    var parms = new SqlParameter[] {
                        new SqlParameter("@CarrierServiceId", carrierServiceID),
                        new SqlParameter("@Language", language)
                    };
                    ds = this.ExecuteAndReturnDataSet("GetCarrierService", parms);

                    // Only a non-null DataSet is stored, so a null result is fetched again on the
                    // next call instead of being remembered.
                    if (ds != null)
                    {
                        cache.Insert(ds, MethodCache.SlidingExpiration.Long);
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and the method carries on to return ds, which is still
                    // null if the query itself threw.
                    TelrinoLog.WriteException(ex);
                }
            }

            return ds;
        }

        public DataSet GetAllCarrierPackageTypes()
        {
            // Delegates with the fixed arguments 0 and false; what those arguments select is
            // decided in GetCarrierPackageTypes.
            return GetCarrierPackageTypes(0, false);
        }
        #endregion
    }
}
