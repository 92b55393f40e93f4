/*
 * Detects the machine's processor once, through a WMI query in the static constructor, and fills a
 * set of process-wide static properties with the product type, motherboard generation, feature
 * flags, serial port and display driver details. SetMotherboardType matches each processor name
 * against known model substrings and calls one of three setter methods, each of which overwrites
 * the shared properties. Every property except ProductType has a public setter, so other code can
 * change the detected values after the constructor runs.
 */
using System;
using System.Management;

namespace Calrevel.HardwareConfig
{
    public class HardwareConfig
    {
        public enum ProductTypes
        {
            Unknown = 0,
            Phoenix = 1,
            PhoenixOPS = 2
        }

        public enum MotherboardTypes
        {
            Unknown = 0,
            IvyBridge = 1,
            Skylake = 2,
            SkylakeOPS = 3            
        };

        /// <summary>
        /// Default is Unknown (0). It stays so, like the other unset properties, if detection never
        /// calls a setter.
        /// </summary>
        public static MotherboardTypes Motherboard { get; set; }
        public static bool SupportsFrameTransmitInterrupts { get; set; }
        public static bool SupportsBackChannelSync { get; set; }
        public static bool SupportsUVIOOutputs { get; set; }
        public static bool SupportsUVIOInputs { get; set; }
        public static bool SupportsUVIONV12 { get; set; }
        public static bool SupportsAudioInputs { get; set; }

        public static bool SupportsSerialPort { get; set; }
        public static string SerialPortName { get; set; }

        /// <summary>
        /// Only the setter methods below assign this, so outside code can read the product type but
        /// not change it.
        /// </summary>
        public static ProductTypes ProductType { get; private set; }

        public static string ValidDisplayDriver { get; set; }
        
        public static string DisplayDriverLocation { get; set; }
        public static string DisplayDeviceName { get; set; }

        /// <summary>
        /// The runtime runs this once, before the first access to any static member or the first
        /// instance. If the WMI query throws here, the type fails with a
        /// TypeInitializationException and cannot be used afterwards.
        /// </summary>
        static HardwareConfig()
        {
            // Generally speaking do not do WMI queries repeatedly or all the time. However motherboard information is static and only needs to be queried once
            SetMotherboardType();
        }

