using System;
using System.Linq;

namespace Commons {
    public static class StringUtils {
        /// <summary>
        /// Keeps the digits only: "+1 (555) 555-0100" gives "15555550100".
        /// </summary>
        public static string TrimPhone(this string number) {
            return (number == null) ? null : new string(number.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// A North American number, ten digits or eleven starting with 1, reads "1(555) 555-0100":
        /// the index arithmetic of DataGridViewContactCell counts on that form. Any other number is
        /// returned as given.
        /// </summary>
        public static string FormatPhone(string number) {
            string digits = TrimPhone(number);
            if (digits != null && digits.Length == 11 && digits[0] == '1') {
                digits = digits.Substring(1);
            }
            if (digits == null || digits.Length != 10) {
                return number;
            }
            return "1(" + digits.Substring(0, 3) + ") " + digits.Substring(3, 3) + "-" + digits.Substring(6);
        }

        /// <summary>
        /// Compares dotted versions part by part as numbers, a missing part counting as 0: negative
        /// when v1 is older than v2, 0 when equal, positive when newer. "1.2" is older than "1.10".
        /// </summary>
        public static int CompareVersions(string v1, string v2) {
            string[] p1 = (v1 ?? "").Split('.');
            string[] p2 = (v2 ?? "").Split('.');
            for (int i = 0; i < Math.Max(p1.Length, p2.Length); i++) {
                int n1 = 0, n2 = 0;
                if (i < p1.Length) int.TryParse(p1[i].Trim(), out n1);
                if (i < p2.Length) int.TryParse(p2[i].Trim(), out n2);
                if (n1 != n2) {
                    return n1.CompareTo(n2);
                }
            }
            return 0;
        }
    }

    public static class DateTimeUtils {
        private static readonly DateTime cEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC, as local time.
        /// </summary>
        public static DateTime FromUnixTime(double seconds) {
            return cEpoch.AddSeconds(seconds).ToLocalTime();
        }

        public static double ToUnixTime(DateTime date) {
            return (date.ToUniversalTime() - cEpoch).TotalSeconds;
        }

        public static string Format(DateTime date) {
            return date.ToString("MM/dd/yyyy h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
