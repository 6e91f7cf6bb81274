/*
 * Extends TaskParameters with settings for closing a consolidated shipment, read from and written
 * to name='value' arguments. The base constructors call Parse, which passes each name/value pair
 * to the ParseArgument override here. Names that are not matched here fall through to the base
 * switch for the shared task fields. ToString appends these fields after the base ones, so its
 * output can be parsed back by the string constructor.
 */
using System;


namespace Telrino.Tasks
{
	public class ConsolidatedCloseParameters : TaskParameters
	{
		public ConsolidatedCloseParameters() {}
		public ConsolidatedCloseParameters(string[] args) : base(args) { }
		public ConsolidatedCloseParameters(string args) : base(args) { }

		public string UserName { get; set; }
		public int CarrierID { get; set; }
		public int ShippingKeyID { get; set; }
		public string SecurityCredentialsUserName { get; set; }
		public string SecurityCredentialsPassword { get; set; }
		public string ShippingKey { get; set; }
		public string AccountNumber { get; set; }
		public int ConsolidatedShipmentID { get; set; }
		public string ApiIdentifier { get; set; }
		public string PortOfEntry { get; set; }
		public string IORCode { get; set; }
		public string IsoDate { get; set; }
		public int ConsolidatedShipmentTypeID { get; set; }
		public string RecipientCountry { get; set; }
		public string ShipDate { get; set; }
		public string ConsolidatedShipmentApiIdentifier { get; set; }

		protected override void ParseArgument(string argName, string argValue)
		{
			switch (argName)
			{
				case "username":
					this.UserName = argValue;
					break;
					
				case "carrierid":
					// Convert.ToInt32 throws FormatException on non-numeric or empty text, and
					// Parse turns that into an ApplicationException naming the value. A number too
					// large for an int throws OverflowException, which Parse does not convert.
					this.CarrierID = Convert.ToInt32(argValue);
					break;

				case "accountnumber":
					this.AccountNumber = argValue;
					break;

				case "securitycredentialsusername":
					this.SecurityCredentialsUserName = argValue;
					break;

				case "securitycredentialspassword":
					this.SecurityCredentialsPassword = argValue;
					break;

				case "consolidatedshipmentid":
					this.ConsolidatedShipmentID = Convert.ToInt32(argValue);
					break;

				case "consolidatedshipmentapiidentifier":
					this.ConsolidatedShipmentApiIdentifier = argValue;
					break;

				case "portofentry":
					this.PortOfEntry = argValue;
					break;

				case "shippingkey":
					this.ShippingKey = argValue;
					break;

				case "iorcode":
					this.IORCode = argValue;
					break;

				case "shipdate":
					this.ShipDate = argValue;
					break;

				case "consolidatedshipmenttypeid":
					this.ConsolidatedShipmentTypeID = Convert.ToInt32(argValue);
					break;

				case "recipientcountry":
					this.RecipientCountry = argValue;
					break;

				// Names not matched here, such as tenantid or taskid, go to the base switch. A
				// name that neither switch knows is ignored without error.
				default:
					base.ParseArgument(argName, argValue);
					break;
			}
		}

		public override string ToString()
		{
			var s = string.Empty;
			
			s += this.FormatExeArgument("username", this.UserName) + " ";
			// Integer fields that were never set are written as '0' and parse back to 0.
			s += this.FormatExeArgument("carrierid", this.CarrierID.ToString()) + " ";
			s += this.FormatExeArgument("accountnumber", this.AccountNumber) + " ";
			s += this.FormatExeArgument("securitycredentialsusername", this.SecurityCredentialsUserName) + " ";
			s += this.FormatExeArgument("securitycredentialspassword", this.SecurityCredentialsPassword) + " ";
			s += this.FormatExeArgument("consolidatedshipmentid", this.ConsolidatedShipmentID.ToString()) + " ";
			s += this.FormatExeArgument("consolidatedshipmentapiidentifier", this.ConsolidatedShipmentApiIdentifier) + " ";
			s += this.FormatExeArgument("portofentry", this.PortOfEntry) + " ";
			s += this.FormatExeArgument("shippingkey", this.ShippingKey) + " ";
			s += this.FormatExeArgument("iorcode", this.IORCode) + " ";
			s += this.FormatExeArgument("shipdate", this.ShipDate) + " ";
			s += this.FormatExeArgument("consolidatedshipmenttypeid", this.ConsolidatedShipmentTypeID.ToString()) + " ";
			s += this.FormatExeArgument("recipientcountry", this.RecipientCountry) + " ";
			
			// Base arguments come first, for example "id='0' tenantid='3' ... username='x' ". Each
			// entry ends with a quote and a space, which is the pattern SplitArguments splits on.
			return base.ToString() + s;
		}
	}
}
