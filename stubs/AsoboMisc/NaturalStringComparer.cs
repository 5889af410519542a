// Replacement for AsoboMisc.NaturalStringComparer (internal library): compares strings so that
// runs of digits compare by their numeric value, e.g. "a2" before "a10".
using System;
using System.Collections.Generic;

namespace AsoboMisc
{
    public class NaturalStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int startX = i, startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    string digitsX = x.Substring(startX, i - startX).TrimStart('0');
                    string digitsY = y.Substring(startY, j - startY).TrimStart('0');
                    // More significant digits is the larger number; same length compares digit by digit.
                    int result = digitsX.Length != digitsY.Length
                        ? digitsX.Length.CompareTo(digitsY.Length)
                        : string.CompareOrdinal(digitsX, digitsY);
                    if (result != 0) return result;
                }
                else
                {
                    int result = string.Compare(x, i, y, j, 1, StringComparison.OrdinalIgnoreCase);
                    if (result != 0) return result;
                    i++;
                    j++;
                }
            }
            int remaining = (x.Length - i).CompareTo(y.Length - j);
            // Equal under the rules above (case or leading zeros apart): fall back to ordinal so
            // distinct strings never compare equal in a sorted dictionary.
            return remaining != 0 ? remaining : string.CompareOrdinal(x, y);
        }
    }
}
