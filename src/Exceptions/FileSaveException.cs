/*
 * Exception type for failures while writing a configuration file.
 */
using System;

namespace Talberia.Windows.Exceptions
{
    public class FileSaveException : Exception
    {
        public FileSaveException(string message, Exception innerException) : base(message, innerException) { }
    }
}
