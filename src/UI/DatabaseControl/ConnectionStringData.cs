/*
 * Holds SQL Server connection settings as plain properties that a UI can bind to, and copies them
 * to and from a SqlConnectionStringBuilder. SqlServerSecurity has no storage of its own and is the
 * inverse of IntegratedSecurity, so setting one flips the other.
 */
using System.Data.SqlClient;

namespace Talberia.Windows.UI.DatabaseControl
{
    public class ConnectionStringData
    {
        public string DataSource { get; set; }
        public string InitialCatalog { get; set; }

        public bool IntegratedSecurity { get; set; }

        public bool SqlServerSecurity 
        {
            get { return !IntegratedSecurity; }
            set { IntegratedSecurity = !value; }
        }

        public string UserID { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Defaults to 15 seconds. A value outside 1 to 300 is ignored without error, so the
        /// previous value stays.
        /// </summary>
        private int _connectTimeout = 15;
        public int ConnectTimeout
        {
            get { return _connectTimeout; }
            set 
            {
                if ((value >= 1) && (value <= 300))
                    _connectTimeout = value;
            }
        }


        public SqlConnectionStringBuilder GetSqlConnectionStringBuilder()
        {
            return new SqlConnectionStringBuilder()
            {
                DataSource = DataSource,
                InitialCatalog = InitialCatalog,
                IntegratedSecurity = IntegratedSecurity,
                UserID = UserID,
                Password = Password,
                ConnectTimeout = ConnectTimeout
            };
        }

        public void SetFromSqlConnectionStringBuilder(SqlConnectionStringBuilder builder)
        {
            DataSource = builder.DataSource;
            InitialCatalog = builder.InitialCatalog;
            IntegratedSecurity = builder.IntegratedSecurity;
            UserID = builder.UserID;
            Password = builder.Password;
            // This goes through the range check, so a builder timeout of 0 or above 300 leaves the
            // current timeout in place.
            ConnectTimeout = builder.ConnectTimeout;
        }

    }
}
