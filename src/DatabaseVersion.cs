/*
 * Reads a module's version string from a SQL Server database through the CSLA data portal as a
 * read-only object. GetDatabaseVersion packs the module name and connection string into a Criteria
 * and hands it to DataPortal.Fetch, which calls DataPortal_Fetch. That method opens the
 * connection, runs the module's version stored procedure and reads the first row into Version and
 * ModuloExistente. Any failure along the way leaves ModuloExistente false and Version empty
 * instead of throwing to the caller.
 */
using System;
using System.Text;
using System.ComponentModel;
using Csla.Data;
using Csla;
using System.Data.SqlClient;
using System.Data;

namespace Talberia.Windows
{
    [Serializable()]
    public class DatabaseVersion : Csla.ReadOnlyBase<DatabaseVersion>
    {
        #region Business Properties and Methods

        /// <summary>
        /// False unless a row was read; it is set true only after Version has been assigned in
        /// FetchObject.
        /// </summary>
        private bool _moduloExistente;
        public bool ModuloExistente
        {
            get { return _moduloExistente; }
        }

        private string _version = string.Empty;
        [System.ComponentModel.DataObjectField(true, false)]
        public string Version
        {
            get { return _version; }
        }

        protected override object GetIdValue()
        {
            return _version;
        }
        #endregion

        #region Factory Methods

        private DatabaseVersion()
        { /* force use of factory methods */ }

        public static DatabaseVersion GetDatabaseVersion(string modulo, string connection)
        {
            return DataPortal.Fetch<DatabaseVersion>(new Criteria(modulo, connection));
        }
        #endregion

        #region Data Access

         [Serializable()]
        private class Criteria
        {
            public string Modulo;
            public string Connection;

            public Criteria(string modulo, string connection)
            {
                this.Modulo = modulo;
                this.Connection = connection;
            }
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(criteria.Connection))
                {
                    cn.Open();
                    ExecuteFetch(cn, criteria);
                }
            }
            catch
            {
                // Every exception ends here, including an unreachable server, a missing procedure
                // or the RowNotFoundException from an empty result, so callers test
                // ModuloExistente rather than catching.
                _moduloExistente = false;
            }
           
        }

        private void ExecuteFetch(SqlConnection cn, Criteria criteria)
        {
            using (SqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                // The procedure name is built from the module: a Modulo of "Vendas" calls the
                // procedure "_VendasVersion".
                cm.CommandText = string.Format("_{0}Version", criteria.Modulo);
                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                    FetchChildren(dr);
                }
            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            // Only the first row is read; an empty result throws, and DataPortal_Fetch turns that
            // into ModuloExistente false.
            if (!dr.Read())
                throw new RowNotFoundException();


            _version = dr.GetString("Version");
            _moduloExistente = true;
        }
        private void FetchChildren(SafeDataReader dr)
        { }
        #endregion
    }
}
