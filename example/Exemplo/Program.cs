/*
 * Saves the connection string given as the first argument under Exemplo/Principal, reads it back
 * and tests it, then fills a grid with the server's databases, each row with a disabled check box.
 * Editing a database cell and clicking its "..." button builds a connection string for that
 * database with the typed timeout. It then shows the database name and the version of the module
 * typed in the second box, and checks the row when that module exists. Dragging a row onto another
 * reorders the grid.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using Talberia.Windows;
using Talberia.Windows.UI.DatabaseControl;
using Talberia.Windows.UI.DatabaseControl.Core;
using Talberia.Windows.UI.DataGridViewControls;
using Talberia.Windows.UI.WinControls;

namespace Exemplo
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The connection string comes from the first command-line argument, so the program
            // needs one to start.
            DatabaseConnection.Save("Exemplo", "Principal", args[0]);
            string conexao = DatabaseConnection.Get("Exemplo", "Principal").ConnectionString;
            Label resultado = new Label { Location = new Point(10, 280), Size = new Size(400, 60), Text = "Conexão " +
                (DatabaseConnection.TestarConexao(conexao, false) ? "aceita" : "recusada") + ". Edite um banco e clique em \"...\"." };

            DataGridView grade = new DataGridView { Dock = DockStyle.Top, Height = 240, AllowUserToAddRows = false, AllowDrop = true };
            grade.Columns.Add("Banco", "Banco");
            grade.Columns.Add(new EditableDataGridViewCheckBoxColumn { HeaderText = "Módulo" });
            foreach (string banco in DatabasePesquisa.ObterBancosMaquina(conexao))
            {
                // Rows.Add returns the new row's index, so this picks that row's check box cell in
                // column 1.
                EditableDataGridViewCheckBoxCell celula = (EditableDataGridViewCheckBoxCell)grade[1, grade.Rows.Add(banco, false)];
                celula.Enabled = false;
                // The master row keeps its cell, but its check box is hidden.
                celula.Visible = banco != "master";
            }
            NumericTextBox timeout = new NumericTextBox { Location = new Point(10, 250), MaxLength = 3, Text = "15" };
            TextBox modulo = new TextBox { Location = new Point(120, 250), Text = "Vendas" };

            DataGridViewColumnSelectButtonExtender selecao = new DataGridViewColumnSelectButtonExtender { DataGridView = grade };
            selecao.OnButtonClick += (s, e) =>
            {
                ConnectionStringData dados = new ConnectionStringData();
                dados.SetFromSqlConnectionStringBuilder(new SqlConnectionStringBuilder(conexao));
                dados.InitialCatalog = (string)e.Cell.Value;
                // The "0" prefix lets an empty box parse: "" becomes "0", giving 0, and "15"
                // becomes "015", giving 15.
                dados.ConnectTimeout = int.Parse("0" + timeout.Text);
                string conexaoBanco = dados.GetSqlConnectionStringBuilder().ConnectionString;
                DataBaseName nome;
                DataBaseName.TryGetDatabaseName(conexaoBanco, out nome);
                DatabaseVersion versao = DatabaseVersion.GetDatabaseVersion(modulo.Text, conexaoBanco);
                resultado.Text = string.Format("Nome: {0}\nVersão de {1}: {2}", nome.Name, modulo.Text, versao.Version);
                grade[1, e.Cell.RowIndex].Value = versao.ModuloExistente;
            };

            DataGridViewOrderRowExtender ordem = new DataGridViewOrderRowExtender { DataGridView = grade };
            ordem.OnRowChange += (s, e) =>
            {
                // The extender only reports the two indexes, and the handler moves the row itself.
                // It removes the row first, so Insert places it at RowIndexTo in the shortened
                // list.
                DataGridViewRow linha = grade.Rows[e.RowIndexFrom];
                grade.Rows.Remove(linha);
                grade.Rows.Insert(e.RowIndexTo, linha);
            };

            Form form = new Form { Text = "Exemplo", Size = new Size(420, 380) };
            form.Controls.AddRange(new Control[] { grade, timeout, modulo, resultado });
            Application.Run(form);
        }
    }
}
