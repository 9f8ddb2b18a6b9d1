using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Talberia.Windows.UI.DataGridViewControls
{
    /// <summary>
    /// Lets rows be dragged within the grid; it does not move rows itself but raises OnRowChange
    /// with the source and target indexes so the caller reorders its data.
    /// </summary>
    public class DataGridViewOrderRowExtender:Component
    {

        #region Declarations
        private DataGridView _dataGridView;
        
        Rectangle dragBoxFromMouseDown;
        int rowIndexFromMouseDown;
        int rowIndexOfItemUnderMouseToDrop;
        #endregion

        #region Events

        public event RowChangeEventHandler OnRowChange;
        #endregion

        #region Properties
        
        public DataGridView DataGridView
        {
            get { return _dataGridView; }
            set
            {
                _dataGridView = value;
                // Handlers are attached only at run time, and setting the property twice would
                // attach them twice.
                if (!this.DesignMode)
                {
                    _dataGridView.MouseMove += new MouseEventHandler(_dataGridView_MouseMove);
                    _dataGridView.MouseDown += new MouseEventHandler(_dataGridView_MouseDown);
                    _dataGridView.DragOver += new DragEventHandler(_dataGridView_DragOver);
                    _dataGridView.DragDrop += new DragEventHandler(_dataGridView_DragDrop);
                }
            }
        }
        #endregion

        #region Event Handlers
        private void _dataGridView_DragDrop(object sender, DragEventArgs e)
        {
            // The mouse locations are relative to the screen, so they must be    
            // converted to client coordinates.
            Point clientPoint = _dataGridView.PointToClient(new Point(e.X, e.Y));

            // Get the row index of the item the mouse is below.
            rowIndexOfItemUnderMouseToDrop = _dataGridView.HitTest(clientPoint.X, clientPoint.Y).RowIndex;

            // Nothing to do if the row was dropped onto itself or outside any row.
            if (rowIndexFromMouseDown == rowIndexOfItemUnderMouseToDrop || rowIndexOfItemUnderMouseToDrop == -1) {
                // No event is raised when the row is dropped onto its own position or outside the rows.
                return;
            }

            if (OnRowChange != null)
            {
                RowChangeEventArgs args = new RowChangeEventArgs(rowIndexFromMouseDown, rowIndexOfItemUnderMouseToDrop);

                // make the call to the event handler
                this.OnRowChange(this, args);
            }
        }

        private void _dataGridView_DragOver(object sender, DragEventArgs e)
        {
            // Always accepts the drop as a move so DragDrop fires anywhere over the grid.
            e.Effect = DragDropEffects.Move;
        }

        private void _dataGridView_MouseDown(object sender, MouseEventArgs e)
        {
            // Get the index of the item the mouse is below.
            rowIndexFromMouseDown = _dataGridView.HitTest(e.X, e.Y).RowIndex;

            // A press outside any row clears the box so MouseMove never starts a drag from it.
            if (rowIndexFromMouseDown != -1)
            {
                // Remember the point where the mouse down occurred. 
                // The DragSize indicates the size that the mouse can move 
                // before a drag event should be started.                
                Size dragSize = SystemInformation.DragSize;

                // Create a rectangle using the DragSize, with the mouse position being
                // at the center of the rectangle.
                dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2),
                                                    e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
                // Reset the rectangle if the mouse is not over a row.
                dragBoxFromMouseDown = Rectangle.Empty;
        }

        private void _dataGridView_MouseMove(object sender, MouseEventArgs e)
        {
            DataGridView dg = ((DataGridView)sender);
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // If the mouse moves outside the rectangle, start the drag.
                if (dragBoxFromMouseDown != Rectangle.Empty &&
                    !dragBoxFromMouseDown.Contains(e.X, e.Y))
                {     
                   // The dragged row is the payload, but DragDrop reads only the stored index, not
                   // the data.
                   dg.DoDragDrop(dg.Rows[rowIndexFromMouseDown], DragDropEffects.Move);
                }
            }
        }
        #endregion

        #region nested type(s)
        public class RowChangeEventArgs : EventArgs
        {
            private int _rowIndexFrom;
            private int _rowIndexTo;


            public int RowIndexFrom
            {
                get { return _rowIndexFrom; }
            }

            public int RowIndexTo
            {
                get { return _rowIndexTo; }
            }

            public RowChangeEventArgs(int rowIndexFrom, int rowIndexTo)
            {
                this._rowIndexFrom = rowIndexFrom;
                this._rowIndexTo = rowIndexTo;
            }
        }

        public delegate void RowChangeEventHandler(object sender, RowChangeEventArgs e);

        #endregion
    }
}
