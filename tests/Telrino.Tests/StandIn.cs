using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.IO;
using SqlServerStandIn;

namespace Telrino.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer), hosted once in this test process on a free port
    /// of 127.0.0.1. Each test makes catalogs of its own, so tests do not see each other's rows.
    /// </summary>
    public static class StandIn
    {
        public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "telrino-sql-" + Path.GetRandomFileName());
        public static readonly TdsServer Server = Start();

        static TdsServer Start()
        {
            var server = new TdsServer(DataDir);
            server.Start();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { server.Stop(); Directory.Delete(DataDir, true); };
            return server;
        }

        public static string ConnectionString(string catalog)
        {
            return "Data Source=127.0.0.1," + Server.Port + ";Initial Catalog=" + catalog + ";User ID=sa;Password=standin";
        }

        /// <summary>
        /// A new catalog with the given seed files of stubs/SqlServer/seed (e.g. "tenant.sql"); its
        /// connection string. Without seeds the catalog holds only the schema, made at its first login.
        /// </summary>
        public static string NewCatalog(params string[] seeds)
        {
            string catalog = "c" + Guid.NewGuid().ToString("N");
            foreach (string seed in seeds)
                Server.Seed(catalog, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed", seed));
            return ConnectionString(catalog);
        }

        /// <summary>Runs SQL with the values as @p0, @p1, ...; the rows it reads, each as an array.</summary>
        public static List<object[]> Sql(string connectionString, string sql, params object[] values)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                var rows = new List<object[]>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
                return rows;
            }
        }
    }
}
