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
            ConnectionStringData dados = new ConnectionStringData
            {
                DataSource = "127.0.0.1,1433",
                InitialCatalog = "Vendas",
                UserID = "sa",
                Password = "segredo",
                ConnectTimeout = 30
            };
            SqlConnectionStringBuilder builder = dados.GetSqlConnectionStringBuilder();
            Assert.Equal("Vendas", builder.InitialCatalog);

            ConnectionStringData volta = new ConnectionStringData();
            volta.SetFromSqlConnectionStringBuilder(builder);
            Assert.Equal(dados.DataSource, volta.DataSource);
            Assert.Equal(dados.InitialCatalog, volta.InitialCatalog);
            Assert.Equal(dados.UserID, volta.UserID);
            Assert.Equal(dados.Password, volta.Password);
            Assert.Equal(30, volta.ConnectTimeout);
            Assert.True(volta.SqlServerSecurity);

            volta.SqlServerSecurity = false;
            Assert.True(volta.IntegratedSecurity);

            volta.ConnectTimeout = 0;
            volta.ConnectTimeout = 301;
            Assert.Equal(30, volta.ConnectTimeout);
        }
    }
}
