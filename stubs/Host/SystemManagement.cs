// Stand-in of the real host, not the project's code. On the Windows PC these are device-manager
// (SetupAPI/WMI) queries; here they list the stand-in machine's PCI functions (Machine.cs).
using System;
using System.Collections.Generic;

using StandInHost;

namespace NVMeCraft.Utilities
{
    public static class SystemManagement
    {
        /// <summary>
        /// One device-manager entry of a PCI function.
        /// </summary>
        public class DEVICE_INFO
        {
            public string hardwareId;
            public string locationInfomation;
            public string name;
            public string deviceInstancePath;
            public object status;
        }

        /// <summary>
        /// One disk drive and the controller it hangs off.
        /// </summary>
        public class Device
        {
            public string DeviceId;
            public string ParentPnpDeviceId;
        }

        /// <summary>
        /// The machine's functions: hardware id PCI\VEN_vvvv&amp;DEV_dddd&amp;SUBSYS_ssssvvvv&amp;REV_rr,
        /// location "PCI bus 0, device N, function 0", upper-case instance path, status "OK".
        /// </summary>
        public static List<DEVICE_INFO> Find()
        {
            Machine.Start();
            List<DEVICE_INFO> list = new List<DEVICE_INFO>();
            foreach (Machine.Function f in Machine.Functions)
            {
                string hardwareId = string.Format(@"PCI\VEN_{0:X4}&DEV_{1:X4}&SUBSYS_{2:X4}{3:X4}&REV_{4:X2}",
                    f.VendorId, f.DeviceId, f.SubsystemId, f.SubsystemVendorId, f.Revision);
                list.Add(new DEVICE_INFO
                {
                    hardwareId = hardwareId,
                    locationInfomation = "PCI bus 0, device " + f.Device + ", function 0",
                    name = f.Name,
                    deviceInstancePath = hardwareId + string.Format(@"\3&2411E6FE&0&{0:X2}", f.Device << 3),
                    status = "OK",
                });
            }
            return list;
        }

        /// <summary>
        /// Empty: controllers bound to the pin driver have no OS disk.
        /// </summary>
        public static List<Device> GetAllDrive()
        {
            return new List<Device>();
        }

        /// <summary>
        /// "": the system disk is on none of the machine's controllers.
        /// </summary>
        public static string GetSystemDrive()
        {
            return "";
        }
    }
}
