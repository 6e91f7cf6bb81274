/*
 * Reads the master and the tenant list through Database from a fresh catalog seeded with main.sql
 * on the StandIn server. It also checks that calling a procedure the catalog lacks raises
 * DatabaseException wrapping the SqlException.
 */
using System.Data.SqlClient;
using System.Linq;
using Telrino.Configuration;
using Telrino.Data;
using Xunit;

namespace Telrino.Tests
{
    [Collection(SampleInstall.Collection)]
    public class StandInDataTests
    {
        [Fact]
        public void MasterAndTenantsAreReadBackFromTheMainDatabase()
        {
            var db = new Database(StandIn.NewCatalog("main.sql"));
            // This tenant's connection string is the literal DBCONNECTIONSTRING, and GetTenants
            // replaces it with the product's own connection string, as tenants[3] shows.
            StandIn.Sql(db.ConnectionString, "INSERT INTO [Tenants] (ID, Name, HostName, ConnectionString, TenantType) VALUES (4, 'Shared', 'shared.localhost', 'DBCONNECTIONSTRING', 1)");

            var master = db.GetMaster();
            Assert.True(master.IsMaster);
            Assert.Equal("localhost", master.HostName);

            ProductInfo product = Install.Instance.ProductInfo;
            var tenants = db.GetTenants(product).ToList();
            Assert.Equal(new[] { "Master", "Tenant One", "Tenant Two", "Shared" }, tenants.Select(t => t.Name));
            Assert.Contains("Initial Catalog=Tenant1", tenants[1].ConnectionString);
            Assert.Equal(product.ConnectionString, tenants[3].ConnectionString);
            Assert.Equal(new int?[] { 0, 1, 1, 1 }, tenants.Select(t => t.TenantType));
        }

        [Fact]
        public void AProcedureTheServerLacksThrowsADatabaseExceptionWhenAsked()
        {
            var db = new Database(StandIn.NewCatalog());
            int id;
            var ex = Assert.Throws<DatabaseException>(() => db.AddContentMaterialExemption(1, "type", "name", out id));
            // 2812 is SQL Server's error number for a stored procedure that cannot be found; the
            // message also names the procedure.
            Assert.Equal(2812, Assert.IsType<SqlException>(ex.InnerException).Number);
            Assert.Contains("AddContentMaterialExemption", ex.Message);
        }
    }
}
