/*
 * Tests the detection of .NET Framework 4.5 against the registry value Release, and checks that
 * the bootstrapper executable embeds the built wizard byte for byte.
 */
using System;
using System.IO;
using System.Reflection;
using Calrevel.FrameworkUtils;
using Microsoft.Win32;
using Xunit;

namespace Calrevel.Tests
{
    public class BootStrapperTests
    {
        const string FullKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        [Fact]
        public void Fx45IsInstalledFromRelease378389On()
        {
            // The test requires the key to be absent when it starts. A missing key and a key with
            // no Release value both count as not installed.
            Assert.Null(Registry.LocalMachine.OpenSubKey(FullKey));
            Assert.False(FrameworkVersionDetection.IsInstalled(FrameworkVersion.Fx45));
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(FullKey))
                {
                    Assert.False(FrameworkVersionDetection.IsInstalled(FrameworkVersion.Fx45));
                    // These two values are the boundary: 378388 gives false and 378389 gives true,
                    // so 4.5 counts as installed from Release 378389 upward.
                    key.SetValue("Release", 378388, RegistryValueKind.DWord);
                    Assert.False(FrameworkVersionDetection.IsInstalled(FrameworkVersion.Fx45));
                    key.SetValue("Release", 378389, RegistryValueKind.DWord);
                    Assert.True(FrameworkVersionDetection.IsInstalled(FrameworkVersion.Fx45));
                }
            }
            finally
            {
                // The whole parent tree is deleted, with throwOnMissingSubKey set to false, so the
                // cleanup does not throw if the key was never created.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\NET Framework Setup", false);
            }
        }

        [Fact]
        public void BootStrapperCarriesTheBuiltWizard()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The resource name is qualified with the bootstrapper's namespace. It is compared
            // with the ControllerWizard.exe that sits next to the tests.
            var bootStrapper = Assembly.LoadFrom(Path.Combine(folder, "ControllerAssignmentWizardBootStrapper.exe"));
            using (var resource = bootStrapper.GetManifestResourceStream("ControllerAssignmentWizardBootStrapper.ControllerWizard.exe"))
            using (var copy = new MemoryStream())
            {
                resource.CopyTo(copy);
                Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "ControllerWizard.exe")), copy.ToArray());
            }
        }
    }
}
