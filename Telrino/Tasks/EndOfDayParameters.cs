/*
 * Extends TaskParameters with end-of-day settings: carrier and account identity, credentials, the
 * manifest range, the closing date and the origin address. The base constructors call Parse, which
 * sends each name/value pair to the ParseArgument override here. Unmatched names fall through to
 * the base switch. ToString writes the same names after the base arguments, so its output can be
 * turned back into an equal set of values by the string constructor, except that DateClosed keeps
 * only its date.
 */
using System;
using Telrino.Tasks;

namespace Telrino.Tasks
{
	public class EndOfDayParameters : TaskParameters
	{
		public EndOfDayParameters() {}
		public EndOfDayParameters(string[] args) : base(args) { }
		public EndOfDayParameters(string args) : base(args) { }

		public string ShippingKey { get; set; }
		public int ShippingKeyID { get; set; }
		public string UserName { get; set; }
		public int EndOfDayID { get; set; }
		public int CarrierID { get; set; }
		public string CarrierSymbol { get; set; }
		public string SecurityCredentialsUserName { get; set; }
		public string SecurityCredentialsPassword { get; set; }
		public string AccountNumber { get; set; }
		public string Identifier { get; set; }
		public DateTime DateClosed { get; set; }
		public int ManifestNumberRangeID { get; set; }
		public int AccountType { get; set; }
		public string MailerID { get; set; }
		public string CarrierUserID { get; set; }
		public string CarrierPassword { get; set; }
		public string EntryFacilityZip { get; set; }
		public string UriParameters { get; set; }
		public bool Live { get; set; }
		public string OriginName { get; set; }
		public string OriginCompany { get; set; }
		public string OriginAddress1 { get; set; }
		public string OriginAddress2 { get; set; }
		public string OriginCity { get; set; }
		public string OriginPostalCode { get; set; }
		public string OriginRegion { get; set; }
		public string OriginCountry { get; set; }
		public string OutputRoot { get; set; }

		protected override void ParseArgument(string argName, string argValue)
		{
			switch (argName)
			{
				// Convert.ToBoolean accepts "True" or "False" in any letter case, which matches
				// what bool.ToString writes in ToString. Any other text throws FormatException,
				// which Parse reports as an ApplicationException.
				case "live": this.Live = Convert.ToBoolean(argValue); break;
				case "username": this.UserName = argValue; break;
				case "carrierid": this.CarrierID = Convert.ToInt32(argValue); break;
				case "carriersymbol": this.CarrierSymbol = argValue; break;
				case "identifier": this.Identifier = argValue; break;
				case "accountnumber": this.AccountNumber = argValue; break;
				case "shippingkey": this.ShippingKey = argValue; break;
				// Names are matched case-sensitively, so this key must keep its capital ID.
				// ToString writes it the same way.
				case "shippingkeyID": this.ShippingKeyID = Convert.ToInt32(argValue); break;
				case "securitycredentialsusername": this.SecurityCredentialsUserName = argValue; break;
				case "securitycredentialspassword": this.SecurityCredentialsPassword = argValue; break;
				// Convert.ToDateTime reads the year-month-day text that ToString produces through
				// ToIsoDate. Empty or unparseable text throws FormatException, which Parse reports
				// as an ApplicationException.
				case "dateclosed": this.DateClosed = Convert.ToDateTime(argValue); break;
				case "endofdayid": this.EndOfDayID = Convert.ToInt32(argValue); break;
				case "mailerid": this.MailerID = argValue; break;
				case "carrieruserid": this.CarrierUserID = argValue; break;
				case "carrierpassword": this.CarrierPassword = argValue; break;
				// The argument name is entryfacilityzipcode even though the property is
				// EntryFacilityZip. ToString writes the same name, so round trips still match.
				case "entryfacilityzipcode": this.EntryFacilityZip = argValue; break;
				case "manifestnumberrangeid": this.ManifestNumberRangeID = Convert.ToInt32(argValue); break;
				case "uriparameters": this.UriParameters = argValue; break;
				case "accounttype": this.AccountType = Convert.ToInt32(argValue); break;
				case "originaddress1": this.OriginAddress1 = argValue; break;
				case "originaddress2": this.OriginAddress2 = argValue; break;
				case "origincity": this.OriginCity = argValue; break;
				case "originpostalcode": this.OriginPostalCode = argValue; break;
				case "originregion": this.OriginRegion = argValue; break;
				case "origincountry": this.OriginCountry = argValue; break;
				case "originname": this.OriginName = argValue; break;
                case "origincompany": this.OriginCompany = argValue; break;
				case "outputroot": this.OutputRoot = argValue; break;

				// Shared names such as id, tenantid or logid are handled by the base class.
				// Unknown names are dropped without error.
				default: base.ParseArgument(argName, argValue); break;
			}
		}

