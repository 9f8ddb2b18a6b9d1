// Stand-in for CSLA .NET's Csla.Data.SafeDataReader: only the members that Talberia.Windows uses.
using System;
using System.Data;

namespace Csla.Data
{
    // A data reader whose NULL strings read as empty strings.
    public class SafeDataReader : IDisposable
    {
        private readonly IDataReader _dataReader;

        public SafeDataReader(IDataReader dataReader)
        {
            _dataReader = dataReader;
        }

        public bool Read()
        {
            return _dataReader.Read();
        }

        public string GetString(string name)
        {
            int i = _dataReader.GetOrdinal(name);
            return _dataReader.IsDBNull(i) ? string.Empty : _dataReader.GetString(i);
        }

        public void Dispose()
        {
            _dataReader.Dispose();
        }
    }
}
