using System;
using System.Collections.Generic;

namespace NVMeCraft.Utilities
{
    // Placeholder until the host-layer issue lands.
    public static class SystemManagement
    {
        public class DEVICE_INFO
        {
            public string hardwareId;
            public string locationInfomation;
            public string name;
            public string deviceInstancePath;
            public object status;
        }

        public class Device
        {
            public string DeviceId;
            public string ParentPnpDeviceId;
        }

        public static List<DEVICE_INFO> Find() { throw new NotImplementedException(); }
        public static List<Device> GetAllDrive() { throw new NotImplementedException(); }
        public static string GetSystemDrive() { throw new NotImplementedException(); }
    }
}