		public override string ToString()
		{
			var s = string.Empty;
			
			// String properties that were never set are written as empty quotes by
			// FormatExeArgument and parse back as empty strings, not null.
			s += this.FormatExeArgument("live", this.Live.ToString()) + " ";
			s += this.FormatExeArgument("username", this.UserName) + " ";
			s += this.FormatExeArgument("carrierid", this.CarrierID.ToString()) + " ";
			s += this.FormatExeArgument("carriersymbol", this.CarrierSymbol) + " ";
			s += this.FormatExeArgument("identifier", this.Identifier) + " ";
			s += this.FormatExeArgument("accountnumber", this.AccountNumber) + " ";
			s += this.FormatExeArgument("shippingkey", this.ShippingKey) + " ";
			s += this.FormatExeArgument("shippingkeyID", this.ShippingKeyID.ToString()) + " ";
			s += this.FormatExeArgument("securitycredentialsusername", this.SecurityCredentialsUserName) + " ";
			s += this.FormatExeArgument("securitycredentialspassword", this.SecurityCredentialsPassword) + " ";
			// Only the date part is written, so any time of day on DateClosed is lost when the
			// string is parsed back.
			s += this.FormatExeArgument("dateclosed", this.ToIsoDate(this.DateClosed)) + " ";
			s += this.FormatExeArgument("endofdayid", this.EndOfDayID.ToString()) + " ";
			// Integer fields that were never set are written as '0' and parse back to 0.
			s += this.FormatExeArgument("accounttype", this.AccountType.ToString()) + " ";
			s += this.FormatExeArgument("mailerid", this.MailerID) + " ";
			s += this.FormatExeArgument("carrieruserid", this.CarrierUserID) + " ";
			s += this.FormatExeArgument("carrierpassword", this.CarrierPassword) + " ";
			s += this.FormatExeArgument("entryfacilityzipcode", this.EntryFacilityZip) + " ";
			s += this.FormatExeArgument("manifestnumberrangeid", this.ManifestNumberRangeID.ToString()) + " ";
			s += this.FormatExeArgument("uriparameters", this.UriParameters) + " ";
			s += this.FormatExeArgument("originaddress1", this.OriginAddress1) + " ";
			s += this.FormatExeArgument("originaddress2", this.OriginAddress2) + " ";
			s += this.FormatExeArgument("origincity", this.OriginCity) + " ";
			s += this.FormatExeArgument("originpostalcode", this.OriginPostalCode) + " ";
			s += this.FormatExeArgument("originregion", this.OriginRegion) + " ";
			s += this.FormatExeArgument("originname", this.OriginName) + " ";
            s += this.FormatExeArgument("origincompany", this.OriginCompany) + " ";
			s += this.FormatExeArgument("origincountry", this.OriginCountry) + " ";
			s += this.FormatExeArgument("outputroot", this.OutputRoot) + " ";
				
			// The base fields are written first, and each subclass entry ends with a quote and a
			// space so SplitArguments can separate it.
			return base.ToString() + s;
		}
	}
}
