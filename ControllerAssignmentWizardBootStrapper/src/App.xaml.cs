/*
 * Checks for .NET Framework 4.5 and, if present, writes the executable embedded in this assembly
 * to the running assembly's directory, starts it, waits for it to exit, then deletes it. If the
 * framework check fails, or the executable cannot be written, an ErrorMessage dialog of the
 * matching type is shown instead and nothing is started.
 */
using System;
using System.Linq;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace ControllerAssignmentWizardBootStrapper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Used both as the suffix of the manifest resource name and as the file name written to
        /// disk and launched.
        /// </summary>
        private const string exeResourceName = "ControllerWizard.exe";

        [STAThread]
        public static void Main(string[] args)
        {
            if (IsFx45Installed())
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                string outputDir = Path.GetDirectoryName(executingAssembly.Location);

                if (!ExtractEmbeddedResource(executingAssembly, outputDir, exeResourceName))
                {
                    ErrorMessage errorMessage = new ErrorMessage(ErrorMessageType.EmbededResource);
                    errorMessage.ShowDialog();
                    return;
                }

                string executablePath = Path.Combine(outputDir, exeResourceName);

                // The launched process receives its own file name as its first argument, followed
                // by only the first argument passed here; any others are dropped.
                string arguments = exeResourceName;

                if (args != null && args.Count() > 0)
                {
                    arguments += " " + args[0];
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(executablePath, arguments);
                Process process = Process.Start(startInfo);
                // Waiting lets the file be deleted after the process stops using it.
                process.WaitForExit();

                if (File.Exists(executablePath))
                {
                    File.Delete(executablePath);
                }
            }

            else
            {
                ErrorMessage errorMessage = new ErrorMessage(ErrorMessageType.DotNet45);
                errorMessage.ShowDialog();
            }
        }

        private static bool ExtractEmbeddedResource(Assembly assembly, string outputDir, string resourceName)
        {
            try
            {
                // Manifest resource names carry the namespace prefix. A missing resource yields a
                // null stream, so reading Length throws and is caught below.
                using (Stream resourceStream = assembly.GetManifestResourceStream("ControllerAssignmentWizardBootStrapper." + resourceName))
                {
                    using (FileStream fileStream = new FileStream(Path.Combine(outputDir, resourceName), FileMode.Create))
                    {
                        // Copies one byte per iteration, so exactly Length bytes are written.
                        for (int i = 0; i < resourceStream.Length; i++)
                        {
                            fileStream.WriteByte((byte)resourceStream.ReadByte());
                        }
                        fileStream.Close();
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, whether the resource is missing or the file cannot be written, is
                // reported to Main as false.
                return false;
            }

            return true;
        }

        private static bool IsFx45Installed()
        {
            return Calrevel.FrameworkUtils.FrameworkVersionDetection.IsInstalled(Calrevel.FrameworkUtils.FrameworkVersion.Fx45);
        }
    }
}
