/*
 * Holds one scheduled task and its type, and either can be built from a database row through
 * DataRowReader. The row constructor reads the task's columns and the type's columns from the same
 * row, so one joined row fills both objects. TaskType can also be built on its own from a row.
 * Type has a private setter, so only the constructors set it.
 */
using System;
using System.Data;

namespace Telrino.Models
{
    public class Task
    {
        public Task()
        {
            // Starts with an empty TaskType rather than null, so code can use Type on a new task
            // without a null check.
            this.Type = new Task.TaskType();
        }

        public Task(TaskType type)
        {
            this.Type = type;
        }

        public Task(DataRow row)
        {
            Telrino.Data.DataRowReader reader = new Telrino.Data.DataRowReader(row);

            this.Type = new TaskType(reader);
            this.ID = reader.GetInt("ID");
            this.AccountID = reader.GetInt("AccountID");
            this.Enabled = reader.GetBool("Enabled");
            this.RepeatInterval = reader.GetInt("RepeatInterval");
            this.RunAt = reader.GetString("RunAt");
            // Only LastRun is read with the nullable date reader. StartsOn and EndsOn use
            // GetDateTime even though those properties are nullable.
            this.LastRun = reader.GetNullableDateTime("LastRun");
            this.RepeatBy = reader.GetInt("RepeatBy");
            this.RepeatEvery = reader.GetInt("RepeatEvery");
            this.StartsOn = reader.GetDateTime("StartsOn");
            this.EndsOn = reader.GetDateTime("EndsOn");
            this.RepeatOn = reader.GetString("RepeatOn");
            this.RepeatFrequency = reader.GetInt("RepeatFrequency");
            this.UserID = reader.GetInt("UserID");
        }

        public int ID { get; set; }

        public bool Enabled { get; set; }

        public int RepeatInterval { get; set; }

        public string RunAt { get; set; }

        public int? RepeatBy { get; set; }

        public int? RepeatEvery { get; set; }

        public DateTime? StartsOn { get; set; }

        public DateTime? EndsOn { get; set; }

        public string RepeatOn { get; set; }

        public DateTime? LastRun { get; set; }

        public int? RepeatFrequency { get; set; }

        public int? AccountID { get; set; }

        public int? UserID { get; set; }

        public TaskType Type { get; private set; }

        public class TaskType
        {
            public TaskType() { }

            /// <summary>
            /// Delegates to the internal reader constructor, which Task(DataRow) also uses, so both
            /// share one DataRowReader.
            /// </summary>
            public TaskType(DataRow row) : this(new Telrino.Data.DataRowReader(row)) { }
            internal TaskType(Telrino.Data.DataRowReader reader)
            {
                // Prefers TaskTypeID and falls back to ID when TaskTypeID reads as 0. A joined
                // task row, where ID is the task's own key, and a row carrying only ID both work.
                // Example: TaskTypeID 5 with ID 12 gives 5; TaskTypeID 0 with ID 3 gives 3.
                this.ID = reader.GetInt("TaskTypeID");
                if (this.ID == 0)
                {
                    this.ID = reader.GetInt("ID");
                }
                this.Visible = reader.GetBool("Visible");
                this.Name = reader.GetString("Name");
                this.TaskAssemblyBinding = reader.GetString("TaskAssemblyBinding");
                this.Description = reader.GetString("Description");
                this.Category = reader.GetString("Category");
                this.Visible = reader.GetBool("Visible");
                this.Priority = reader.GetInt("Priority");
            }

            public int ID { get; set; }

            public string Name { get; set; }

            public string Description { get; set; }

            public string Category { get; set; }

            public int Priority { get; set; }

            public bool Visible { get; set; }

            public string TaskAssemblyBinding { get; set; }

        }

    }
}
