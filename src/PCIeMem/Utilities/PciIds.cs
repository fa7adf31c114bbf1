/*
 * Builds an in-memory vendor and device name table from an embedded pci.ids-style resource, then
 * answers name lookups by hexadecimal id. The constructor reads lines until a sentinel vendor
 * line, skipping comments and blanks, and uses each line's tab count as its depth. Zero tabs
 * starts a vendor; one tab adds a device to the last vendor read. Both lookups scan this list
 * linearly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PCIeMem.Utilities
{
    public class PciIds
    {
        public List<PciVendor> lstPciIds = new List<PciVendor>();
        public PciIds()
        {
            var assembly = Assembly.GetExecutingAssembly();

            // Must match the manifest resource name exactly; GetManifestResourceStream returns
            // null for an unknown name.
            string resourceName = "NVMeConsole.pci.ids";

            using StreamReader sr = new StreamReader(assembly.GetManifestResourceStream(resourceName));
            // Only the exact sentinel line ends this loop, so the resource must contain it.
            while (true)
            {
                string strLine = sr.ReadLine();
                if (strLine == "ffff  Illegal Vendor ID")
                {
                    break;
                }
                if (strLine.StartsWith("#") == true)
                {
                    continue;
                }
                if (strLine.Length == 0)
                {
                    continue;
                }

                // The tab count is the nesting depth: "\tabcd  Name" counts 1 and becomes a
                // device.
                int number = 0;
                foreach (var ch in strLine)
                {
                    if (ch == '\t')
                    {
                        number++;
                    }
                }
                switch (number)
                {
                    case 0:
                        PciVendor pciVendor = new PciVendor();
                        pciVendor.id = strLine.Substring(0, 4);
                        // Lines hold a four-digit id, two spaces, then the name: "abcd  Example
                        // Name" gives id "abcd" and name "Example Name".
                        pciVendor.name = strLine.Substring(6);
                        pciVendor.devices = null;
                        lstPciIds.Add(pciVendor);
                        break;
                    case 1:
                        PciDevice pciDevice = new PciDevice();
                        // Dropping the leading tab lets the vendor offsets 0 and 6 apply
                        // unchanged.
                        strLine = strLine.Trim('\t');
                        pciDevice.id = strLine.Substring(0, 4);
                        pciDevice.name = strLine.Substring(6);
                        pciDevice.subDevices = null;
                        // Attaches to the most recently read vendor; a device line before any
                        // vendor makes Last throw.
                        var p = lstPciIds.Last();
                        if (p.devices == null)
                        {
                            p.devices = new List<PciDevice>();
                        }
                        p.devices.Add(pciDevice);
                        break;
                    // Lines with two or more tabs, the subsystem entries, are ignored.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Uppercases only the stored id, so vid must already be uppercase: stored "abcd" matches
        /// "ABCD" but not "abcd".
        /// </summary>
        public string GetVendorName(string vid)
        {
            foreach(PciVendor p in lstPciIds)
            {
                if (p.id.ToUpper() == vid)
                {
                    return p.name;
                }
            }
            return "unknown vendor";
        }

        /// <summary>
        /// Returns the first device match among matching vendors; an unknown vendor also yields
        /// "unknown device".
        /// </summary>
        public string GetDeviceName(string vid, string did)
        {
            foreach (PciVendor p in lstPciIds)
            {
                if (p.id.ToUpper() == vid)
                {
                    if (p.devices != null)
                    {
                        foreach (PciDevice d in p.devices)
                        {
                            if (d.id.ToUpper() == did)
                            {
                                return d.name;
                            }
                        }
                    }
                }
            }
            return "unknown device";
        }
    }
    public class PciVendor
    {
        public string id { get; set; }
        public string name { get; set; }
        public List<PciDevice> devices { get; set; }
    }
    public class PciDevice
    {
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// The parser leaves this null.
        /// </summary>
        public List<PciSubDevice> subDevices { get; set; }
    }
    public class PciSubDevice
    {
        public string vid { get; set; }
        public string did { get; set; }
        public string name { get; set; }
    }
}
