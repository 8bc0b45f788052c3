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
    }
}
