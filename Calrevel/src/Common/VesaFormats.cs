using System;
using System.Globalization;

namespace Calrevel.Common
{
    /// <summary>
    /// Represents a factory class for contructing VESA formats.
    /// </summary>
    public static class VesaFormats
    {
        /// <summary>
        /// Generates the vesa format.
        /// </summary>
        /// <param name="hActive">The h active.</param>
        /// <param name="vActive">The v active.</param>
        /// <param name="interlaced">if set to <c>true</c> [interlaced].</param>
        /// <param name="fieldRate">The field rate.</param>
        /// <returns></returns>
        public static VesaFormat GenerateVesaFormat(int hActive, int vActive,
            bool interlaced, float fieldRate)
        {
            // The short overload uses normal blanking.
            return GenerateVesaFormat(hActive, vActive, interlaced, fieldRate, false);
        }

        /// <summary>
        /// Generates the vesa format.
        /// </summary>
        /// <param name="hActive">The h active.</param>
        /// <param name="vActive">The v active.</param>
        /// <param name="interlaced">if set to <c>true</c> [interlaced].</param>
        /// <param name="fieldRate">The field rate.</param>
        /// <param name="reducedBlanking">if set to <c>true</c> [reduced blanking].</param>
        /// <returns></returns>
        public static VesaFormat GenerateVesaFormat(int hActive, int vActive,
            bool interlaced, float fieldRate, bool reducedBlanking)
        {
            // Initializers run as setter calls in this order, and each value that differs from the
            // default triggers calculate(). Derived values are consistent once all five
            // assignments finish.
            return new VesaFormat()
            {
                HActive = hActive,
                VActive = vActive,
                Interlaced = interlaced,
                FrameRate = fieldRate,
                UseReducedBlanking = reducedBlanking
            };
        }

        /// <summary>
        /// Generates the input config.
        /// </summary>
        /// <param name="hActive">The h active.</param>
        /// <param name="vActive">The v active.</param>
        /// <param name="interlaced">if set to <c>true</c> [interlaced].</param>
        /// <param name="fieldRate">The field rate.</param>
        /// <returns></returns>
        public static InputConfigBase GenerateInputConfig(int hActive, int vActive,
            bool interlaced, float fieldRate)
        {
            return GenerateInputConfig(hActive, vActive, interlaced, fieldRate, false);
        }

        public static InputConfigBase GenerateInputConfig(int hActive, int vActive,
            bool interlaced, float fieldRate, bool reducedBlanking)
        {

            VesaFormat vesa = GenerateVesaFormat(hActive, vActive, interlaced, fieldRate, reducedBlanking);
            return vesa.ToInputConfig();
        }

        public static CoreOutputConfigBase GenerateOutputConfig(int hActive, int vActive,
            bool interlaced, float frameRate)
        {
            // Normal blanking, as in the other short overloads.
            return GenerateOutputConfig(hActive, vActive, interlaced, frameRate, false);
        }

        public static CoreOutputConfigBase GenerateOutputConfig(int hActive, int vActive,
            bool interlaced, float frameRate, bool reducedBlanking)
        {
            return VesaFormats.GenerateVesaFormat(hActive, vActive, interlaced, frameRate, reducedBlanking)
                .ToOutputConfig();
        }

        public static CoreOutputConfigBase GenerateOutputConfig(int hActive, int vActive,
            bool interlaced, VerticalRefreshRate frameRate)
        {
            return GenerateOutputConfig(hActive, vActive, interlaced, frameRate, false);
        }

        public static CoreOutputConfigBase GenerateOutputConfig(int hActive, int vActive,
            bool interlaced, VerticalRefreshRate frameRate, bool reducedBlanking)
        {
            // Turns the enum name into a number: FR_59_94 becomes "59.94" and FR_24 becomes "24".
            // Invariant culture keeps '.' as the decimal separator whatever the machine's locale.
            string rateString = frameRate.ToString().Replace("FR_", string.Empty).Replace('_', '.');
            float rateFloat;
            if (!float.TryParse(rateString, NumberStyles.Float, CultureInfo.InvariantCulture, out rateFloat))
            {
                // A member name that does not parse as a number gives null instead of a config.
                return null;
            }
            return VesaFormats.GenerateOutputConfig(hActive, vActive, interlaced, rateFloat, reducedBlanking);
        }
    }
}
