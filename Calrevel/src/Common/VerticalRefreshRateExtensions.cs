using System;
using System.Globalization;

namespace Calrevel.Common
{
    public static class VerticalRefreshRateExtensions
    {
        /// <summary>
        /// Converts a refresh rate into a decimal.
        /// </summary>
        /// <param name="refreshRate">The refresh rate, so named `VerticalRefreshRate.FR_##` for whole numbers, and `VerticalRefreshRate.FR_##_##` for those with decimals.</param>
        public static float ToFloat(this VerticalRefreshRate refreshRate)
        {
            string refreshRateResult = refreshRate.ToString().Replace("FR_", string.Empty).Replace('_', '.');
            // Invariant culture makes "59.94", built from FR_59_94, parse with a dot separator
            // regardless of the machine's locale.
            return float.Parse(refreshRateResult, CultureInfo.InvariantCulture);
        }
    }
}
