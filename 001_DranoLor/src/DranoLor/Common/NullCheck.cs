namespace DranoLor.Common
{
    /// <summary>
    /// Checks for values that carry nothing.
    /// </summary>
    public static class NullCheck
    {
        /// <summary>
        /// True when the string is null, empty or white space only.
        /// </summary>
        public static bool CheckString(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    } /* class NullCheck */
} /* namespace DranoLor.Common */
