/*
 * Wraps stored procedures for shipment searches, hazardous packaging types, routing rules with
 * their day-of-week entries and routes, rate groups and their members, and products, handing
 * parameters to the inherited ExecuteAndReturnDataSet, ExecuteCmd and ExecuteDeleteQuery helpers.
 * The paged searches share one shape: a search expression that may be null plus start and limit
 * values. Set methods other than SetRateGroupDisplayOrder pass the record ID as an InputOutput
 * parameter and return what the procedure leaves in it, or 0 when ExecuteCmd reports failure.
 * Routing-rule maximums follow one convention: SetRoutingRule stores a 0 maximum as
 * Int32.MaxValue, and GetRoutingRules turns Int32.MaxValue back into 0 through ToZeroIfMaxValue.
 */
namespace Telrino.Data
{
	using System;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.Data;
	
	
	/// <summary>
	/// Telrino Data Object Layer
	/// </summary>
	public partial class Database : DatabaseCore
	{

        /// <summary>
        /// Get the end of day shipments based on a search criteria
        /// </summary>
        public DataSet SearchEndOfDayShipments(String searchExpression, Int32 start, Int32 limit)
        {
            // The expression goes through NullableSqlParameter.Create so a null search can be
            // sent, while Start and Limit are plain parameters; no range check is made here, so
            // zero or negative paging values reach the procedure exactly as given.
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            prms.Add(new SqlParameter("@Start", start));
            prms.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchEndOfDayShipments", prms);
        }

        /// <summary>
        /// Same paged-search parameters as SearchEndOfDayShipments, sent to the
        /// SearchConsolidatedShipments procedure.
        /// </summary>
        public DataSet SearchConsolidatedShipments(String searchExpression, Int32 start, Int32 limit)
        {
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            prms.Add(new SqlParameter("@Start", start));
            prms.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchConsolidatedShipments", prms);
        }

        /// <summary>
        /// Same paged-search parameters as SearchEndOfDayShipments, sent to the SearchShipments
        /// procedure.
        /// </summary>
        public DataSet SearchShipments(String searchExpression, Int32 start, Int32 limit)
        {
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            prms.Add(new SqlParameter("@Start", start));
            prms.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchShipments", prms);
        }

        /// <summary>
        /// Same paged-search parameters as SearchEndOfDayShipments, sent to the SearchOutputItems
        /// procedure.
        /// </summary>
        public DataSet SearchOutputItems(String searchExpression, Int32 start, Int32 limit)
        {
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            prms.Add(new SqlParameter("@Start", start));
            prms.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchOutputItems", prms);
        }

        /// <summary>
        /// Same paged-search parameters as SearchEndOfDayShipments, sent to the SearchBPODDocuments
        /// procedure.
        /// </summary>
        public DataSet SearchBPODDocuments(String searchExpression, Int32 start, Int32 limit)
        {
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            prms.Add(new SqlParameter("@Start", start));
            prms.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchBPODDocuments", prms);
        }

        public DataSet GetShipmentOutputs(Int32? shipmentId, Int32? consolidatedId, Int32? endOfDayId)
        {
            List<SqlParameter> prms = new List<SqlParameter>();
            // Each of the three IDs is nullable and wrapped by NullableSqlParameter.Create, so the
            // caller may supply any subset of shipment, consolidated shipment and end-of-day IDs.
            prms.Add(NullableSqlParameter.Create("@ShipmentID", shipmentId));
            prms.Add(NullableSqlParameter.Create("@ConsolidatedShipmentID", consolidatedId));
            prms.Add(NullableSqlParameter.Create("@EndOfDayID", endOfDayId));

            return ExecuteAndReturnDataSet("GetShipmentOutputs", prms);
        }

        public DataSet GetEODOutputs(Int32 endOfDayID, Int32 start, Int32 limit)
        {
            List<SqlParameter> prms = new List<SqlParameter>();
            // endOfDayID is a non-nullable Int32 here, so the nullable wrapper is always given a
            // value.
            prms.Add(NullableSqlParameter.Create("@EndOfDayID", endOfDayID));
            prms.Add(new SqlParameter("@Start", start));
            prms.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("GetEODOutputs", prms);
        }

