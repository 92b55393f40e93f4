// Stand-in for the Actipro theme manager and the Metro theme catalog that 002 registers.
using System.Collections.Generic;

namespace ActiproSoftware.Windows.Themes
{
    public enum ThemeName
    {
        MetroLight
    }

    /// <summary>
    /// Holds the registered theme catalogs and the current theme.
    /// </summary>
    public static class ThemeManager
    {
        internal static readonly List<object> Catalogs = new List<object>();

        public static string CurrentTheme { get; set; }

        public static bool AreNativeThemesEnabled { get; set; }

        /// <summary>
        /// Theme changes apply at once here, so there is nothing to batch.
        /// </summary>
        public static void BeginUpdate()
        {
        }

        public static void EndUpdate()
        {
        }
    }

    public class ThemesMetroThemeCatalog
    {
    }

    public abstract class ThemeCatalogRegistrarBase<T> where T : new()
    {
        /// <summary>
        /// Registers a catalog of type T with the theme manager, once.
        /// </summary>
        public static void Register()
        {
            if (!ThemeManager.Catalogs.Exists(c => c is T))
                ThemeManager.Catalogs.Add(new T());
        }
    }
}
