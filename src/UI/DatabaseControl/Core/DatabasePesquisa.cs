/*
 * Lists the names of the databases on the server that a connection string points to.
 */
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace Talberia.Windows.UI.DatabaseControl.Core
{
    public class DatabasePesquisa
    {
        public static List<string> ObterBancosMaquina(string stringConexao)
        {
            List<string> lista = new List<string>();
            using (SqlConnection cn = new SqlConnection(stringConexao))
            {
                // Exceptions from opening or querying are not caught and propagate to the caller.
                cn.Open();
                using (SqlCommand cm = cn.CreateCommand())
                {

                    cm.CommandType = System.Data.CommandType.Text;
                    // sysdatabases lists every database on the instance, including system
                    // databases, so the result is never filtered.
                    cm.CommandText = @"SELECT name FROM master.dbo.sysdatabases";

                    using (SqlDataReader dr = cm.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lista.Add(dr.GetString(0));
                        }
                    }
                }
            }

            // Names come back in reader order.
            return lista;
        }
    }
}
