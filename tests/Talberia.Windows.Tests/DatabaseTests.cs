/*
 * Runs the library's database calls against a Servidor started once for the class on a free port.
 * Each test builds its connection string with Conexao, whose default password is the one the tests
 * expect sa to log in with.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using SqlServer;
using Talberia.Windows.UI.DatabaseControl.Core;
using TalberiaCoreSF;
using Xunit;

namespace Talberia.Windows.Tests
{
    // Connection test, database list, database name and module version against the SQL Server
    // stand-in, started here with stubs/SqlServer/servidor.xml.
    public class DatabaseTests
    {
        /// <summary>
        /// Port 0 lets Servidor take a free port, read back through Porta. Being static, the server
        /// starts once for every test in the class.
        /// </summary>
        private static readonly Servidor Servidor =
            new Servidor(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "servidor.xml"));

        private static string Conexao(string banco, string senha = "Senha#123")
        {
            return string.Format("Data Source=127.0.0.1,{0};Initial Catalog={1};User ID=sa;Password={2}",
                Servidor.Porta, banco, senha);
        }

        [Fact]
        public void TestarConexaoAcceptsOnlyGoodCredentials()
        {
            Assert.True(DatabaseConnection.TestarConexao(Conexao("Vendas"), false));
            Assert.False(DatabaseConnection.TestarConexao(Conexao("Vendas", "errada"), false));
            // With the second argument true, the login failure is thrown instead of returned as
            // false; 18456 is the number Servidor sends for a wrong password.
            SqlException e = Assert.Throws<SqlException>(() => DatabaseConnection.TestarConexao(Conexao("Vendas", "errada"), true));
            Assert.Equal(18456, e.Number);
        }

        [Fact]
        public void ObterBancosMaquinaListsTheServersDatabases()
        {
            // Servidor lists master first, then the file's databases in file order.
            Assert.Equal(new[] { "master", "Vendas", "Financeiro" }, DatabasePesquisa.ObterBancosMaquina(Conexao("master")));
        }

        [Fact]
        public void DatabaseNameComesFromItsProcedureOrStaysEmpty()
        {
            DataBaseName nome;
            Mensagem mensagem = DataBaseName.TryGetDatabaseName(Conexao("Vendas"), out nome);
            Assert.True(mensagem.Sucesso);
            Assert.Equal("Vendas", nome.Name);

            // master answers no procedures in Servidor, so Name stays empty instead of failing.
            Assert.Equal("", DataBaseName.GetDatabaseName(Conexao("master")).Name);

            // No server listens on port 1.
            Assert.Equal("", DataBaseName.GetDatabaseName("Data Source=127.0.0.1,1;User ID=sa;Password=x;Connect Timeout=1").Name);
        }

        [Fact]
        public void DatabaseVersionComesFromTheModulesProcedure()
        {
            DatabaseVersion versao = DatabaseVersion.GetDatabaseVersion("Vendas", Conexao("Vendas"));
            Assert.True(versao.ModuloExistente);
            Assert.Equal("1.4.2", versao.Version);

            versao = DatabaseVersion.GetDatabaseVersion("Financeiro", Conexao("Vendas"));
            // A module the Vendas database does not have is reported missing, with an empty
            // Version.
            Assert.False(versao.ModuloExistente);
            Assert.Equal("", versao.Version);
        }
    }
}
