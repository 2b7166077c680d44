/*
 * Removes one trailing suffix under the given comparison. For example, "Model.RVT" with ".rvt" and
 * a case-ignoring comparison gives "Model". A null input or suffix returns the input unchanged.
 */
using System;

namespace Flex.Desktop.Addin.Utilities
{
    public static class StringExtensions
    {
        public static String TrimEnd(this String input, String suffixToRemove,
            StringComparison comparisonType)
        {
            if (input != null && suffixToRemove != null
                             && input.EndsWith(suffixToRemove, comparisonType))
            {
                return input.Substring(0, input.Length - suffixToRemove.Length);
            }

            return input;
        }
    }
}
