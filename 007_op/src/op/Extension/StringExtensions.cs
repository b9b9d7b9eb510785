using System;

namespace op.Extension
{
    public static class StringExtensions
    {
        /// <summary>
        /// Contains without regard to case; false when either string is null.
        /// </summary>
        public static bool ContainsEx(this string source, string value)
        {
            return source != null && value != null && source.Contains(value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
