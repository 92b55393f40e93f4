/*
 * Extension methods translating display timing enums: a refresh rate becomes a 16-bit number, and
 * a sync polarity becomes its EDID polarity, rejecting other values.
 */
using System;
using Calrevel.Common;

namespace Calrevel.Common
{
    public static class CommonExtensions
    {
        public static UInt16 GetVallaraValue(this VerticalRefreshRate rate)
        {
            // FR_48 is special-cased to return 12 instead of its cast enum value.
            if (rate == VerticalRefreshRate.FR_48)
            {
                return 12;
            }

            //All other case is an enum value
            return (UInt16)rate;            
        }

        public static EdidPolarity ToEdidPolarity(this SyncPolarity polarity)
        {
            if (polarity == SyncPolarity.Negative)
            {
                return EdidPolarity.Negative;
            }

            if (polarity == SyncPolarity.Positive)
            {
                return EdidPolarity.Positive;
            }

            // Any value other than Negative or Positive, such as an undefined cast, throws here.
            throw new ArgumentException("Invalid polarity value specified", "polarity");
        }
    }
}