        public int SetHazardousPackagingType(int id, string description)
        {
            List<SqlParameter> prms = new List<SqlParameter>();

            SqlParameter idParam = new SqlParameter("@ID", id);
            // InputOutput lets the procedure replace the ID that was sent in; the new value is
            // read back only after ExecuteCmd returns true.
            idParam.Direction = ParameterDirection.InputOutput;
            prms.Add(idParam);
            prms.Add(new SqlParameter("@Description", description));

            if (ExecuteCmd("SetHazardousPackagingType", prms))
            { return Convert.ToInt32(idParam.Value); }

            return 0;
        }

        public int DeleteHazardousPackagingType(int id)
        {
            // Returns whatever ExecuteDeleteQuery yields for the given ID under the lowercase
            // "@id" parameter name.
            return this.ExecuteDeleteQuery("DeleteHazardousPackagingType", "@id", id);
        }

        public DataSet GetHazardousPackagingTypes()
        {
            return this.ExecuteAndReturnDataSet("GetHazardousPackagingTypes");
        }


		public DataSet GetRoutingRuleDaysOfWeek(Int32 routingRuleID)
		{
			SqlParameter param = new SqlParameter("@RoutingRuleID", routingRuleID);
			return this.ExecuteAndReturnDataSet("GetRoutingRuleDaysOfWeek", param);
		}

		public int DeleteRoutingRuleDayOfWeek(Int32 routingRuleDaysOfWeekID)
		{
			return this.ExecuteDeleteQuery("DeleteRoutingRuleDayOfWeek", "@RoutingRuleDaysOfWeekID", routingRuleDaysOfWeekID);
		}

		public DataSet GetRoutingRule(Int32 routingRuleID)
		{
			SqlParameter param = new SqlParameter("@RoutingRuleID", routingRuleID);
			return this.ExecuteAndReturnDataSet("GetRoutingRule", param);
		}

		/// <summary>
		/// Reverses the Int32.MaxValue sentinel that SetRoutingRule writes for an unset maximum,
		/// returning 0 for the sentinel and for any value that cannot be converted.
		/// </summary>
		double ToZeroIfMaxValue(object val)
		{
			try
			{
				Double result = Convert.ToDouble(val);
				// Convert.ToInt32 rounds the double, so 2147483647.0 matches and yields 0, while
				// 500.5 rounds to 500, does not match, and comes back as 500.5 unchanged; a value
				// beyond Int32 range makes Convert.ToInt32 throw OverflowException, which lands in
				// the catch.
				return (Convert.ToInt32(result) != Int32.MaxValue) ? result : 0;
			}
			catch { }
			return 0;
		}

		public DataSet SearchRoutingRules(String searchExpression, Int32 start, Int32 limit)
		{
			List<SqlParameter> prms = new List<SqlParameter>();
			prms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
			prms.Add(new SqlParameter("@Start", start));
			prms.Add(new SqlParameter("@Limit", limit));

			return this.ExecuteAndReturnDataSet("SearchRoutingRules", prms);
		}


		public DataSet GetRoutingRules()
		{
			DataSet ds = this.ExecuteAndReturnDataSet("GetRoutingRules");

			if (ds != null && ds.Tables.Count > 0)
			{
				// Rows are edited in place and none are removed, so walking backwards has no
				// effect on the outcome; only the first table is touched, and each of the three
				// named columns must exist or the DataRow indexer throws ArgumentException.
				for (int index = ds.Tables[0].Rows.Count - 1; index >= 0; index--)
				{
					ds.Tables[0].Rows[index]["WeightMaximum"] = ToZeroIfMaxValue(ds.Tables[0].Rows[index]["WeightMaximum"]);
					ds.Tables[0].Rows[index]["DeclaredValueMaximum"] = ToZeroIfMaxValue(ds.Tables[0].Rows[index]["DeclaredValueMaximum"]);
					ds.Tables[0].Rows[index]["PackageCountMaximum"] = ToZeroIfMaxValue(ds.Tables[0].Rows[index]["PackageCountMaximum"]);
				}
			}

			return ds;
		}

