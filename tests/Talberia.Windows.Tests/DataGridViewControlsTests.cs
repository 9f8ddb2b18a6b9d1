/*
 * Drives the two grid extenders and the check box column on a shown form. The select button must
 * appear only while a cell of its column is edited, sit at that cell's right edge and report the
 * cell when clicked. A drag must report its source and target rows, but not for a drop on the same
 * row or below the last one. Check box cells must take Enabled and Visible from the template, keep
 * ReadOnly as the opposite of Enabled, and paint without throwing.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talberia.Windows.UI.DataGridViewControls;
using Xunit;

namespace Talberia.Windows.Tests
{
    public class DataGridViewControlsTests
    {
        /// <summary>
        /// Subclassed to reach the protected OnMouseDown and OnDragDrop.
        /// </summary>
        private class Grade : DataGridView
        {
            // A mouse down on one row, then a drop on another, as a user's drag raises them.
            public void Arrastar(int de, int para)
            {
                Rectangle origem = GetRowDisplayRectangle(de, false);
                // Five pixels in from the row's corner, so the press lands inside row de.
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, origem.X + 5, origem.Y + 5, 0));
                // -1 drops below the last row.
                Point tela = PointToScreen(para < 0 ? new Point(5, Height - 5) : GetRowDisplayRectangle(para, false).Location + new Size(5, 5));
                // DragEventArgs takes screen coordinates, hence the PointToScreen above.
                OnDragDrop(new DragEventArgs(new DataObject(), 0, tela.X, tela.Y, DragDropEffects.Move, DragDropEffects.Move));
            }
        }

        /// <summary>
        /// Showing the form gives the grid a handle and a layout, which the display rectangles used
        /// in these tests need. Disposing the returned form closes it.
        /// </summary>
        private static Form Mostrar(DataGridView grade)
        {
            Form form = new Form { Size = new Size(500, 400) };
            grade.Dock = DockStyle.Fill;
            form.Controls.Add(grade);
            form.Show();
            return form;
        }

        [Fact]
        public void SelectButtonShowsOnTheEditedCellOfItsColumn()
        {
            DataGridView grade = new DataGridView();
            grade.Columns.Add("Nome", "Nome");
            grade.Columns.Add("Banco", "Banco");
            grade.Rows.Add("a", "Vendas");
            grade.Rows.Add("b", "Financeiro");
            using (Mostrar(grade))
            {
                DataGridViewColumnSelectButtonExtender extender = new DataGridViewColumnSelectButtonExtender { ColumnIndex = 1, DataGridView = grade };
                // The extender adds a hidden Button to the grid's controls; Single fails the test
                // unless exactly one hidden button is there.
                Button botao = grade.Controls.OfType<Button>().Single(b => !b.Visible);
                DataGridViewCell clicada = null;
                extender.OnButtonClick += (s, e) => clicada = e.Cell;

                grade.CurrentCell = grade[0, 1];
                grade.BeginEdit(true);
                // Column 0 is not the extender's column, so editing there leaves the button
                // hidden.
                Assert.False(botao.Visible);
                grade.EndEdit();

                grade.CurrentCell = grade[1, 1];
                grade.BeginEdit(true);
                Assert.True(botao.Visible);
                Assert.Equal("...", botao.Text);
                // The button's right edge lines up with the edited cell's right edge.
                Assert.Equal(grade.GetCellDisplayRectangle(1, 1, false).Right, botao.Right);

                botao.PerformClick();
                // The click reports the cell being edited, not a copy of it.
                Assert.Same(grade[1, 1], clicada);

                grade.EndEdit();
                // Ending the edit hides the button again.
                Assert.False(botao.Visible);
            }
        }

        [Fact]
        public void DroppingADraggedRowReportsBothIndexes()
        {
            Grade grade = new Grade { AllowUserToAddRows = false, AllowDrop = true };
            grade.Columns.Add("Banco", "Banco");
            grade.Rows.Add("master");
            grade.Rows.Add("Vendas");
            grade.Rows.Add("Financeiro");
            using (Mostrar(grade))
            {
                DataGridViewOrderRowExtender extender = new DataGridViewOrderRowExtender { DataGridView = grade };
                DataGridViewOrderRowExtender.RowChangeEventArgs mudanca = null;
                extender.OnRowChange += (s, e) => mudanca = e;

                grade.Arrastar(0, 0);
                grade.Arrastar(0, -1);
                // Dropping a row on itself or below the last row raises no OnRowChange.
                Assert.Null(mudanca);

                grade.Arrastar(0, 2);
                Assert.Equal(0, mudanca.RowIndexFrom);
                // A drag from row 0 onto row 2 reports 0 and 2.
                Assert.Equal(2, mudanca.RowIndexTo);
            }
        }

        [Fact]
        public void CheckBoxCellsKeepEnabledAndVisible()
        {
            DataGridView grade = new DataGridView { AllowUserToAddRows = false };
            EditableDataGridViewCheckBoxColumn coluna = new EditableDataGridViewCheckBoxColumn();
            EditableDataGridViewCheckBoxCell modelo = (EditableDataGridViewCheckBoxCell)coluna.CellTemplate;
            modelo.Enabled = false;
            modelo.Visible = false;
            grade.Columns.Add(coluna);
            grade.Rows.Add(true);
            grade.Rows.Add(false);
            using (Mostrar(grade))
            {
                EditableDataGridViewCheckBoxCell primeira = (EditableDataGridViewCheckBoxCell)grade[0, 0];
                EditableDataGridViewCheckBoxCell segunda = (EditableDataGridViewCheckBoxCell)grade[0, 1];
                // Values set on the CellTemplate carry over to each added row.
                Assert.False(primeira.Enabled);
                Assert.False(primeira.Visible);
                // ReadOnly follows Enabled: a disabled cell is read-only, and an enabled one is
                // not.
                Assert.True(primeira.ReadOnly);

                segunda.Visible = true;
                segunda.Enabled = true;
                Assert.False(segunda.ReadOnly);
                segunda.Enabled = false;
                Assert.True(segunda.ReadOnly);
                // A null from a bound database column reaches the disabled cell as DBNull.
                grade.Rows.Add(System.DBNull.Value);
                ((EditableDataGridViewCheckBoxCell)grade[0, 2]).Visible = true;

                using (Bitmap imagem = new Bitmap(grade.Width, grade.Height))
                {
                    // Painting hidden, disabled and DBNull cells must not throw; the bitmap itself
                    // is not checked.
                    grade.DrawToBitmap(imagem, new Rectangle(Point.Empty, grade.Size));
                }
            }
        }
    }
}
