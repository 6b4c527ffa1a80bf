/*
 * String helpers for the results CSV: byte counts to readable sizes, and CSV field quoting.
 */
using System.Text;

namespace SelmeNex.DeviceCheck
{
    public static class Extensions
    {
        /// <summary>
        /// Divides by 1024 (or 1000) until the value drops below one unit or the suffix reaches TB.
        /// For example, 1536 gives "1.5 kB", and anything larger than TB stays in TB.
        /// </summary>
        public static string ByteSizeToHumanString(this long size, bool useBase1000 = false)
        {
            string[] SizeSuffixes = {"B", "kB", "MB", "GB", "TB"};
            int iMag = 0;
            double aSize = size;
            var unit = useBase1000 ? 1000 : 1024;
            while (aSize >= unit && iMag + 1 < SizeSuffixes.Length)
            {
                iMag++;
                aSize /= unit;
            }

            return string.Format("{0:0.##} {1}", aSize, SizeSuffixes[iMag]);
        }

        public static string ToCsv(this string str)
        {
            // Quotes the field only when it contains a comma, a quote or a line break, and doubles
            // each quote, so a"b becomes "a""b". A null string throws.
            var mustQuote = (str.Contains(",") || str.Contains("\"") || str.Contains("\r") || str.Contains("\n"));
            if (mustQuote)
            {
                var sb = new StringBuilder();
                sb.Append("\"");
                foreach (var nextChar in str)
                {
                    sb.Append(nextChar);
                    if (nextChar == '"')
                        sb.Append("\"");
                }
                sb.Append("\"");
                return sb.ToString();
            }
            return str;
        }
    }
}
