/*
 * Compares two strings in natural order by walking both with separate indices. Where both sides
 * have a digit, the whole digit runs are compared as numbers without parsing them, so runs of any
 * length cannot overflow; other characters are compared one at a time by the current culture.
 */
using System;

namespace Melradex.Software.Shared.Cad.Common.Comparer
{
    /// <summary>
    /// Compares texts in natural order: runs of digits compare as numbers, so "Sheet2" comes
    /// before "Sheet10".
    /// </summary>
    public static class AlphaNumericComparer
    {
        #region Public Methods

        /// <summary>
        /// Less than zero when first comes before second, zero when equal, greater than zero after.
        /// </summary>
        public static int Comparer(string first, string second)
        {
            if (first == null || second == null)
            {
                // A null text sorts before any non-null text, and two nulls are equal.
                return first == null ? (second == null ? 0 : -1) : 1;
            }

            int i = 0, j = 0;
            while (i < first.Length && j < second.Length)
            {
                if (char.IsDigit(first[i]) && char.IsDigit(second[j]))
                {
                    var startFirst = i;
                    var startSecond = j;
                    while (i < first.Length && char.IsDigit(first[i])) i++;
                    while (j < second.Length && char.IsDigit(second[j])) j++;

                    // Leading zeros are dropped so that a longer run means a larger number; "007"
                    // and "7" tie, and scanning goes on.
                    var numberFirst = first.Substring(startFirst, i - startFirst).TrimStart('0');
                    var numberSecond = second.Substring(startSecond, j - startSecond).TrimStart('0');
                    var result = numberFirst.Length != numberSecond.Length
                        ? numberFirst.Length.CompareTo(numberSecond.Length)
                        : string.CompareOrdinal(numberFirst, numberSecond);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    var result = string.Compare(first[i].ToString(), second[j].ToString(), StringComparison.CurrentCulture);
                    if (result != 0)
                    {
                        return result;
                    }

                    i++;
                    j++;
                }
            }

            // When one text runs out, the one with characters left sorts after, so "Sheet" comes
            // before "Sheet1".
            return (first.Length - i).CompareTo(second.Length - j);
        }

        #endregion
    }
}
