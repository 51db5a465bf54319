namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// Numbers written in base 36 with the digits 0-9 and A-Z.
    /// </summary>
    public static class Base36
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// For example "Z" gives 35 and "10" gives 36; an empty string gives 0.
        /// </summary>
        public static long Base36ToNumber(string base36)
        {
            long result = 0;
            foreach (char ch in base36)
            {
                result = result * 36 + Digits.IndexOf(ch);
            }
            return result;
        }
    }
}
