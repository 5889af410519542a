// Replacement for AsoboMisc.LinqExtensions (internal library): ForEach and EmptyIfNull on sequences,
// and the dictionary helpers ValueEquals and CopyFrom (plain static methods, called by class name).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AsoboMisc
{
    public static class LinqExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }

        /// <summary>Same keys, and each key's values Equal.</summary>
        public static bool ValueEquals<TKey, TValue>(IDictionary<TKey, TValue> a, IDictionary<TKey, TValue> b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            if (a.Count != b.Count) return false;
            foreach (KeyValuePair<TKey, TValue> pair in a)
            {
                if (!b.TryGetValue(pair.Key, out TValue other) || !Equals(pair.Value, other))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Makes destination hold exactly source's keys and values: keys source lacks are removed, and
        /// a key that is missing or whose value is not Equal to source's gets source's value (through
        /// cloneValue when given). A value already Equal is kept as it is. Returns true when anything
        /// changed.
        /// </summary>
        public static bool CopyFrom<TKey, TValue>(IDictionary<TKey, TValue> destination, IDictionary<TKey, TValue> source, Func<TValue, TValue> cloneValue = null)
        {
            bool changed = false;
            foreach (TKey key in destination.Keys.Where(key => !source.ContainsKey(key)).ToList())
            {
                destination.Remove(key);
                changed = true;
            }
            foreach (KeyValuePair<TKey, TValue> pair in source)
            {
                if (!destination.TryGetValue(pair.Key, out TValue current) || !Equals(current, pair.Value))
                {
                    destination[pair.Key] = cloneValue != null ? cloneValue(pair.Value) : pair.Value;
                    changed = true;
                }
            }
            return changed;
        }
    }
}
