using System.Linq;
using Telrino.Data;
using Xunit;

namespace Telrino.Tests
{
    public class StandInDataTests
    {
        [Fact]
        public void MasterAndTenantsAreReadBackFromTheMainDatabase()
        {
            var db = new Database(StandIn.NewCatalog("main.sql"));

            var master = db.GetMaster();
            Assert.True(master.IsMaster);
            Assert.Equal("localhost", master.HostName);

            var product = new Telrino.Configuration.ProductInfo(System.IO.Path.GetTempFileName()) { ConnectionString = db.ConnectionString };
            var tenants = db.GetTenants(product).ToList();
            Assert.Equal(new[] { "Master", "Tenant One", "Tenant Two" }, tenants.Select(t => t.Name));
            Assert.Equal(db.ConnectionString, tenants[0].ConnectionString);
            Assert.Contains("Initial Catalog=Tenant1", tenants[1].ConnectionString);
            Assert.Equal(new int?[] { 0, 1, 1 }, tenants.Select(t => t.TenantType));
        }
    }
}
