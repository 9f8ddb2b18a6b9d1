/*
 * Checks that ConnectionStringData turns its fields into a SqlConnectionStringBuilder and back
 * unchanged, that its two security flags are opposites, and that ConnectTimeout refuses 0 and 301.
 */
using System.Data.SqlClient;
using Talberia.Windows.UI.DatabaseControl;
using Xunit;

namespace Talberia.Windows.Tests
{
    public class ConnectionStringDataTests
    {
        [Fact]
        public void FieldsGoToTheBuilderAndBack()
        {
            SqlConnectionStringBuilder builder = new ConnectionStringData { DataSource = "127.0.0.1,1433",
                InitialCatalog = "Vendas", UserID = "sa", Password = "segredo", ConnectTimeout = 30 }.GetSqlConnectionStringBuilder();
            // Integrated Security=False is written even though only a user and password were
            // given.
            string esperada = "Data Source=127.0.0.1,1433;Initial Catalog=Vendas;Integrated Security=False;User ID=sa;Password=segredo;Connect Timeout=30";
            Assert.Equal(esperada, builder.ConnectionString);

            ConnectionStringData volta = new ConnectionStringData();
            volta.SetFromSqlConnectionStringBuilder(builder);
            Assert.Equal(esperada, volta.GetSqlConnectionStringBuilder().ConnectionString);
            Assert.True(volta.SqlServerSecurity);
            volta.SqlServerSecurity = false;
            // Clearing SqlServerSecurity turns IntegratedSecurity on.
            Assert.True(volta.IntegratedSecurity);

            volta.ConnectTimeout = 0;
            volta.ConnectTimeout = 301;
            // Both 0 and 301 are ignored, so the 30 read from the builder stays.
            Assert.Equal(30, volta.ConnectTimeout);
        }
    }
}
