/*
 * Reports operating system, memory, CPU, GPU and primary screen facts through a singleton that is
 * created on first use. Values come from Environment, a native memory-status call, WMI queries and
 * Windows Forms screen bounds, and every call queries them afresh without caching.
 */
using System;
using System.Linq;
using System.Management;
using System.Windows.Forms;

namespace Branevan.Managers
{
    public class SystemManager
    {
        #region Static
        private static SystemManager instance;

        public static SystemManager Instance {
            get {
                if(instance == null) {
                    instance = new SystemManager();
                }
                return instance;
            }
            set { instance = value; }
        }
        #endregion

        SystemManager() { }

        public string GetOSVersionString()
        {
            // The full OS description and the bitness are separated by a space.
            return Environment.OSVersion.ToString() + " " + (Environment.Is64BitOperatingSystem ? "x64" : "x86");
        }

        public string GetOSVersionNumber()
        {
            return Environment.OSVersion.Version.ToString();
        }

        public string GetOSName()
        {
            // The platform enum name is followed directly by "x64" or "x86" with no separator.
            return Environment.OSVersion.Platform + (Environment.Is64BitOperatingSystem ? "x64" : "x86");
        }

        public ulong GetTotalMemory()
        {
            // Stays 0 when GlobalMemoryStatusEx returns false, so callers cannot tell a failure
            // apart from zero memory.
            ulong memory = 0;
            NativeMethods.MEMORYSTATUSEX mse = new NativeMethods.MEMORYSTATUSEX();
            if(NativeMethods.GlobalMemoryStatusEx(mse)) {
                memory = mse.ullTotalPhys;
            }
            return memory;
        }

        public ulong GetAvaiableMemory()
        {
            ulong memory = 0;
            NativeMethods.MEMORYSTATUSEX mse = new NativeMethods.MEMORYSTATUSEX();
            if (NativeMethods.GlobalMemoryStatusEx(mse)) {
                memory = mse.ullAvailPhys;
            }
            return memory;
        }

        public int GetCPUCores()
        {
            return Environment.ProcessorCount;
        }

        public string GetCPUString()
        {
            ManagementObjectSearcher mosProcessor = new ManagementObjectSearcher("select * from Win32_Processor");



            // The names of all processors are appended without a separator. A WMI error leaves
            // whatever was gathered before it, possibly an empty string.
            string cpu = "";
            try {
                foreach (ManagementObject moProcessor in mosProcessor.Get()) {
                    cpu += moProcessor["Name"];
                }
            } catch { }
            return cpu;
        }

        public string GetGPUString()
        {
            ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DisplayConfiguration");
            string gpu = "";
            try {
                foreach (ManagementObject configuration in managementObjectSearcher.Get()) {
                    foreach (PropertyData propertyData in configuration.Properties) {
                        // Only the Description of each display configuration is taken; break skips
                        // that configuration's remaining properties.
                        if (propertyData.Name == "Description") {
                            gpu += propertyData.Value.ToString();
                            break;
                        }
                    }
                }

            } catch { }

            return gpu;
        }

        public int GetPrimaryScreenWidth()
        {
            return Screen.PrimaryScreen.Bounds.Width;
        }

        public int GetPrimaryScreenHeight()
        {
            return Screen.PrimaryScreen.Bounds.Height;
        }

        public string GetPrimaryScreenString()
        {
            // For example, bounds of 1920 by 1080 give "1920x1080".
            return GetPrimaryScreenWidth() + "x" + GetPrimaryScreenHeight();
        }
    }
}
