/*
 * Builds a Tenant from a DataRow, or from the first row of a DataSet, through DataRowReader, so
 * missing columns or DBNull values become defaults instead of errors. The host name is cut at its
 * first semicolon. A null TenantType marks the master tenant, whose type is then set to 0.
 */
using System;
using System.Data;
using System.Text;
using Telrino.Data;
namespace Telrino.Models
{
	public class Tenant
	{
		public Tenant() { }

		public Tenant(DataRow dr) : this(new DataRowReader(dr)) { }

		public Tenant(DataSet ds) : this(new DataRowReader(ds)) { }

		private Tenant(DataRowReader reader)
		{
			this.ID = reader.GetInt("ID");
			this.ConnectionString = reader.GetString("ConnectionString");
			this.Enabled = reader.GetBool("Enabled");

			this.HostName = reader.GetString("HostName");

			var semiColonIndex = this.HostName.IndexOf(';');

			if (semiColonIndex > -1)
			{
				// Keeps only the text before the first semicolon, so "host1;host2" becomes
				// "host1". A name without a semicolon is left unchanged.
				this.HostName = this.HostName.Substring(0, semiColonIndex);
			}

			this.Name = reader.GetString("Name");

			// A missing or null Priority is set to 0 explicitly, so this constructor never leaves
			// the nullable Priority null.
			if (reader.GetIsNull("Priority"))
			{
				this.Priority = 0;
			}
			else
			{
				this.Priority = reader.GetInt("Priority");
			}

			this.DateCreated = reader.GetDateTime("DateCreated");
			this.DateAllocated = reader.GetNullableDateTime("DateAllocated");

			// Master Tenant Detection: 
			// a record without a tenant type is the master and gets Tenant Type = 0
			this.IsMaster = reader.GetIsNull("TenantType");

			if (this.IsMaster)
			{
				this.TenantType = 0;
			}
			else
			{
				// GetInt returns 0 for a value that cannot be converted, so a non-master tenant
				// can still end up with type 0.
				this.TenantType = reader.GetInt("TenantType");
			}



			this.SqlServerID = reader.GetInt("SqlServerID");
		}

		public int ID { get; set; }

		public string Name { get; set; }

		public string HostName { get; set; }

		public string ConnectionString { get; set; }

		public bool Enabled { get; set; }

		public int? Priority { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateAllocated { get; set; }

		public int? TenantType { get; set; }

		public bool IsMaster { get; private set; }

		public int SqlServerID { get; private set; }
	}
}
