/*
 * Makes a checkbox column whose new cells are copies of an EditableDataGridViewCheckBoxCell
 * template.
 */
namespace Talberia.Windows.UI.DataGridViewControls
{
    public class EditableDataGridViewCheckBoxColumn : System.Windows.Forms.DataGridViewCheckBoxColumn
    {
        public EditableDataGridViewCheckBoxColumn()
        {
            base.CellTemplate = new EditableDataGridViewCheckBoxCell();
        }
    }
}
