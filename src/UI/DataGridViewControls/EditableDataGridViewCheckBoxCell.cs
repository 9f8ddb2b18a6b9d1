/*
 * Provides a checkbox cell that can be shown disabled or hidden per cell. Enabled also sets
 * ReadOnly, so a disabled cell cannot be toggled. Paint switches on the two flags: a hidden cell
 * gets only background and border, and a disabled visible cell gets background, border and a
 * greyed checkbox glyph drawn by hand. An enabled visible cell is left to the base checkbox
 * painting. Clone carries both flags so copies made from a template keep them.
 */
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace Talberia.Windows.UI.DataGridViewControls
{
    public class EditableDataGridViewCheckBoxCell : DataGridViewCheckBoxCell
    {
        /// <summary>
        /// True from the constructor; written only through Enabled, so ReadOnly stays its inverse.
        /// </summary>
        private bool enabledValue;

        public bool Enabled
        {
            set
            {
                enabledValue = value;
                this.ReadOnly = !value;
            }

            get { return enabledValue; }
        }

        /// <summary>
        /// Unlike Enabled, this setter neither touches ReadOnly nor invalidates the cell; the
        /// change only shows at the next Paint.
        /// </summary>
        private bool visibleValue;

        public bool Visible
        {
            set
            {
                visibleValue = value;
            }

            get { return visibleValue; }
        }

        /// <summary>
        /// The grid builds new cells by cloning the column's CellTemplate, so without copying both
        /// flags here the copies would revert to true.
        /// </summary>
        public override object Clone()
        {
            EditableDataGridViewCheckBoxCell cell
                = (EditableDataGridViewCheckBoxCell)base.Clone();

            // Goes through the property setter so the clone's ReadOnly matches as well.
            cell.Enabled = this.Enabled;
            cell.Visible = this.Visible;

            return cell;
        }

        public EditableDataGridViewCheckBoxCell()
            : base()
        {
            enabledValue = true;
            visibleValue = true;
        }

        protected override void Paint(
            Graphics graphics,
            Rectangle clipBounds,
            Rectangle cellBounds,
            int rowIndex,
            DataGridViewElementStates elementState,
            object value,
            object formattedValue,
            string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // A hidden cell draws no glyph at all; only the requested background and border parts
            // are painted.
            if (!visibleValue)
            {
                // Draw the cell background, if specified.
                if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
                {
                    SolidBrush cellBackground;

                    if ((elementState & DataGridViewElementStates.Selected)
                        == DataGridViewElementStates.Selected)
                    {
                        // Selected cells use the selection color, so a hidden cell still shows the
                        // selection highlight.
                        cellBackground = new SolidBrush(cellStyle.SelectionBackColor);
                    }
                    else
                    {
                        cellBackground = new SolidBrush(cellStyle.BackColor);
                    }

                    graphics.FillRectangle(cellBackground, cellBounds);
                    // The brush is created on each paint and disposed right after filling.
                    cellBackground.Dispose();
                }

                if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
                {
                    this.PaintBorder(graphics, clipBounds, cellBounds, cellStyle,
                        advancedBorderStyle);
                }
            }
            else
            {
                // Disabled cells skip base.Paint entirely, so error icons, focus and other content
                // parts named in paintParts are not drawn.
                if (!enabledValue)
                {
                    // Draw the cell background, if specified.
                    if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
                    {
                        SolidBrush cellBackground;

                        if ((elementState & DataGridViewElementStates.Selected)
                            == DataGridViewElementStates.Selected)
                        {
                            cellBackground = new SolidBrush(cellStyle.SelectionBackColor);
                        }
                        else
                        {
                            cellBackground = new SolidBrush(cellStyle.BackColor);
                        }

                        graphics.FillRectangle(cellBackground, cellBounds);
                        cellBackground.Dispose();
                    }

                    if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
                    {
                        this.PaintBorder(graphics, clipBounds, cellBounds, cellStyle,
                            advancedBorderStyle);
                    }

                    // A null or DBNull value is drawn unchecked; any other value must be a bool or
                    // the cast throws.
                    CheckBoxState state = (value != null && !(value is System.DBNull) && ((bool)value)) ?
                        CheckBoxState.CheckedDisabled : CheckBoxState.UncheckedDisabled;

                    // Draw the CheckBox glyph, centered in the cell.
                    Size glyphSize = CheckBoxRenderer.GetGlyphSize(graphics, state);

                    // Centers the glyph with integer division: a 13-pixel glyph in a 40-by-22 cell
                    // lands 13 right and 4 down from the cell corner.
                    Point glyphLocation = new Point(cellBounds.X, cellBounds.Y);
                    glyphLocation.X += (cellBounds.Width - glyphSize.Width) / 2;
                    glyphLocation.Y += (cellBounds.Height - glyphSize.Height) / 2;

                    //checa se a celula eh muito pequena para desenhar o glyph
                    if((glyphSize.Width + 4) < cellBounds.Width)
                        CheckBoxRenderer.DrawCheckBox(graphics, glyphLocation, state);
                }
                else
                {
                    // Let the base DataGridViewCheckBoxCell do all the work.
                    base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState,
                        value, formattedValue, errorText, cellStyle, advancedBorderStyle,
                        paintParts);
                }
            }
        }
    }
}
