namespace Talberia
{
    public static class MaskedString
    {
        /// <summary>
        /// Removes the mask characters from a text: with somenteNumeros only the digits 0-9 remain,
        /// otherwise letters and digits.
        /// </summary>
        public static string RemoveMask(string texto, bool somenteNumeros)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            foreach (char c in texto)
            {
                if ((c >= '0' && c <= '9') || (!somenteNumeros && char.IsLetter(c)))
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
