using Microsoft.Win32;

namespace Calrevel.FrameworkUtils
{
    /// <summary>
    /// Finds installed .NET Framework versions the way Microsoft documents it: the Release value
    /// under HKLM\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full.
    /// </summary>
    public static class FrameworkVersionDetection
    {
        private const string FullKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        /// <summary>
        /// True when the version or a later one is installed; false when the key or its Release
        /// value is missing.
        /// </summary>
        public static bool IsInstalled(FrameworkVersion version)
        {
            int minimumRelease;
            switch (version)
            {
                case FrameworkVersion.Fx45:
                    minimumRelease = 378389;
                    break;
                default:
                    return false;
            }

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FullKey))
            {
                object release = key == null ? null : key.GetValue("Release");
                return release is int && (int)release >= minimumRelease;
            }
        }
    }
}
