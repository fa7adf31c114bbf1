/*
 * Finds PCIe functions by mapping the whole memory-mapped configuration space into virtual memory,
 * reading each function's 4 KiB header and collecting matches in lstDevice, then matches those
 * devices to OS device records. The constructor takes the window base and bus range from
 * GetPcieBaseOffset, or else from the ACPI MCFG table, maps the window, scans it for NVMe class
 * codes and unmaps it. Scans therefore have to run between MapPcieAllRange and UnMapPcieAllRange.
 * MarkPrimaryDisk and MarkPrimaryDiskAndDriverName fill each device's driver name, instance path,
 * status, disk id and hasGpt from SystemManagement lists.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using HardwareHelperLib;
using Zalmetra.Core.Acpi;
using Zalmetra.Core.Utilities;
using NVMeCraft.Utilities;

namespace Zalmetra.Core.Hardware
{
    public partial class System
    {
        public static object Environment { get; internal set; }
        
        /// <summary>
        /// These are the physical base, mapped virtual base and byte length of the configuration
        /// window. pcieVirBaseAddress is set by a successful map and cleared by a failed map or a
        /// successful unmap.
        /// </summary>
        public UInt64 pciePhyBaseAddress;
        public UInt64 pcieVirBaseAddress;
        public UInt64 pcieSize;

        /// <summary>
        /// Inclusive bus range walked by the scans.
        /// </summary>
        byte pcieBusStart;
        byte pcieBusEnd;

        public List<NVMeDevice> lstDevice = new List<NVMeDevice>();
        public List<NVMeDevice> lstAllowedDevice = new List<NVMeDevice>();

        /// <summary>
        /// Index into lstDevice of the selected device; the constructor sets -1 for none, so
        /// ToStringDeviceList stars no row.
        /// </summary>
        public int nSelectedDevice;
        /// <summary>
        /// Created last in the constructor, so it is still null while the constructor's scan runs.
        /// </summary>
        public FixedSizedQueue<string> logOutputQueue;
        public System()
        {
            nSelectedDevice = -1;
            // The scan reads through pcieVirBaseAddress, so it runs only after a successful map
            // and before the unmap.
            if (GetPcieBaseOffset())
            {
                if (MapPcieAllRange())
                {
                    SearchNVMeDevice(pcieBusStart, pcieBusEnd);
                    UnMapPcieAllRange();
                }
            }
            else
            {
                // The four-letter argument takes MakeUInt32's signature path, and the returned
                // table is used only if its Signature reads MCFG. Otherwise no scan happens and
                // lstDevice stays empty.
                AcpiTable acpiTable = FirmwareTables.GetAcpiTable(MakeUInt32("gfcm"));
                if (acpiTable.Signature == "MCFG")
                {
                    McfgDesc mcfg = new McfgDesc(acpiTable.Payload);
                    pciePhyBaseAddress = mcfg.Address;
                    // Each bus spans 32 devices × 8 functions × 4 KiB, which is 1 MiB; buses 0 to
                    // 63 give 64 × 256 × 4096 = 67,108,864 bytes.
                    pcieSize = (UInt64)(mcfg.BusEnd - mcfg.BusStart + 1) * 256 * 4096;
                    pcieBusStart = mcfg.BusStart;
                    pcieBusEnd = mcfg.BusEnd;

                    if (MapPcieAllRange())
                    {
                        SearchNVMeDevice(pcieBusStart, pcieBusEnd);
                        UnMapPcieAllRange();
                    }
                }
            }
            logOutputQueue = new FixedSizedQueue<string>(100);
        }
        public void ReloadNVMeDeviceList()
        {
            HH_Lib h = new HH_Lib();
            var computers = h.GetAll();
        }
        /// <summary>
        /// Matches one device to the OS list by hardware id alone: VID 0x1234 and DID 0x00AB give
        /// PCI\VEN_1234&amp;DEV_00AB. The first entry that contains this id and has a non-empty
        /// location wins, because curLocationInfomation is still empty at the only comparison
        /// before the break. Two controllers with the same VID and DID therefore resolve to the
        /// same entry, whereas MarkPrimaryDisk also compares location.
        /// </summary>
        public void MarkPrimaryDiskAndDriverName(NVMeDevice nvmeDev)
        {
            var systemDriver = SystemManagement.GetSystemDrive();
            List<SystemManagement.DEVICE_INFO> devices = SystemManagement.Find();
            string curLocationInfomation = "";
            string nvmeVid = string.Format("{0:X4}", nvmeDev.systemBusRegs.ID.VID);
            string nvmeDid = string.Format("{0:X4}", nvmeDev.systemBusRegs.ID.DID);
            string hardwareId = @"PCI\VEN_" + nvmeVid + @"&DEV_" + nvmeDid;

            var devs = SystemManagement.GetAllDrive();

            foreach (var dev in devices)
            {
                if (dev.hardwareId.Contains(hardwareId) && dev.locationInfomation != curLocationInfomation)
                {
                    curLocationInfomation = dev.locationInfomation;
                    nvmeDev.driverName = dev.name;
                    nvmeDev.deviceInstancePath = dev.deviceInstancePath;
                    nvmeDev.driverStatus = dev.status.ToString();

                    foreach (var indexDev in devs)
                    {
                        // Only the drive's parent id is uppercased before comparing, so
                        // deviceInstancePath must already match it in upper case.
                        if (nvmeDev.deviceInstancePath == indexDev.ParentPnpDeviceId.ToUpper())
                        {
                            nvmeDev.diskDeviceId = indexDev.DeviceId;
                            break;
                        }
                    }
                    
                    // hasGpt is set when this device's instance path equals the system drive's,
                    // ignoring case; nothing here ever clears it.
                    if (dev.deviceInstancePath.ToUpper() == systemDriver.ToUpper())
                    {
                        nvmeDev.hasGpt = true;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Does the same lookup for every device in lstDevice, but also requires the OS location
        /// text and one built as "PCI bus B, device D, function F" to give equal Utils.findSum
        /// results.
        /// </summary>
        void MarkPrimaryDisk()
        {
            string systemDriver = SystemManagement.GetSystemDrive();
            List<SystemManagement.DEVICE_INFO> devices = SystemManagement.Find();

            if (lstDevice.Count > 0)
            {
                string curLocationInfomation = "";

                foreach (var nvme in lstDevice)
                {
                    string nvmeVid = string.Format("{0:X4}", nvme.systemBusRegs.ID.VID);
                    string nvmeDid = string.Format("{0:X4}", nvme.systemBusRegs.ID.DID);
                    string hardwareId = @"PCI\VEN_" + nvmeVid + @"&DEV_" + nvmeDid;

                    curLocationInfomation = "PCI bus " + nvme.bus.ToString() + ", device " + nvme.device.ToString() + ", function " + nvme.function.ToString();

                    // The drive list is fetched again for every device in lstDevice.
                    var devs = SystemManagement.GetAllDrive();

                    foreach (var dev in devices)
                    {
                        if (dev.hardwareId.Contains(hardwareId) && (Utils.findSum(dev.locationInfomation) == Utils.findSum(curLocationInfomation)))
                        {
                            curLocationInfomation = dev.locationInfomation;
                            nvme.driverName = dev.name;
                            nvme.deviceInstancePath = dev.deviceInstancePath;
                            nvme.driverStatus = dev.status.ToString();

                            foreach (var indexDev in devs)
                            {
                                if (nvme.deviceInstancePath == indexDev.ParentPnpDeviceId.ToUpper())
                                {
                                    nvme.diskDeviceId = indexDev.DeviceId;
                                    break;
                                }
                            }
                            if (dev.deviceInstancePath.ToUpper() == systemDriver.ToUpper())
                            {
                                nvme.hasGpt = true;
                            }
                            break;
                        }
                    }
                }
            }
        }
        void UpdateDriverStatus()
        {
        }
        /// <summary>
        /// Uppercases the text, then treats any 4-character string as a table signature for
        /// FirmwareTables.StringToUInt32; anything else is parsed as hex with an optional 0X
        /// prefix, so "0x1f" gives 31. The length test comes first, so "1234" or "0x12" is read as
        /// a signature, not a number. Non-hex text makes Convert.ToUInt32 throw FormatException.
        /// </summary>
        UInt32 MakeUInt32(string param)
        {
            param = param.ToUpper();
            if (param.Length == 4)
            {
                return FirmwareTables.StringToUInt32(param);
            }
            if (param.StartsWith("0X"))
            {
                param = param.Substring(2);
            }
            return Convert.ToUInt32(param, 16);
        }
        /// <summary>
        /// Maps pcieSize bytes from pciePhyBaseAddress through the driver wrapper and returns the
        /// wrapper's result. It stores the virtual base on success and 0 on failure.
        /// </summary>
        bool MapPcieAllRange()
        {
            UInt64 virtAddr = 0;
            bool ret = Wrapper.ZalmetraMonWrapper.MapPhysicalToVirtual(pciePhyBaseAddress, pcieSize, ref virtAddr);
            if (ret == true)
            {
                pcieVirBaseAddress = virtAddr;
                return ret;
            }
            pcieVirBaseAddress = 0;
            return ret;
        }
        /// <summary>
        /// pcieVirBaseAddress is cleared only when the wrapper reports success, so a failed unmap
        /// leaves it set.
        /// </summary>
        bool UnMapPcieAllRange()
        {
            bool ret = Wrapper.ZalmetraMonWrapper.UnMapPhysicalToVirtual(pcieVirBaseAddress, pcieSize);
            if (ret == true)
            {
                pcieVirBaseAddress = 0;
            }
            return ret;
        }
        /// <summary>
        /// Walks every function in the bus range through the mapped window and adds each one that
        /// answers, whatever its class. The reads dereference pcieVirBaseAddress directly, so a
        /// successful MapPcieAllRange covering busEnd must come first.
        /// </summary>
        public unsafe void SearchAllPCIeDevice(byte busStart, byte busEnd)
        {
            UInt64 logAddress;
            UInt64 phyAddress;

            // bus is an int so that busEnd = 255 still ends the loop; a byte counter would wrap to
            // 0.
            for (int bus = busStart; bus < busEnd + 1; bus++)
            {
                for (UInt64 dev = 0; dev < 32; dev++)
                {
                    for (UInt64 func = 0; func < 8; func++)
                    {
                        logAddress = pcieVirBaseAddress;
                        phyAddress = pciePhyBaseAddress;
                        UInt64 offset = 0;
                        UInt64 funcOffset = 0;
                        // Function index = func | dev<<3 | bus<<8, with one 4 KiB page each. Bus
                        // 2, device 3, function 1 gives 1 | 24 | 512 = 537, which is offset
                        // 0x219000 in both the virtual and the physical window.
                        funcOffset = func | (dev << 3) | ((UInt64)bus << 8);
                        logAddress = logAddress + funcOffset * 0x1000;
                        offset = phyAddress + funcOffset * 0x1000;

                        UInt16 nVID = 0;
                        UInt16 nDID = 0;
                        UInt32 nClass = 0;

                        string vid;
                        string did;
                        string classCode;

                        // Vendor id is read at +0 and device id at +2; shifting the dword at +8
                        // right by 8 keeps the 24-bit class code and drops the low byte.
                        nVID = *(UInt16*)logAddress;
                        nDID = *(UInt16*)(logAddress + 2);
                        nClass = (*(UInt32*)(logAddress + 0x8) & 0xFFFFFF00) >> 8;
                        vid = nVID.ToString("x4");
                        did = nDID.ToString("x4");
                        classCode = nClass.ToString("x6");

                        // 0xFFFF means no function answered, and 0x0000 is skipped too. Each
                        // device is given the physical address of its page, not the mapped one.
                        if (vid != "ffff")
                        {
                            if (vid == "0000")
                            {
                                continue;
                            }

                            lstDevice.Add(new NVMeDevice(offset, (byte)bus, (byte)dev, (byte)func));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same walk as SearchAllPCIeDevice, but it keeps only functions whose class code string
        /// matches. For example, a dword of 0x01080203 at +8 gives 0x010802, formatted as "010802".
        /// </summary>
        public unsafe void SearchNVMeDevice(byte busStart, byte busEnd)
        {
            UInt64 logAddress;
            UInt64 phyAddress;

            for (int bus = busStart; bus < busEnd + 1; bus++)
            {
                for (UInt64 dev = 0; dev < 32; dev++)
                {
                    for (UInt64 func = 0; func < 8; func++)
                    {
                        logAddress = pcieVirBaseAddress;
                        phyAddress = pciePhyBaseAddress;
                        UInt64 offset = 0;
                        UInt64 funcOffset = 0;
                        funcOffset = func | (dev << 3) | ((UInt64)bus << 8);
                        logAddress = logAddress + funcOffset * 0x1000;
                        offset = phyAddress + funcOffset * 0x1000;

                        UInt16 nVID = 0;
                        UInt16 nDID = 0;
                        UInt32 nClass = 0;

                        string vid;
                        string did;
                        string classCode;

                        nVID = *(UInt16*)logAddress;
                        nDID = *(UInt16*)(logAddress + 2);
                        nClass = (*(UInt32*)(logAddress + 0x8) & 0xFFFFFF00) >> 8;
                        vid = nVID.ToString("x4");
                        did = nDID.ToString("x4");
                        classCode = nClass.ToString("x6");

                        if (vid != "ffff")
                        {
                            //NVMe는 Class Code가 010802
                            if (classCode == "010802")
                            {
                                lstDevice.Add(new NVMeDevice(offset, (byte)bus, (byte)dev, (byte)func));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds two header lines and one row per lstDevice entry, with "* " marking
        /// nSelectedDevice. Each row is "Device N" followed by NVMeDevice.ToString.
        /// </summary>
        public string ToStringDeviceList() {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("  Device #    BDF        VID        DID");
            sb.AppendLine("  -------- --------- ---------- ----------");

            int index = 0;
            foreach (NVMeDevice dev in lstDevice)
            {
                if (nSelectedDevice == index)
                {
                    sb.Append("* ");
                }
                else
                {
                    sb.Append("  ");
                }
                sb.Append("Device " + index.ToString());
                sb.Append(dev.ToString() + "\n");
                index++;
            }

            return sb.ToString();
        }
    }
}
