/*
 * Gives C-style string helpers over plain .NET strings: the two StringHelper methods hand their
 * input back through the out parameter unchanged, and boost.format turns %N% placeholders into a
 * .NET composite format string and formats it with string.Format.
 */
namespace Microsoft.Bond
{
    using System;

    internal static class StringHelper
    {
        public static void WideToString(out string str, string wstr)
        {
            str = wstr;
        }

        public static void StringToWide(out string wstr, string str)
        {
            wstr = str;
        }
    }

    internal static class boost
    {
        /// <summary>
        /// Doubles literal braces and rewrites each one-digit %d% as {d-1}, then formats with the
        /// invariant culture; e.g. "%1% of %2%" with 5 and 7 becomes "{0} of {1}" and then "5 of
        /// 7". A % not followed by a digit and another % is copied as it is.
        /// </summary>
        public static string format(string formatStr, params object[] args)
        {
            // Strings too short to hold a placeholder are returned as they are
            if (formatStr.Length < 3)
            {
                return formatStr;
            }

            if (args.Length > 10)
            {
                throw new ArgumentException("Can't handle more than 10 arguments");
            }

            int strLength = formatStr.Length;

            System.Text.StringBuilder sb = new System.Text.StringBuilder(strLength);

            for (int i = 0; i < strLength; ++i)
            {
                char chr = formatStr[i];
                if (chr == '{')
                {
                    sb.Append("{{");
                    continue;
                }

                if (chr == '}')
                {
                    sb.Append("}}");
                    continue;
                }

                if (chr == '%' && i < strLength - 2
                    && char.IsDigit(formatStr[i + 1])
                    && formatStr[i + 2] == '%')
                {
                    // .NET argument numbering begins with 0
                    char argPos = Convert.ToChar(Convert.ToInt32(formatStr[i + 1]) - 1);

                    sb.Append('{');
                    sb.Append(argPos);
                    sb.Append('}');
                    i += 2; // Skip next two characters
                    continue;
                }

                sb.Append(chr);
            }

            return string.Format(System.Globalization.CultureInfo.InvariantCulture, sb.ToString(), args);
        }
    }
}
