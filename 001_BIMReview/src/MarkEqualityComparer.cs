/*
 * Case-insensitive string equality for marks, where two nulls count as equal.
 */
using System.Collections.Generic;

namespace BIMReview
{
    /// <summary>
    /// Compares mark strings without regard to case.
    /// </summary>
    internal sealed class MarkEqualityComparer : IEqualityComparer<string>
    {
        public bool Equals(string left, string right)
        {
            if (left != null && right != null)
            {
                // ToLower uses the current culture on both sides.
                if (left.ToLower() == right.ToLower())
                    return true;
                else
                    return false;
            }
            else if (left == null && right == null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Hashes the lowercased string so equal marks share a hash; null hashes to 0.
        /// </summary>
        public int GetHashCode(string value)
        {
            return value == null ? 0 : value.ToLower().GetHashCode();
        }
    }
}
