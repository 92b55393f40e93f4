namespace Calrevel.Common
{
    /// <summary>
    /// Output refresh rates. Each value is the device code GetVallaraValue returns, save FR_48,
    /// whose device code is 12; no member has the value 12.
    /// </summary>
    public enum VerticalRefreshRate
    {
        FR_23_98 = 0,
        FR_24 = 1,
        FR_25 = 2,
        FR_29_97 = 3,
        FR_30 = 4,
        FR_48 = 13,
        FR_50 = 5,
        FR_59_94 = 6,
        FR_60 = 7,
        FR_96 = 8,
        FR_100 = 9,
        FR_119 = 10,
        FR_120 = 11
    }
}
