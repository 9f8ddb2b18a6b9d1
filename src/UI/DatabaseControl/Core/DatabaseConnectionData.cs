/*
 * A plain holder that Get returns with the decrypted connection string and the installation URL.
 */
namespace Talberia.Windows.UI.DatabaseControl.Core
{
    public class DatabaseConnectionData
    {
        public string ConnectionString;
        public string UrlInstalacaoBanco;

        public DatabaseConnectionData()
        { }
    }
}
