/*
 * Loads a board service assembly chosen by a driver version string and builds its device list by
 * reflection. CreateDeviceList maps the version to a DLL, and CreateALTERAType creates the single
 * exported type that implements the requested interface.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Melratia.alteraboard_lib
{
    public class Factory
    {
        static T CreateALTERAType<T>(Assembly assembly)
        {
            // Single throws unless exactly one exported type implements T, and Activator needs
            // that type to have a public parameterless constructor.
            Type type = assembly.GetExportedTypes().Where(t => typeof(T).IsAssignableFrom(t)).Single<Type>();
            return (T)Activator.CreateInstance(type);
        }

        public static IALTERABOARD_DeviceList CreateDeviceList(string driverVersion = "1110")
        {
            Assembly assembly = null;
            // A null version throws here. Any other unmatched version falls through to return
            // null.
            switch (driverVersion.ToLower())
            {
                case "1110":
                case "11.1.0.0":
                    assembly = Assembly.LoadFrom(@".\ALTERA1110Service.dll");
                    return CreateDeviceList(assembly);
                case "1.0.0.0":
                    assembly = Assembly.LoadFrom(@".\ALTERA1210Service.dll");
                    return CreateDeviceList(assembly);
                default:
                    break;
            }
            
            return null;
        }
        static IALTERABOARD_DeviceList CreateDeviceList(Assembly assembly)
    {
        return CreateALTERAType<IALTERABOARD_DeviceList>(assembly);
    }
    }
}
