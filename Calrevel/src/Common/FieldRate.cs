namespace Calrevel.Common
{
    /// <summary>
    /// Field rate of a video input; CanFrameLock groups them into rate families.
    /// </summary>
    public enum FieldRate
    {
        NTSC,
        PAL,
        FR_23_98,
        FR_24,
        FR_25,
        FR_29_97,
        FR_30,
        FR_48,
        User
    }
}
