namespace Calrevel.FrameworkUtils
{
    /// <summary>
    /// .NET Framework versions that FrameworkVersionDetection can look for.
    /// </summary>
    public enum FrameworkVersion
    {
        Fx45
    }
}
