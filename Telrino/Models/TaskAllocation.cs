/*
 * Holds a task allocation's tenant, task type, status, scheduled time and parameter string. The
 * task ID and server ID may be null.
 */
using System;

namespace Telrino.Models
{
	public class TaskAllocation
	{
		public int ID { get; set; }

		public int TenantID { get; set; }

		public int? TaskID { get; set; }

		public int TaskTypeID { get; set; }

		public int? ServerID { get; set; }

		public string Parameters { get; set; }

		public TaskStatus Status { get; set; }

		public DateTime ScheduledTime { get; set; }
	}
}
