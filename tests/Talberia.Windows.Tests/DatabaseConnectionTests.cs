/*
 * Saves two connections under one project, then checks where the file lands, that the password is
 * absent from the stored XML, and that Get returns each string unchanged. It also checks that
 * Delete removes one file and leaves the other readable.
 */
using System;
using System.IO;
using Talberia.Windows.UI.DatabaseControl.Core;
using Xunit;

namespace Talberia.Windows.Tests
{
    public class DatabaseConnectionTests
    {
        [Fact]
        public void SavedConnectionsAreReadBackAndDeleted()
        {
            string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Pointing ALLUSERSPROFILE at a new folder makes the saved files land under pasta,
            // where the test looks for them.
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", pasta);
            string principal = "Data Source=127.0.0.1,1433;Initial Catalog=Vendas;User ID=sa;Password=segredo";
            string outra = "Data Source=127.0.0.1,1433;Initial Catalog=Financeiro;Integrated Security=True";

            Assert.True(DatabaseConnection.Save("Projeto", "Principal", principal));
            Assert.True(DatabaseConnection.Save("Projeto", "Outra", outra));

            string arquivo = Path.Combine(pasta, "Talberia Sistemas", "Projeto", "Principal.ocs");
            string xml = File.ReadAllText(arquivo);
            Assert.Contains("<ConnectionString>", xml);
            // The string read back still holds the password, though the file text does not show
            // it.
            Assert.DoesNotContain("segredo", xml);
            Assert.Equal(principal, DatabaseConnection.Get("Projeto", "Principal").ConnectionString);

            DatabaseConnection.Delete("Projeto", "Principal");
            Assert.False(File.Exists(arquivo));
            // Reading a deleted connection throws FileLoadException.
            Assert.Throws<FileLoadException>(() => DatabaseConnection.Get("Projeto", "Principal"));
            Assert.Equal(outra, DatabaseConnection.Get("Projeto", "Outra").ConnectionString);
        }
    }
}
