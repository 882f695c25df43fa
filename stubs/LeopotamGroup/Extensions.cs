// Stand-in for LeopotamGroup's Extensions (LeopotamGroup.Common), written for this project.
using System.Globalization;

namespace LeopotamGroup.Common {
    /// <summary>Number helpers.</summary>
    public static class Extensions {
        /// <summary>Invariant number format.</summary>
        public static readonly NumberFormatInfo NumberFormatInfo = CultureInfo.InvariantCulture.NumberFormat;

        /// <summary>Short form: 999 as is, 1500 as "1.5K", 2000000 as "2M" (one decimal, cut down).</summary>
        public static string PackNumberToShortString (this int value) {
            if (value > -1000 && value < 1000) {
                return value.ToString (NumberFormatInfo);
            }
            if (value > -1000000 && value < 1000000) {
                return ((value / 100) / 10.0).ToString ("0.#", NumberFormatInfo) + "K";
            }
            return ((value / 100000) / 10.0).ToString ("0.#", NumberFormatInfo) + "M";
        }
    }
}
