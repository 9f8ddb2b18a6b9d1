/*
 * Attaches a small "..." button to one column of a DataGridView, and the button appears at the
 * right edge of a cell while that cell is being edited. Setting DataGridView adds the hidden
 * button to the grid's controls and hooks the grid's begin-edit, end-edit and scroll events.
 * ColumnIndex chooses which column reacts. Clicking the button raises OnButtonClick with the
 * grid's first selected cell.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Talberia.Windows.UI.DataGridViewControls
{
    public class DataGridViewColumnSelectButtonExtender : Component
    {
        private Button _button;
        private int _columnIndex;
        private DataGridView _dataGridView;

        public DataGridView DataGridView
        {
            get { return _dataGridView; }
            // Outside design mode the value must not be null, because its Controls collection and
            // events are used at once.
            set
            {
                _dataGridView = value;
                if (!this.DesignMode)
                {
                    _button = new Button();
                    _button.Visible = false;
                    _button.Width = 30;
                    _button.Height = 23;
                    _button.Visible = false;

                    _button.Click += new EventHandler(_button_Click);

                    _dataGridView.Controls.Add(_button);

                    _dataGridView.CellBeginEdit += new DataGridViewCellCancelEventHandler(_dataGridView_CellBeginEdit);
                    _dataGridView.CellEndEdit += new DataGridViewCellEventHandler(_dataGridView_CellEndEdit);
                    _dataGridView.Scroll += new ScrollEventHandler(_dataGridView_Scroll);
                }
            }

        }

        /// <summary>
        /// Defaults to 0, so if it is never set the first column gets the button.
        /// </summary>
        public int ColumnIndex
        {
            get { return _columnIndex; }
            set { _columnIndex = value; }
        }


        void _dataGridView_Scroll(object sender, ScrollEventArgs e)
        {
            if (_button.Visible)
            {
                // Keeps the button aligned with the current cell while the grid scrolls; passing
                // true clips the rectangle to the visible part of the cell.
                System.Drawing.Rectangle cellRect = _dataGridView.GetCellDisplayRectangle(_dataGridView.CurrentCell.ColumnIndex, _dataGridView.CurrentCell.RowIndex, true);
                _button.Location = new System.Drawing.Point(cellRect.Location.X + cellRect.Size.Width - _button.Width, cellRect.Location.Y);
            }
        }

        private void _dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Header rows (index -1) and the new-row placeholder are skipped, matching the
            // conditions in CellBeginEdit.
            if (e.ColumnIndex == _columnIndex && e.RowIndex > -1 && e.RowIndex != _dataGridView.NewRowIndex)
            {
                _button.Visible = false;
            }
        }

        private void _dataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.ColumnIndex == _columnIndex && e.RowIndex > -1 && e.RowIndex != _dataGridView.NewRowIndex)
            {
                System.Drawing.Rectangle cellRect = _dataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                // Right-aligns the button inside the cell: a cell at X 100 that is 120 wide puts
                // the 30-wide button at X 190, top-aligned with the cell.
                _button.Location = new System.Drawing.Point(cellRect.Location.X + cellRect.Size.Width - _button.Width, cellRect.Location.Y);
                _button.Text = "...";
                _button.Visible = true;
            }
        }

        public event ButtonClickEventHandler OnButtonClick;

        private void _button_Click(object sender, EventArgs e)
        {
            if (OnButtonClick != null)
            {
                // Reports SelectedCells[0], not necessarily the edited cell, so the grid must have
                // a selected cell when the button is clicked.
                ButtonClickEventArgs args = new ButtonClickEventArgs(_dataGridView.SelectedCells[0]);
                OnButtonClick(this, args);
            }
        }

        public class ButtonClickEventArgs : EventArgs
        {
            private DataGridViewCell _cell;

            public ButtonClickEventArgs(DataGridViewCell cell)
            {
                this._cell = cell;
            }

            public DataGridViewCell Cell
            {
                get { return _cell; }
            }
        }

        public delegate void ButtonClickEventHandler(object sender, ButtonClickEventArgs e);
    }
}
