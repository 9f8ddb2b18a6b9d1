using System;

namespace Talberia
{
    /// <summary>
    /// Thrown when a fetch expects a row and the query returns none.
    /// </summary>
    public class RowNotFoundException : Exception
    {
    }
}
