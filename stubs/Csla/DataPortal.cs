// Stand-in for CSLA .NET's DataPortal: a local Fetch only, the way Talberia.Windows calls it.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Csla
{
    public static class DataPortal
    {
        // Creates T through its private constructor and runs its DataPortal_Fetch(criteria), whose
        // exception reaches the caller unwrapped.
        public static T Fetch<T>(object criteria)
        {
            T obj = (T)Activator.CreateInstance(typeof(T), true);
            MethodInfo fetch = typeof(T).GetMethod("DataPortal_Fetch",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new Type[] { criteria.GetType() }, null);
            try
            {
                fetch.Invoke(obj, new object[] { criteria });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return obj;
        }
    }
}
