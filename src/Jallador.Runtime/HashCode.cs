namespace Jallador.Runtime
{
    /// <summary>
    /// Combines hash codes (net48 has no System.HashCode).
    /// </summary>
    public static class HashCode
    {
        public static int Combine(params int[] hashCodes)
        {
            int hash = 17;
            foreach (var h in hashCodes) hash = hash * 31 + h;
            return hash;
        }

        /// <summary>
        /// Combines two hash codes.
        /// </summary>
        public static int GetCombined(int a, int b)
        {
            return Combine(a, b);
        }

        /// <summary>
        /// Combines the hash codes of two values; a null value counts as 0.
        /// </summary>
        public static int GetCombinedWithDefaultZero<T0, T1>(T0 a, T1 b)
        {
            return GetCombined(a == null ? 0 : a.GetHashCode(), b == null ? 0 : b.GetHashCode());
        }
    }
}
