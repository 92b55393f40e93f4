namespace Calrevel.Common
{
    /// <summary>
    /// Stereo mode of an EDID detailed timing descriptor; Off leaves the stereo bits clear.
    /// </summary>
    public enum EdidStereoMode
    {
        Off = 0
    }
}
