// Replacement for AsoboMisc.ObjectReferenceEqualityComparer<T> (internal library): equality by
// reference, whatever Equals the type overrides.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace AsoboMisc
{
    public class ObjectReferenceEqualityComparer<T> : IEqualityComparer<T> where T : class
    {
        public bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
