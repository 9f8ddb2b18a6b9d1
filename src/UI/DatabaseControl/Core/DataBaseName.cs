/*
 * Fetches a single database name through the CSLA data portal by running the _DatabaseName stored
 * procedure on a given connection. GetDatabaseName wraps the connection string in a Criteria, and
 * the portal's fetch opens the connection and copies the Name column of the first row into a
 * read-only object. TryGetDatabaseName calls it and reports exceptions through a Mensagem instead
 * of throwing.
 */
using System;
using System.Text;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using Talberia;
using TalberiaCoreSF;

namespace Talberia.Windows.UI.DatabaseControl.Core
{
    [Serializable]
    public class DataBaseName : ReadOnlyBase<DataBaseName>
    {
        #region Business Properties and Methods

        private string _name = string.Empty;

        [System.ComponentModel.DataObjectField(true, false)]
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The name is also the identity value CSLA uses for this object.
        /// </summary>
        protected override object GetIdValue()
        {
            return _name;
        }

        #endregion

        #region Factory Methods

        private DataBaseName()
        { /* require use of factory methods */ }

        public static DataBaseName GetDatabaseName(string connectionString)
        {
            return DataPortal.Fetch<DataBaseName>(new Criteria(connectionString));
        }

        #endregion

        #region Data Access
        [Serializable]
        private class Criteria
        {
            public string ConnectionString;
            public Criteria(string connectionString)
            {
                ConnectionString = connectionString;
            }
        }

        /// <summary>
        /// Any exception from opening the connection or reading is caught and dropped here, so Name
        /// keeps its empty default when the fetch fails.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(criteria.ConnectionString))
                {

                    cn.Open();
                    ExecuteFetch(cn, criteria);
                }
            }
            catch
            { }
        }

        private void ExecuteFetch(SqlConnection cn, Criteria criteria)
        {
            using (SqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = System.Data.CommandType.StoredProcedure;
                cm.CommandText = "_DatabaseName";
                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                    FetchChildren(dr);
                }
            }
        }

        /// <summary>
        /// Reads only the first row; an empty result raises RowNotFoundException, which the catch
        /// in DataPortal_Fetch then absorbs.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            if (!dr.Read())
                throw new RowNotFoundException();

            _name = dr.GetString("Name");
        }

        private void FetchChildren(SafeDataReader dr)
        {
        }
        #endregion

        #region Utilitys
        /// <summary>
        /// Returns a new Mensagem; if GetDatabaseName throws, CatchGetBlock records the exception
        /// into it by reference and businessObject stays null.
        /// </summary>
        public static TalberiaCoreSF.Mensagem TryGetDatabaseName(string connectioString, out DataBaseName businessObject)
        {
            businessObject = null;
            TalberiaCoreSF.Mensagem result = new Mensagem();
            try
            {
                businessObject = GetDatabaseName(connectioString);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref result);
            }
            return result;
        }
        #endregion
    }
}