		public DataSet GetRoute(Int32 routeId)
		{
			List<SqlParameter> prms = new List<SqlParameter>();
			// Loads a single route through the GetRoutes procedure by passing just @RouteID.
			prms.Add(NullableSqlParameter.Create("@RouteID", routeId));

			return this.ExecuteAndReturnDataSet("GetRoutes", prms);
		}

		public DataSet SearchRoutes(String searchExpression, Int32 start, Int32 limit)
		{
			List<SqlParameter> prms = new List<SqlParameter>();
			prms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
			prms.Add(new SqlParameter("@Start", start));
			prms.Add(new SqlParameter("@Limit", limit));

			return this.ExecuteAndReturnDataSet("SearchRoutes", prms);
		}

		public DataSet GetRoutingRuleRoutes()
		{
			return this.ExecuteAndReturnDataSet("GetRoutingRuleRoutes");
		}

		public int DeleteRoutingRule(Int32 routeId)
		{
			// The argument named routeId is sent as @RoutingRuleID, so callers pass a routing rule
			// ID here.
			return this.ExecuteDeleteQuery("DeleteRoutingRule", "@RoutingRuleID", routeId);
		}

		public int DeleteRoutingRuleRoute(Int32 routeId)
		{
			// Here routeId is sent as @RouteID and removes a route entry, unlike DeleteRoutingRule
			// above.
			return this.ExecuteDeleteQuery("DeleteRoutingRuleRoute", "@RouteID", routeId);
		}

		public Int32 SetRoutingRule(Int32 routeId, String name, String parameter1, String parameter2, String parameter3, Double weightMinimum, Double weightMaximum, Int32 packageCountMinimum, Int32 packageCountMaximum, Double declaredValueMinimum, Double declaredValueMaximum, bool enabled, String customerName, String customerIdentifier, Int32? originLocationID, String destination)
		{
			// InputOutput carries the rule ID in and the procedure's ID back out, which is what
			// the method returns on success.
			SqlParameter param = new SqlParameter("@RoutingRuleID", routeId );
			param.Direction = ParameterDirection.InputOutput;

			List<SqlParameter> prms = new List<SqlParameter>();
			prms.Add(param);
			prms.Add(new SqlParameter("@Name", name));
			prms.Add(NullableSqlParameter.Create("@Parameter1", parameter1));
			prms.Add(NullableSqlParameter.Create("@Parameter2", parameter2));
			prms.Add(NullableSqlParameter.Create("@Parameter3", parameter3));
			prms.Add(new SqlParameter("@WeightMinimum", weightMinimum));
			// A 0 maximum becomes the Int32.MaxValue sentinel, so weightMaximum 0 is sent as
			// 2147483647 and 25.5 is sent as 25.5; because the ternary mixes Int32 and Double,
			// both branches produce a Double.
			prms.Add(new SqlParameter("@WeightMaximum", (weightMaximum == 0) ? Int32.MaxValue : weightMaximum ));
			prms.Add(new SqlParameter("@PackageCountMinimum", packageCountMinimum));
			// Both branches are Int32 here, so packageCountMaximum 0 is sent as the integer
			// 2147483647 and GetRoutingRules later maps it back to 0.
			prms.Add(new SqlParameter("@PackageCountMaximum", (packageCountMaximum == 0) ? Int32.MaxValue : packageCountMaximum ));
			prms.Add(new SqlParameter("@DeclaredValueMinimum", declaredValueMinimum));
			prms.Add(new SqlParameter("@DeclaredValueMaximum", (declaredValueMaximum == 0) ? Int32.MaxValue : declaredValueMaximum));
			prms.Add(new SqlParameter("@Enabled", enabled));
			prms.Add(NullableSqlParameter.Create("@CustomerName", customerName));
			prms.Add(NullableSqlParameter.Create("@CustomerIdentifier", customerIdentifier));
			prms.Add(NullableSqlParameter.Create("@OriginLocationID", originLocationID));
			prms.Add(NullableSqlParameter.Create("@Destination", destination));

			if (ExecuteCmd("SetRoutingRule", prms))
			{ return (Int32)param.Value; }

			return 0;
		}