        /// <summary>
        /// This is an instance method, but it reports the shared static values. It leaves out the
        /// serial port and display driver properties.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Hardware Config: MotherBoard: {0}, Product type {1}, SupportsFrameTransmitInterrupts {2}, SupportsBackChannelSync {3}, SupportsUVIOOutputs {4}, SupportsUVIOInputs {5}, SupportsUVIONV12 {6} SupportsAudioInputs {7}",
                Motherboard, ProductType, SupportsFrameTransmitInterrupts, SupportsBackChannelSync, SupportsUVIOOutputs, SupportsUVIOInputs, SupportsUVIONV12, SupportsAudioInputs);
        }

        private static void SetMotherboardType()
        {
            // Asks WMI for every processor. Disposing the searcher and the collection releases the
            // WMI resources.
            using var searcher = new ManagementObjectSearcher("select * from Win32_Processor");
            using var processorCollection = searcher.Get();
            var name = String.Empty;

            // Each iteration calls a setter that overwrites the shared properties, so with several
            // processors the last one processed decides the result. If WMI returns no processors,
            // the loop never runs and every property keeps its default: Unknown types, false flags
            // and null strings.
            foreach (ManagementObject processor in processorCollection)
            using (processor)
            {                
                name = processor.Properties["Name"].Value.ToString();
                // A blank name selects the fallback configuration and stops the loop, so later
                // processors are not examined.
                if (String.IsNullOrWhiteSpace(name))
                {
                    SetFakeOPSMotherBoard();
                    break;
                }

                // Matching lowercases the name and looks for a substring. For example, "Intel(R)
                // Core(TM) i7-6700 CPU @ 3.40GHz" contains "i7-6700" and selects Phoenix on
                // Skylake.
                if (name.ToLower().Contains("i7-6820eq"))
                {
                    SetPhoenixOPSProductType(HardwareConfig.MotherboardTypes.SkylakeOPS);
                }
                else if (name.ToLower().Contains("i7-6700"))
                {
                    SetPhoenixProductType(HardwareConfig.MotherboardTypes.Skylake);
                }
                else if (name.ToLower().Contains("i7-4710"))
                {
                    // This model also maps to the OPS configuration with the SkylakeOPS
                    // motherboard.
                    SetPhoenixOPSProductType(HardwareConfig.MotherboardTypes.SkylakeOPS);
                }
                else if (name.ToLower().Contains("i7-3770"))
                {
                    SetPhoenixProductType(HardwareConfig.MotherboardTypes.IvyBridge);
                }
                else if (name.ToLower().Contains("i3-3225"))
                {
                    SetPhoenixProductType(HardwareConfig.MotherboardTypes.IvyBridge);
                }
                else
                {
                    // Any processor name that matches none of the models gets the fallback
                    // configuration.
                    SetFakeOPSMotherBoard();
                }
            }
        }
        /// <summary>
        /// Fallback: marks the product as PhoenixOPS with an Unknown motherboard and every feature
        /// off. DisplayDeviceName is not assigned here, so it keeps whatever value it held before.
        /// </summary>
        private static void SetFakeOPSMotherBoard()
        {
            HardwareConfig.Motherboard = HardwareConfig.MotherboardTypes.Unknown;
            HardwareConfig.ProductType = HardwareConfig.ProductTypes.PhoenixOPS;
            HardwareConfig.SupportsFrameTransmitInterrupts = false;
            HardwareConfig.SupportsBackChannelSync = false;
            HardwareConfig.SupportsUVIOOutputs = false;
            HardwareConfig.SupportsUVIOInputs = false;
            HardwareConfig.SupportsUVIONV12 = false;
            HardwareConfig.SupportsAudioInputs = false;
            HardwareConfig.SupportsSerialPort = false;
            HardwareConfig.SerialPortName = String.Empty;
            HardwareConfig.ValidDisplayDriver = string.Empty;
            HardwareConfig.DisplayDriverLocation = string.Empty;
        }
        /// <summary>
        /// Phoenix turns on every interrupt, sync, UVIO and audio feature. The serial port and
        /// display driver settings depend on the motherboard passed in.
        /// </summary>
        private static void SetPhoenixProductType(HardwareConfig.MotherboardTypes motherBoard)
        {
            HardwareConfig.Motherboard = motherBoard;
            HardwareConfig.ProductType = HardwareConfig.ProductTypes.Phoenix;
            HardwareConfig.SupportsFrameTransmitInterrupts = true;
            HardwareConfig.SupportsBackChannelSync = true;
            HardwareConfig.SupportsUVIOOutputs = true;
            HardwareConfig.SupportsUVIOInputs = true;
            HardwareConfig.SupportsUVIONV12 = true;
            HardwareConfig.SupportsAudioInputs = true;

            // Only Skylake gets the serial port and the Skylake driver package. IvyBridge takes
            // the else branch.
            if (motherBoard == MotherboardTypes.Skylake)
            {
                HardwareConfig.SupportsSerialPort = true;
                HardwareConfig.SerialPortName = "COM3";
                HardwareConfig.ValidDisplayDriver = "20.19.15.4463";
                HardwareConfig.DisplayDriverLocation = "Binaries\\DriverSkylake\\Setup.exe";
                HardwareConfig.DisplayDeviceName = "Intel(R) HD Graphics 530";
            }
            else
            {
                HardwareConfig.SupportsSerialPort = false;
                HardwareConfig.SerialPortName = String.Empty;
                HardwareConfig.ValidDisplayDriver = "10.18.10.4061";
                HardwareConfig.DisplayDriverLocation = "Binaries\\Driver\\Setup.exe";
                HardwareConfig.DisplayDeviceName = "Intel(R) HD Graphics 4000";
            }
        }
        /// <summary>
        /// OPS turns off every interrupt, sync, UVIO and audio feature, but enables the serial
        /// port. It always uses the Skylake OPS driver package, whatever motherboard is passed in.
        /// </summary>
        private static void SetPhoenixOPSProductType(HardwareConfig.MotherboardTypes motherBoard)
        {
            HardwareConfig.Motherboard = motherBoard;
            HardwareConfig.ProductType = HardwareConfig.ProductTypes.PhoenixOPS;
            HardwareConfig.SupportsFrameTransmitInterrupts = false;
            HardwareConfig.SupportsBackChannelSync = false;
            HardwareConfig.SupportsUVIOOutputs = false;
            HardwareConfig.SupportsUVIOInputs = false;
            HardwareConfig.SupportsUVIONV12 = false;
            HardwareConfig.SupportsAudioInputs = false;
            HardwareConfig.SupportsSerialPort = true;
            HardwareConfig.SerialPortName = "COM3";
            HardwareConfig.ValidDisplayDriver = "20.19.15.4463";
            HardwareConfig.DisplayDriverLocation = "Binaries\\DriverSkylakeOPS\\Setup.exe";
            HardwareConfig.DisplayDeviceName = "Intel(R) HD Graphics 530";
        }
    }
}
