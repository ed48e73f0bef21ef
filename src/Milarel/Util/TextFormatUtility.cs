/*
 * Shortens large counts to one decimal with a unit letter (k, m, g, t), truncating rather than
 * rounding. It also has a helper that neutralizes angle brackets in text. The two format methods
 * share the same unit search and differ only in the final layout and the below-1000 case.
 */
using System;
using System.Globalization;

namespace Milarel.Util
{
    public static class TextFormatUtility
    {
        public static string ToAssetValue(long value)
        {
            long million = 1000000;
            long billion = million * 1000;
            long trillion = billion * 1000;
            var units = new[] { trillion, billion, million, 1000 };
            var unitSuffixs = new[] { "t", "g", "m", "k" };

            // Units are tried largest first, so the first unit the value reaches wins. Example:
            // 1234567 skips t and g and uses m; 1.234567 truncates to 1.2, giving "1.2m". Values
            // below 1000, negatives included, fall through unchanged.
            for (int i = 0; i < units.Length; i++)
            {
                var unit = units[i];
                var suffix = unitSuffixs[i];
                if (value < unit)
                {
                    continue;
                }

                var roundedValue = ToRoundDown(((float)value / unit), 1);
                // Reached by trillion-scale values and through float rounding. For example,
                // 999999999 becomes 1e9 as a float, giving 1000. Both cases are shown as 999.9
                // with the unit.
                if (roundedValue >= 1000)
                {
                    roundedValue = 999.9f;
                }

                return string.Format("{0:0.0}", roundedValue) + suffix;
            }

            return value.ToString();
        }

        public static string ToAssetValueForImageNumber(long value)
        {
            long million = 1000000;
            long billion = million * 1000;
            long trillion = billion * 1000;
            var units = new[] { trillion, billion, million, 1000 };
            var unitSuffixs = new[] { "t", "g", "m", "k" };

            for (int i = 0; i < units.Length; i++)
            {
                var unit = units[i];
                var suffix = unitSuffixs[i];
                if (value < unit)
                {
                    continue;
                }

                var roundedValue = ToRoundDown(((float)value / unit), 1);
                if (roundedValue >= 1000)
                {
                    roundedValue = 999.9f;
                }

                // Invariant culture guarantees a "." separator, so Split always yields two parts.
                // The integer part is left-padded to three characters. Example: 1234567 gives "
                // 1.2m" and 123456789 gives "123.4m".
                var valueStringSplited = string.Format(CultureInfo.InvariantCulture, "{0:0.0}", roundedValue).Split('.');
                return valueStringSplited[0].PadLeft(3) + "." + valueStringSplited[1] + suffix;
            }

            // Values below 1000 keep their digits, followed by "* " with no padding.
            return value.ToString() + "* ";
        }

        /// <summary>
        /// Truncates toward zero at the given number of digits: 2.37 gives 2.3, and -2.37 gives
        /// -2.3.
        /// </summary>
        private static double ToRoundDown(double doubleValue, int digits)
        {
            double pow = Math.Pow(10, digits);
            return (doubleValue > 0) ?
                Math.Floor(doubleValue * pow) / pow :
                    Math.Ceiling(doubleValue * pow) / pow;
        }

        public static string ToInvalidationRichTextTag (string str)
        {
            // Swaps < and > for their fullwidth forms so the text cannot be read as rich text tags
            // when displayed.
            return str.Replace('<', '＜').Replace('>', '＞');
        }
    }
}
