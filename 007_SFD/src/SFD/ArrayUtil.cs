namespace SFD
{
    /// <summary>
    /// Contains static code used for array functions
    /// </summary>
    public static class ArrayUlti
    {
        /// <summary>
        /// Checks if two arrays have the same members.
        /// If both arrays are null it returns true.
        /// If only one are null the comparison returns false.
        /// </summary>
        public static bool ArrsEquals(string[] arrA, string[] arrB)
        {
            if(arrA == null && arrB == null)
            {
                return true;
            }
            if(arrA == null || arrB == null)
            {
                return false;
            }
            // Different lengths can never match, and this check keeps the loop from indexing past
            // the end of arrB.
            if(arrA.Length != arrB.Length)
            {
                return false;
            }
            for (int i = 0; i < arrA.Length; i++)
            {
                // Members must match position by position with case-sensitive string comparison,
                // so reordered arrays are not equal.
                if(arrA[i] != arrB[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
