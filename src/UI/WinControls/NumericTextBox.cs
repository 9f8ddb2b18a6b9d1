/*
 * A TextBox that accepts only digit input by filtering key presses, replacing the default paste
 * and skipping TextChanged for non-digit text. Paste and Leave both rewrite Text through
 * MaskedString.RemoveMask. After that rewrite, each data binding is written back at once, because
 * setting Text in code does not push the value to its source by itself.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Talberia.Windows.UI.WinControls
{
	/// <summary>
	/// TextBox that only allows text input with numeric characters (0 to 9).
	/// </summary>
	public class NumericTextBox : TextBox
	{
		/// <summary>
		/// The Windows message code for paste. It arrives from Ctrl+V as well as from the context
		/// menu.
		/// </summary>
		public const int WM_PASTE = 0x0302;

		public NumericTextBox()
			: base()
		{
			this.Leave += new EventHandler(NumericTextBox_Leave);
		}

		public NumericTextBox(System.ComponentModel.IContainer container)
			: base()
		{
			container.Add(this);
			this.Leave += new EventHandler(NumericTextBox_Leave);
		}

		/// <summary>
		/// Event handler for the Leave event. Removes the mask from the content of the textbox, forcing the updated unmasked data.
		/// </summary>
		private void NumericTextBox_Leave(object sender, EventArgs e)
		{
			string unmasked = MaskedString.RemoveMask(this.Text, true);
			// Bindings are written only when RemoveMask changed the text, so leaving an unchanged
			// box pushes nothing.
			if (!unmasked.Equals(this.Text))
			{
				this.Text = unmasked;
				UpdateBindings();
			}
		}

		private void CustomTextBox_Click(object sender, EventArgs e)
		{
			this.SelectAll();
		}
		private void CustomTextBox_Enter(object sender, EventArgs e)
		{
			this.SelectAll();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Top-row and numpad digits count unless Shift is the whole modifier set, since Shift
			// with the top row gives symbols.
			bool isDigit = (((e.KeyCode >= Keys.D0) && (e.KeyCode <= Keys.D9) || (e.KeyCode >= Keys.NumPad0) && (e.KeyCode <= Keys.NumPad9)) && (e.Modifiers != Keys.Shift));
			bool selectAll = ((e.KeyCode == Keys.A) && (e.Modifiers == Keys.Control));
			bool allowedCommand = ((e.KeyCode == Keys.Z) && (e.Modifiers == Keys.Control)) ||
								  ((e.KeyCode == Keys.X) && (e.Modifiers == Keys.Control)) ||
								  ((e.KeyCode == Keys.C) && (e.Modifiers == Keys.Control)) ||
								  ((e.KeyCode == Keys.V) && (e.Modifiers == Keys.Control)) ||
								  (e.KeyCode == Keys.Delete) ||
								  (e.KeyCode == Keys.Back);
			bool arrowKey = ((e.KeyCode == Keys.Up) ||
							 (e.KeyCode == Keys.Right) ||
							 (e.KeyCode == Keys.Down) ||
							 (e.KeyCode == Keys.Left) ||
							 (e.KeyCode == Keys.Home) ||
							 (e.KeyCode == Keys.End));

			// Everything else is swallowed. Ctrl+A is swallowed too, but only after it selects
			// all.
			if (!(isDigit | allowedCommand | arrowKey))
			{
				if (selectAll)
				{
					this.SelectAll();
				}
				e.SuppressKeyPress = true;
				e.Handled = true;
			}
		}
		protected override void OnTextChanged(EventArgs e)
		{
			string txt = this.Text;
			// Empty text has no characters, so the loop ends at once and the event is still
			// raised.
			for (int i = 0; i < txt.Length; i++)
			{
				if (!Char.IsDigit(txt[i]))
				{
					// Returning early skips base.OnTextChanged, so subscribers get no TextChanged
					// event for text containing a non-digit.
					return;
				}
			}
			base.OnTextChanged(e);
		}
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_PASTE)
			{
				// The message is not passed to base, so the control's own paste never runs.
				PasteValidClipboardText();
				return;
			}

			base.WndProc(ref m);
		}
		private bool PasteValidClipboardText()
		{
			bool clipboardTextPasted = true;
			try
			{
				string clipboardText = Clipboard.GetText(TextDataFormat.Text);
				if (clipboardText.Length > 0)
				{
					clipboardText = MaskedString.RemoveMask(clipboardText, true);

					int selectionStart = this.SelectionStart;
					int selectionLength = this.SelectionLength;

					string leftText = this.Text.Substring(0, selectionStart);
					string rightText = this.Text.Substring(selectionStart + selectionLength);

					// The clipboard text replaces the selection. For example, Text "12345",
					// SelectionStart 1, SelectionLength 2 and clipboard "9" give left "1", right
					// "45" and the result "1945".
					string newValue = leftText + clipboardText + rightText;

					// Text longer than MaxLength is cut at the end, so the right-hand part is lost
					// first.
					if (newValue.Length > this.MaxLength)
					{
						this.Text = newValue.Substring(0, this.MaxLength);
					}
					else
					{
						this.Text = newValue;
					}

					this.SelectionStart = selectionStart;
					// The pasted text is left selected.
					this.SelectionLength = clipboardText.Length;
					UpdateBindings();
				}
				else
				{
					clipboardTextPasted = false;
				}
			}
			catch
			{
				// Any exception, such as failing clipboard access, makes the method return false.
				// Text and bindings are changed only on the success path.
				clipboardTextPasted = false;
			}
			return clipboardTextPasted;
		}

		private void UpdateBindings()
		{
			foreach (Binding binding in this.DataBindings)
			{
				// WriteValue pushes the current control value to the bound data source.
				binding.WriteValue();
			}
		}
	}
}
