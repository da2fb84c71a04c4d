/*
 * String equality that tolerates null: two nulls are equal and one null is not. By default, both
 * sides are trimmed and compared ignoring case in the current culture, so " Abc" equals "abc ".
 */
using System;

namespace UnattendUtils
{
    public  class Common
    {
        public static bool Equal(string first, string second, StringComparison comparison = StringComparison.CurrentCultureIgnoreCase, bool ignoreWhiteSpace = true)
        {
            if (first == null && second == null)
            {
                LogWrapper.Logger.Info("Common Equal, first and second are null.");
                return true;
            }
            if (first == null || second == null)
            {
                LogWrapper.Logger.Warn("Common Equal, first or second is null.");
                return false;
            }
            if (!ignoreWhiteSpace)
            {
                return first.Equals(second, comparison);
            }
            else
            {
                // Trim removes only leading and trailing whitespace, so inner spaces still count.
                return first.Trim().Equals(second.Trim(), comparison);
            }
        }
    }
}
