/*
 * Holds a server's ID, host name, last check-in time, scheduler flag and product version.
 */
using System;

namespace Telrino.Models
{
	public class Server
	{
		public int ID { get; set; }

		public string HostName { get; set; }

		public DateTime LastCheckIn { get; set; }

		public bool Scheduler { get; set; }

		public string ProductVersion { get; set; }
	}
}
