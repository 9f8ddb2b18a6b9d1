/*
 * Checks that NumericTextBox lets digit keys and Ctrl+V through and suppresses letters and shifted
 * digits. It also checks that Ctrl+A selects all, that pasted text keeps only its digits within
 * MaxLength, and that leaving strips non-digits and passes the result to a bound source.
 */
using System;
using System.Windows.Forms;
using Talberia.Windows.UI.WinControls;
using Xunit;

namespace Talberia.Windows.Tests
{
    public class NumericTextBoxTests
    {
        /// <summary>
        /// Exposes the protected OnKeyDown and WndProc, so keys and a paste can be sent without
        /// user input.
        /// </summary>
        private class Caixa : NumericTextBox
        {
            public KeyEventArgs Tecla(Keys keyData)
            {
                KeyEventArgs e = new KeyEventArgs(keyData);
                OnKeyDown(e);
                return e;
            }

            public void Colar()
            {
                Message m = Message.Create(Handle, WM_PASTE, IntPtr.Zero, IntPtr.Zero);
                WndProc(ref m);
            }
        }

        public class Registro
        {
            public string Valor { get; set; }
        }

        [Fact]
        public void TypingPastingAndLeavingKeepOnlyDigits()
        {
            using (Form form = new Form())
            {
                Caixa caixa = new Caixa();
                TextBox outra = new TextBox();
                form.Controls.Add(caixa);
                form.Controls.Add(outra);
                form.Show();

                Assert.False(caixa.Tecla(Keys.D5).SuppressKeyPress);
                Assert.False(caixa.Tecla(Keys.Control | Keys.V).SuppressKeyPress);
                Assert.True(caixa.Tecla(Keys.A).SuppressKeyPress);
                // Shift+5 types a symbol, not a digit, so it is suppressed like a letter.
                Assert.True(caixa.Tecla(Keys.Shift | Keys.D5).SuppressKeyPress);

                caixa.Text = "9999";
                caixa.Tecla(Keys.Control | Keys.A);
                Assert.Equal(4, caixa.SelectionLength);

                caixa.MaxLength = 6;
                caixa.Select(1, 2);
                Clipboard.SetText("12.345-6");
                caixa.Colar();
                // "12.345-6" yields the digits 123456. With the leading 9 kept before the
                // selection, the expected text is 912345, exactly MaxLength long.
                Assert.Equal("912345", caixa.Text);

                Registro registro = new Registro();
                caixa.DataBindings.Add("Text", registro, "Valor", false, DataSourceUpdateMode.Never);
                caixa.Focus();
                caixa.Text = "12.34";
                outra.Focus();
                // The binding never updates the source on its own, yet leaving the box both strips
                // "12.34" to "1234" and writes it to registro.Valor.
                Assert.Equal("1234", caixa.Text);
                Assert.Equal("1234", registro.Valor);
            }
        }
    }
}
