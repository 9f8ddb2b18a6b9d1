// Stand-in for CSLA .NET's ReadOnlyBase<T>: only the members that Talberia.Windows uses.
using System;

namespace Csla
{
    // A read-only business object whose identity, for Equals and GetHashCode, is GetIdValue().
    [Serializable]
    public abstract class ReadOnlyBase<T> where T : ReadOnlyBase<T>
    {
        protected abstract object GetIdValue();

        public override bool Equals(object obj)
        {
            T other = obj as T;
            return other != null && Equals(GetIdValue(), other.GetIdValue());
        }

        public override int GetHashCode()
        {
            object id = GetIdValue();
            return id == null ? 0 : id.GetHashCode();
        }
    }
}