		public Int32 SetRoutingRuleDayOfWeek(Int32 routingRuleDaysOfWeekID, Int32 routingRuleID, Int32 daysofWeekID, Int32 utilTime, Int32 startTime)
		{
			List<SqlParameter> prms = new List<SqlParameter>();

			SqlParameter param = new SqlParameter("@RoutingRuleDaysOfWeekID", routingRuleDaysOfWeekID);
			param.Direction = ParameterDirection.InputOutput;
			prms.Add(param);
			prms.Add(new SqlParameter("@RoutingRuleID", routingRuleID));
			prms.Add(new SqlParameter("@DaysOfWeekID", daysofWeekID));
			// The utilTime argument is sent as @UntilTime, and both times are passed as plain
			// integers without checks.
			prms.Add(new SqlParameter("@UntilTime", utilTime));
			prms.Add(new SqlParameter("@StartTime", startTime));

			if (ExecuteCmd("SetRoutingRuleDayOfWeek", prms))
			{ return (Int32)param.Value; }

			return 0;
		}

		public Int32 SetRoutingRuleRoute(Int32 routeId, Int32 routingRuleID, Int32? carrierId, Int32? carrierServiceId, Int32? billingPayerTypeID, String billingAccountNumber, bool insurance, String notes, Int32? rateGroupID, String returnParameter, bool isDefault, String description)
		{
			List<SqlParameter> prms = new List<SqlParameter>();

			// The route ID goes in and comes back through this InputOutput parameter; nullable
			// carrier, service, payer and rate group IDs are sent through
			// NullableSqlParameter.Create.
			SqlParameter param = new SqlParameter("@RouteID", routeId);
			param.Direction = ParameterDirection.InputOutput;
			prms.Add(param);
			prms.Add(new SqlParameter("@RoutingRuleID", routingRuleID));
			prms.Add(NullableSqlParameter.Create("@CarrierID", carrierId));
			prms.Add(NullableSqlParameter.Create("@CarrierServiceID", carrierServiceId));
			prms.Add(NullableSqlParameter.Create("@BillingPayerTypeID", billingPayerTypeID));
			prms.Add(NullableSqlParameter.Create("@BillingAccountNumber", billingAccountNumber));
			prms.Add(new SqlParameter("@Insurance", insurance));
			prms.Add(NullableSqlParameter.Create("@Notes", notes));
			prms.Add(NullableSqlParameter.Create("@RateGroupID", rateGroupID));
			prms.Add(NullableSqlParameter.Create("@ReturnParameter", returnParameter));
			prms.Add(new SqlParameter("@Default", isDefault));
			prms.Add(NullableSqlParameter.Create("@Description", description));

			if (ExecuteCmd("SetRoutingRuleRoute", prms))
			{ return (Int32)param.Value; }

			return 0;
		}

		public DataSet GetRateGroups()
		{
			return this.ExecuteAndReturnDataSet("GetRateGroups");
		}

		public int DeleteRateGroup(Int32 rateGroupId)
		{
			return this.ExecuteDeleteQuery("DeleteRateGroup", "@RateGroupID", rateGroupId);
		}

		public DataSet GetRateGroup(Int32 rateGroupId)
		{
			SqlParameter param = new SqlParameter("@RateGroupId", rateGroupId);
			return this.ExecuteAndReturnDataSet("GetRateGroup", param);
		}

