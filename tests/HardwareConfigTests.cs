/*
 * Checks how HardwareConfig picks a hardware profile from the processor model names in a
 * cpuinfo-style file. The profile is set in a static constructor. Each detection therefore writes
 * a temp file, points WMI_CPUINFO at it, and reads the values inside a fresh AppDomain that is
 * unloaded afterwards. The test cases check the chosen profile, the fallback for unknown models,
 * the order in which several processors are searched, and the ToString text.
 */
using System;
using System.IO;
using Xunit;

namespace Calrevel.Tests
{
    public class HardwareConfigTests
    {
        /// <summary>Reads HardwareConfig inside another AppDomain, where its static constructor runs anew.</summary>
        public class Probe : MarshalByRefObject
        {
            /// <summary>
            /// Creating an instance triggers the static initialization in this domain. The static
            /// values are joined with | and the instance text follows after #.
            /// </summary>
            public string Read()
            {
                var config = new Calrevel.HardwareConfig.HardwareConfig();
                return string.Join("|", Calrevel.HardwareConfig.HardwareConfig.Motherboard, Calrevel.HardwareConfig.HardwareConfig.ProductType,
                    Calrevel.HardwareConfig.HardwareConfig.SupportsUVIOInputs, Calrevel.HardwareConfig.HardwareConfig.SerialPortName,
                    Calrevel.HardwareConfig.HardwareConfig.DisplayDeviceName, Calrevel.HardwareConfig.HardwareConfig.DisplayDriverLocation) + "#" + config;
            }
        }

        /// <summary>
        /// Each name becomes one processor block with its own processor and physical id numbers,
        /// and a blank line separates the blocks.
        /// </summary>
        static string Detect(params string[] processorNames)
        {
            string cpuinfo = Path.GetTempFileName();
            string text = "";
            for (int i = 0; i < processorNames.Length; i++)
                text += "processor\t: " + i + "\nphysical id\t: " + i + "\nmodel name\t: " + processorNames[i] + "\n\n";
            File.WriteAllText(cpuinfo, text);
            Environment.SetEnvironmentVariable("WMI_CPUINFO", cpuinfo);
            // The variable is set before the domain is created, so the static constructor there
            // sees it. Reusing the current setup lets the test assembly load in the new domain.
            var domain = AppDomain.CreateDomain("hardware", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Probe derives from MarshalByRefObject, so Read runs inside the other domain and
                // only its string comes back.
                var probe = (Probe)domain.CreateInstanceAndUnwrap(typeof(Probe).Assembly.FullName, typeof(Probe).FullName);
                return probe.Read();
            }
            finally
            {
                // Unloading the domain, clearing the variable and deleting the file happen even
                // when detection throws.
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("WMI_CPUINFO", null);
                File.Delete(cpuinfo);
            }
        }

        [Fact]
        public void ProcessorNameChoosesTheProfile()
        {
            Assert.StartsWith("SkylakeOPS|PhoenixOPS|False|COM3|Intel(R) HD Graphics 530|Binaries\\DriverSkylakeOPS\\Setup.exe#", Detect("Intel(R) Core(TM) i7-6820EQ CPU @ 2.80GHz"));
            Assert.StartsWith("Skylake|Phoenix|True|COM3|Intel(R) HD Graphics 530|Binaries\\DriverSkylake\\Setup.exe#", Detect("Intel(R) Core(TM) i7-6700 CPU @ 3.40GHz"));
            Assert.StartsWith("SkylakeOPS|PhoenixOPS|False|COM3|", Detect("Intel(R) Core(TM) i7-4710EQ CPU"));
            Assert.StartsWith("IvyBridge|Phoenix|True||Intel(R) HD Graphics 4000|Binaries\\Driver\\Setup.exe#", Detect("Intel(R) Core(TM) i7-3770 CPU"));
            Assert.StartsWith("IvyBridge|Phoenix|True||", Detect("Intel(R) Core(TM) i3-3225 CPU"));
            // A model outside the recognized ones gives Unknown with PhoenixOPS, no UVIO inputs,
            // and empty port, display and driver values.
            Assert.StartsWith("Unknown|PhoenixOPS|False|||#", Detect("AMD Ryzen 7 5800X"));
            // An unknown processor lets a later one decide; a blank name stops the search.
            Assert.StartsWith("Skylake|Phoenix|", Detect("AMD Ryzen 7 5800X", "Intel(R) Core(TM) i7-6700 CPU"));
            Assert.StartsWith("Unknown|PhoenixOPS|False|||#", Detect("", "Intel(R) Core(TM) i7-6700 CPU"));
        }

        [Fact]
        public void ToStringListsTheProfile()
        {
            Assert.EndsWith("#Hardware Config: MotherBoard: Skylake, Product type Phoenix, SupportsFrameTransmitInterrupts True, SupportsBackChannelSync True, SupportsUVIOOutputs True, SupportsUVIOInputs True, SupportsUVIONV12 True SupportsAudioInputs True",
                Detect("Intel(R) Core(TM) i7-6700 CPU"));
        }
    }
}
