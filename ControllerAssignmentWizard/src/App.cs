using ControllerAssignmentWizard.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace ControllerAssignmentWizard
{
    /// <summary>
    /// Application entry point.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Initializes the <see cref="App"/> object.
        /// </summary>
        public App()
        {
        }

        /// <summary>
        /// The entry point of the desktop management tool.
        /// </summary>
        /// <param name="args">The arguments passed on commandline.</param>
        [STAThread()]
        public static void Main(string[] args)
        {
            // add handler for loading embedded resources
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            List<string> validCultures = new List<string> { "en", "es", "fr", "it", "de", "ja", "ko", "ru", "zh-hans" };

            foreach (string arg in args)
            {
                // Matching is exact and case-sensitive after removing every "/", so "/de" and "de"
                // both select German but "/DE" or "zh-Hans" are ignored. If several match, the
                // last one wins.
                if (validCultures.Any(x => x == arg.Replace("/", "")))
                {
                    // Apply custom culture specified on command-line
                    CultureInfo culture = new CultureInfo(arg.Replace("/", ""));
                    // Both cultures are set before the App is created so resource lookups such as
                    // the instance-running message already use the chosen language.
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
            }

            // Make sure only a single instance of this tool is running at any given time.
            if (CheckIfSingleInstance())
            {
                // Create the app and run it.
                App app = new App();
                app.InitializeComponent();
                app.Run();
            }
            else
            {
                MessageBox.Show(
                    WizardResources.labelInstanceRunning,
                    WizardResources.labelInstanceRunning,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// The handler must be attached before any type from an embedded library is touched, which
        /// is why Main hooks it first.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // This handler is called only when the common language runtime tries to bind to the assembly and fails

            // Retrieve the list of referenced assemblies in an array of AssemblyName
            Assembly parentAssembly = Assembly.GetExecutingAssembly();

            // Extract the name of the dll to load from embedded resources
            AssemblyName name = new AssemblyName(args.Name);
            string dllName = name.Name + ".dll";

            // Building satellite assembly name if necessary
            if (!name.CultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                // Satellite assemblies are looked up under a culture-named prefix, for example
                // "de\\Name.resources.dll" for German.
                dllName = String.Format("{0}\\{1}", name.CultureInfo, dllName);
            }

            // Load assembly from embedded resources
            using (Stream resFilestream = parentAssembly.GetManifestResourceStream(dllName))
            {
                // Returning null lets the runtime report the original bind failure when no
                // matching embedded resource exists.
                if (resFilestream == null) return null;
                byte[] resFileassemblyData = new byte[resFilestream.Length];
                // Load assembly as a stream of bytes
                resFilestream.Read(resFileassemblyData, 0, resFileassemblyData.Length);

                return Assembly.Load(resFileassemblyData);
            }
        }

        /// <summary>
        /// Raises the Startup event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Apply any theme updates, like turning on Windows native system theme elements for non-client chrome and scrollbars.
            ActiproSoftware.Windows.Themes.ThemeManager.BeginUpdate();
            try
            {
                // The Metro catalog must be registered before MetroLight can be chosen as the
                // current theme.
                ActiproSoftware.Windows.Themes.ThemeCatalogRegistrarBase<ActiproSoftware.Windows.Themes.ThemesMetroThemeCatalog>.Register();
                ActiproSoftware.Windows.Themes.ThemeManager.CurrentTheme = ActiproSoftware.Windows.Themes.ThemeName.MetroLight.ToString();
                ActiproSoftware.Windows.Themes.ThemeManager.AreNativeThemesEnabled = true;
            }
            finally
            {
                // EndUpdate runs even if registration throws, so the theme manager is never left
                // inside an unfinished update.
                ActiproSoftware.Windows.Themes.ThemeManager.EndUpdate();
            }

            // The theme is applied before the base call so the window from StartupUri opens
            // already themed.
            base.OnStartup(e);
        }

        private static bool CheckIfSingleInstance()
        {
            // Check to see if there is another instance of this application running.
            Process currentProcess = Process.GetCurrentProcess();
            // Any other process with the same process name blocks startup, not just another copy
            // of this program; a renamed executable escapes the check.
            if (Process.GetProcessesByName(currentProcess.ProcessName).Any(x => x.Id != currentProcess.Id))
            {
                // If there is, then simply indicate we are not a single instance, which will cause us to exit.
                return false;
            }

            return true;
        }
    }
}