		public Boolean SetRateGroupDisplayOrder(Int32 rateGroupId, Int32 displayOrder)
		{
			List<SqlParameter> prms = new List<SqlParameter>();
			prms.Add(new SqlParameter("@RateGroupID", rateGroupId));
			prms.Add(new SqlParameter("@DisplayOrder", displayOrder));

			// Both parameters are input only, so nothing is read back and the method simply
			// reports ExecuteCmd's success flag.
			if (ExecuteCmd("SetRateGroupDisplayOrder", prms))
			{ return true; }

			return false;
		}

		public int SetRateGroup(Int32 rateGroupId, String description, Int32 displayOrder, Boolean displayDefault)
		{
			List<SqlParameter> prms = new List<SqlParameter>();

			// The rate group ID travels as InputOutput and is returned after a successful
			// ExecuteCmd, or 0 on failure.
			SqlParameter param = new SqlParameter("@RateGroupID", rateGroupId);
			param.Direction = ParameterDirection.InputOutput;
			prms.Add(param);
			prms.Add(NullableSqlParameter.Create("@Description", description));
			prms.Add(new SqlParameter("@DisplayOrder", displayOrder));
			prms.Add(new SqlParameter("@DisplayDefault", displayDefault));

			if (ExecuteCmd("SetRateGroup", prms))
			{ return (Int32)param.Value; }

			return 0;
		}

		public int SetRateGroupMember(Int32 groupMemberId, Int32 rateGroupId, int carrierId, Int32? carrierServiceId, Int32? carrierPackageTypeId, Int32 displayOrder)
		{
			List<SqlParameter> prms = new List<SqlParameter>();

			// The member ID is InputOutput; the carrier ID is required, while the service and
			// package type IDs may be null.
			SqlParameter param= new SqlParameter("@RateGroupMemberID",groupMemberId);
			param.Direction= ParameterDirection.InputOutput;
			prms.Add(param);
			prms.Add(new SqlParameter("@RateGroupId", rateGroupId));
			prms.Add(new SqlParameter("@CarrierId", carrierId));
			prms.Add(NullableSqlParameter.Create("@CarrierserviceId", carrierServiceId));
			prms.Add(NullableSqlParameter.Create("@CarrierPackageTypeID", carrierPackageTypeId));
			prms.Add(new SqlParameter("@DisplayOrder", displayOrder));

			if (ExecuteCmd("SetRateGroupMember", prms))
			{ return (Int32)param.Value; }

			return 0;
		}

		public int DeleteRateGroupMember(Int32 groupMemberId)
		{
			return this.ExecuteDeleteQuery("DeleteRateGroupMember", "@RateGroupMemberID", groupMemberId);
		}

		public DataSet GetRateGroupMembers(Int32 rateGroupID)
		{
			SqlParameter param = new SqlParameter("@RateGroupID", rateGroupID);
			// Members for one group come from the GetRateGroupMembersByGroup procedure, keyed by
			// @RateGroupID.
			return this.ExecuteAndReturnDataSet("GetRateGroupMembersByGroup", param);
		}

		public DataSet GetProducts()
		{
			return this.ExecuteAndReturnDataSet("GetProducts");
		}

		public DataSet GetProduct(Int32 productId)
		{
			List<SqlParameter> prms = new List<SqlParameter>();
			prms.Add(new SqlParameter("@ProductID", productId));
			// Only @ProductID comes from the caller; the product number and the four reference
			// parameters are always sent as string.Empty.
			prms.Add(NullableSqlParameter.Create("@ProductNumber", string.Empty));
			prms.Add(NullableSqlParameter.Create("@ProductReference1", string.Empty));
			prms.Add(NullableSqlParameter.Create("@ProductReference2", string.Empty));
			prms.Add(NullableSqlParameter.Create("@ProductReference3", string.Empty));
			prms.Add(NullableSqlParameter.Create("@ProductReference4", string.Empty));

			return this.ExecuteAndReturnDataSet("GetProduct", prms);
		}

		public int DeleteProduct(Int32 productId)
		{
			return this.ExecuteDeleteQuery("DeleteProduct", "@ProductID", productId);
		}
        
	}
	
}
