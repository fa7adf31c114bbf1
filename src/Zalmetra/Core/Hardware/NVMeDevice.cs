/*
 * Wraps one PCIe NVMe controller found by bus, device and function. It maps the controller's
 * config space and register BAR into virtual memory, builds the register, doorbell and
 * admin-queue-watcher objects, and mirrors the controller's queues in two concurrent dictionaries
 * keyed by queue id. A 100 ms timer reads CSTS and the admin queue registers, updates deviceStatus
 * and raises enable/disable events; their handlers rebuild the admin queue pair and start or stop
 * its workers. Create/delete I/O queue commands seen by the watcher are mirrored by replacing the
 * queue and doorbell for that id. When the bound driver is named "ZalmetraNVMePin Device", the
 * class runs its own launchers and consumers; for any other driver it only watches the admin
 * queue.
 */
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using NVMeCraft.DataStructure;
using NVMeCraft.Hardware;
using static NVMeCraft.DataStructure.SQE;
using static NVMeCraft.Hardware.ControllerRegs;
using System.Linq;
using static NVMeCraft.Utilities.SystemManagement;
using PCIeMem.Utilities;
using NVMeCraft.AdminQueue;
using static NVMeCraft.DataStructure.CQE;
using Zalmetra.Core.Wrapper;
using Zalmetra.Core.Utilities;
using NVMeCraft.Utilities;
using static Zalmetra.Core.Utilities.Utils;

namespace Zalmetra.Core.Hardware
{
    public class NVMeDevice : IDisposable
    {
        /// <summary>
        /// Created only by AllocNVMeDeviceResources, and only for the Zalmetra driver, so it stays
        /// null for other drivers.
        /// </summary>
        public MemoryPool memoryPool = null;
        public CommandHistory commandHistory = null;
        public bool selected = false;
        public bool IsZalmetraDevice = false;
        /// <summary>
        /// Drives the status polling in timNVMeDevice_Elapsed every 100 ms. The UpdateDeviceStatus
        /// setter turns it on and off, and so does the handler itself.
        /// </summary>
        private global::System.Timers.Timer timNVMeDevice;
        public event DeviceStatusChangedHandler EvtDeviceStatusChanged;
        public event DeviceStatusChangedHandler EvtNVMeDeviceStatusChanged;
        public event DeviceStatusForMainWindowHandler EvtDeviceStatusForMainWindow;
        public event Acmd_CreateIoSubmQIssuedHandler EvtCreateIoSubmQIssued;
        public event Acmd_DeleteIoSubmQIssuedHandler EvtDeleteIoSubmQIssued;
        public event Acmd_CreateIoCompQIssuedHandler EvtCreateIoCompQIssued;
        public event Acmd_DeleteIoCompQIssuedHandler EvtDeleteIoCompQIssued;
        public event Acmd_CommandCompletionHandler EvtAdminCommandCompletion;
        public event Iocmd_CommandCompletionHandler EvtIoCommandCompletion;
        public event HWAccessEventHandler EvtHwAccess;
        public List<PermanentMem> lstPMem = new List<PermanentMem>();
        public DeviceStatus deviceStatus = new DeviceStatus();
        /// <summary>
        /// Each Phy/Log pair holds a physical address and the virtual address MapPhysicalToVirtual
        /// mapped it to. A Log value of zero means that region is not mapped.
        /// </summary>
        public ulong PciBaseAddressPhy = 0;
        public ulong PciBaseAddressLog = 0;
        public ulong CtrlBaseAddressPhy = 0;
        public ulong CtrlBaseAddressLog = 0;
        public int CtrlRegBlockSize = 0;
        /// <summary>
        /// Filled by SetupCMB; CmbBaseAddressLog stays zero until it succeeds, which makes
        /// ReadCMB32 and WriteCMB32 do nothing.
        /// </summary>
        public ulong CmbBaseAddressPhy = 0;
        public ulong CmbBaseAddressLog = 0;
        public int CmbBlockSize = 0;
        /// <summary>
        /// Filled by SetupPMR; PmrBlockSize is a long because the size unit can be gigabytes.
        /// </summary>
        public ulong PmrBaseAddressPhy = 0;
        public ulong PmrBaseAddressLog = 0;
        public long PmrBlockSize = 0;
        /// <summary>
        /// Key 0 is the admin queue, built by RebuildAdminQueuePair; every other key comes from the
        /// Create I/O queue handlers and is removed by the Delete handlers.
        /// </summary>
        public ConcurrentDictionary<int, SubmissionQueue> SubmissionQueues = new ConcurrentDictionary<int, SubmissionQueue>();
        public ConcurrentDictionary<int, CompletionQueue> CompletionQueues = new ConcurrentDictionary<int, CompletionQueue>();
        public QueueMemChunk DataMemPool = null;
        public byte bus;
        public byte device;
        public byte function;
        public string diskDeviceId = null;
        public string deviceInstancePath = null;
        public string driverName = null;
        public string driverStatus = null;
        public bool hasGpt = false;
        public SystemBusRegs systemBusRegs;
        public ControllerRegs controllerRegs;
        public Doorbells doorbells;
        public HwAccess hwAccess;
        private string _strVendorName = "";
        private string _strDeviceName = "";
        public Serilog.Core.Logger logger = null;
        private uint statusForMainWindow = 0;

        /// <summary>
        /// Static, so one lock is shared by every NVMeDevice instance; it only guards _enabled.
        /// </summary>
        private static readonly object lockObject = new object();
        public bool _statusDeviceEnable = false;
        public bool _statusNVMeEnable = false;
        public bool _statusNVMeReady = false;
        public bool _statusAdminQReady = false;
        public bool _statusAdminQStarted = false;

        /// <summary>
        /// Only slot 0 is written in this class, by RebuildAdminQueuePair, which sets the admin
        /// doorbells here.
        /// </summary>
        public Doorbell[] SQyTDBL = new Doorbell[9];
        public Doorbell[] CQyHDBL = new Doorbell[9];
        public SystemBusRegs SysRegs;
        public ControllerRegs CtrlRegs;
        private object lockAdminSubmit = new object();
        private const int maxQCount = 9;
        public AdminQueueWatcher adminQueueWatcher;
        private  bool _UpdateDeviceStatus = true;

        /// <summary>
        /// Bit flags read by the four status properties: 0x01 device, 0x02 controller enabled, 0x04
        /// controller ready, 0x08 admin queue ready.
        /// </summary>
        private  uint _nvmeStatus = 0;
        public unsafe NVMeDevice(ulong phyAddr, byte b, byte d, byte f)
        {
            bus = b;
            device = d;
            function = f;
            PciBaseAddressPhy = phyAddr;
            // Maps a 4096-byte window of config space. If this fails the constructor returns at
            // once, and controllerRegs, doorbells, the timer and the logger all stay null.
            if (ZalmetraMonWrapper.MapPhysicalToVirtual(PciBaseAddressPhy, 4096, ref PciBaseAddressLog) == false)
                return;

            // The 32-bit values at config offsets 0x10 and 0x14 form one 64-bit memory BAR. The
            // low four bits of the low half are type flags and are masked off. For example, a high
            // half of 0x1 and a low half of 0xFE00000C give 0x1_FE000000.
            ulong bar1 = *((uint*)(PciBaseAddressLog + 0x14));
            ulong lowBar = *((uint*)(PciBaseAddressLog + 0x10));
            CtrlBaseAddressPhy = (bar1 << 32) + ((uint)(lowBar) & 0xFFFFFFF0);
                      
            // Has to run before the register block is mapped, because it briefly writes to the BAR
            // to probe its size.
            CtrlRegBlockSize = GetControllerRegSize();
            if (ZalmetraMonWrapper.MapPhysicalToVirtual(CtrlBaseAddressPhy, (ulong)CtrlRegBlockSize, ref CtrlBaseAddressLog) == false)
                return;

            hwAccess = new HwAccess(this);

            systemBusRegs = new SystemBusRegs(this, PciBaseAddressPhy, PciBaseAddressLog, 4096);
            controllerRegs = new ControllerRegs(this, CtrlBaseAddressPhy, CtrlBaseAddressLog, CtrlRegBlockSize);
            SysRegs = systemBusRegs;
            CtrlRegs = controllerRegs;
            // IDs are formatted as four uppercase hex digits to match the keys used for the PciIds
            // name lookup.
            string vid = string.Format("{0:X4}", systemBusRegs.ID.VID);
            string did = string.Format("{0:X4}", systemBusRegs.ID.DID);
            var ids = new PciIds();
            _strVendorName = ids.GetVendorName(vid);
            _strDeviceName = ids.GetDeviceName(vid, did);

            doorbells = new Doorbells(this);
            
            // The four watcher events keep SubmissionQueues, CompletionQueues and the doorbell
            // lists in step with the create/delete queue commands the host issues.
            adminQueueWatcher = new AdminQueueWatcher(this);
            adminQueueWatcher.EvtAcmd_CreateIoSubmQ += IoSubmissionQCreated;
            adminQueueWatcher.EvtAcmd_CreateIoCompQ += IoCompletionQCreated;
            adminQueueWatcher.EvtAcmd_DeleteIoSubmQ += IoSubmissionQDeleted;
            adminQueueWatcher.EvtAcmd_DeleteIoCompQ += IoCompletionQDeleted;
            // Must run before IsZalmetraNVMeDevice, which reads the driverName set here.
            MarkPrimaryDiskAndDriverName();
            IsZalmetraNVMeDevice();
            // Device loss and controller loss both lead to the same handler, ControllerDisabled.
            EvtDeviceDisabled += ControllerDisabled;
            EvtControllerDisabled += ControllerDisabled;
            EvtControllerEnabled += ControllerEnabled;

            timNVMeDevice = new global::System.Timers.Timer();
            timNVMeDevice.Interval = 100;
            timNVMeDevice.Elapsed += timNVMeDevice_Elapsed;
            timNVMeDevice.Enabled = true;

            // Writes to a path relative to the working directory and starts a new file each day.
            logger = new LoggerConfiguration()
         .WriteTo.File($@".\LogOutput\GuiLog.txt", rollingInterval: RollingInterval.Day,
         outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
         .CreateLogger();

            deviceStatus.Logging = true;
            deviceStatus.CommandHistory = true;
        }

        // This event signal NVMe device is disabled
        public delegate void NVMeDeviceHandler(NVMeDevice dev);
        public event NVMeDeviceHandler EvtDeviceDisabled;
        public event NVMeDeviceHandler EvtDeviceEnabled;
        public event NVMeDeviceHandler EvtControllerDisabled;
        public event NVMeDeviceHandler EvtControllerEnabled;

    

        /// <summary>
        /// Only for the Zalmetra driver does it create the memory pool and command history and
        /// publish the pool status. In every case it turns status polling back on.
        /// </summary>
        public void AllocNVMeDeviceResources()
        {
            if (IsZalmetraNVMeDevice())
            {
                
                memoryPool= new MemoryPool();
                commandHistory = new CommandHistory();
                deviceStatus.DataBufferStatus = memoryPool.Status;
                
            }
            UpdateDeviceStatus = true;
        }

        /// <summary>
        /// Raises EvtControllerDisabled. The constructor wired that event to ControllerDisabled, so
        /// this stops the admin workers and clears CtrlStatus.
        /// </summary>
        public void Disabled()
        {
            if (EvtControllerDisabled != null)
                EvtControllerDisabled(this);
        }
        public void FreeNVMeDeviceResources()
        {
            // Polling is stopped first, so the timer handler cannot run while the pool is being
            // freed.
            UpdateDeviceStatus = false;
            if (IsZalmetraNVMeDevice())
            {
                if(memoryPool!=null)
                    memoryPool.Free();
            }
        }
        /// <summary>
        /// Sizes BAR0 the usual PCI way: write all ones, read back, clear the four flag bits and
        /// take the two's complement. For example, a read of 0xFFFFC004 masks to 0xFFFFC000, ~
        /// gives 0x3FFF and adding 1 gives 0x4000, which is 16 KiB. Only the low BAR dword is
        /// probed.
        /// </summary>
        public unsafe int GetControllerRegSize()
        {
            uint bak = *((uint*)(PciBaseAddressLog + 0x10));
            uint lowBar1 = *((uint*)(PciBaseAddressLog + 0x14));
            *((uint*)(PciBaseAddressLog + 0x10)) = 0xFFFFFFFF;
            uint x = *((uint*)(PciBaseAddressLog + 0x10));
            uint addrMask = x & 0xFFFFFFF0;
            uint regAddrRange = ~addrMask + 1;
            *((uint*)(PciBaseAddressLog + 0x10)) = bak;
            return (int)regAddrRange;
        }

        public bool UpdateDeviceStatus
        {
            get { return _UpdateDeviceStatus; }
            // The flag is copied straight into the timer's Enabled, so setting it false stops
            // polling before the next tick.
            set
            {
                _UpdateDeviceStatus = value;
                if (_UpdateDeviceStatus == false)
                {
                    timNVMeDevice.Enabled = false;
                }
                else
                {
                    timNVMeDevice.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Looks up this device in the list of NVMe devices the system reports and copies its
        /// driver name, instance path and status. It then finds the disk whose parent PnP id
        /// matches. A match needs the hardware id string to be contained in the entry, and
        /// Utils.findSum to give equal values for the two location strings. Only the first match is
        /// used. If nothing matches, driverName stays null, and IsZalmetraNVMeDevice then reports
        /// false.
        /// </summary>
        public void MarkPrimaryDiskAndDriverName()
        {
            List<DEVICE_INFO> lstNvmeDevice;
            // 検出されたシステムディスクのDevice IDを取得する

            string SystemDrive = GetSystemDrive();
            lstNvmeDevice = Find();

            string strLocationInfo = "";
            string vid = string.Format("{0:X4}", systemBusRegs.ID.VID);
            string did = string.Format("{0:X4}", systemBusRegs.ID.DID);
            // For example, VID "ABCD" and DID "0001" give "PCI\VEN_ABCD&DEV_0001". A Contains test
            // is used, so longer ids carrying subsystem or revision suffixes still match.
            string hardwareId = @"PCI\VEN_" + vid + "&DEV_" + did;

            strLocationInfo = "PCI bus " + bus.ToString() + ", device " + device.ToString() + ", function " + function.ToString();
            List<Device> lstDev = GetAllDrive();
            // DatasとSystem Controlで見つかったNVMe Deviceを比較する
            foreach (DEVICE_INFO info in lstNvmeDevice)
            {
                if (info.hardwareId.Contains(hardwareId) && Utils.findSum(info.locationInfomation) == Utils.findSum(strLocationInfo))
                {
                    strLocationInfo = info.locationInfomation;
                    driverName = info.name;
                    deviceInstancePath = info.deviceInstancePath;
                    driverStatus = info.status.ToString();
                    #region Check Primary Drive
                    
                    foreach (var dev in lstDev)
                    {
                        // Only the disk id is upper-cased, so this matches only when the stored
                        // instance path is already upper case.
                        if (deviceInstancePath == dev.ParentPnpDeviceId.ToUpper())
                        {
                            diskDeviceId = dev.DeviceId;
                            break;
                        }
                    }
                    
                    // hasGpt is set only when the instance path matches the string GetSystemDrive
                    // returned, compared without regard to case.
                    if (info.deviceInstancePath.ToUpper() == SystemDrive.ToUpper())
                    {
                        hasGpt = true;
                    }
                    break;
                    #endregion
                }
            }
        }
        

        public void InitScriptInterface()
        {

        }

        public string VenorName
        {
            get
            {
                return _strVendorName;
            }
        }

        public string DeviceName
        {
            get
            {
                return _strDeviceName;
            }
        }

        /// <summary>
        /// すでにLallaNVMeDeviceが作られているかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsZalmetraNVMeDevice()
        {
            // Recomputes IsZalmetraDevice on every call from driverName. Only the exact string
            // below gives true; null, empty or any other name gives false, because the second
            // if/else always overrides the first check.
            if (driverName == "")
            {
                IsZalmetraDevice = false;
            }
            if (driverName == "ZalmetraNVMePin Device")
            {
                IsZalmetraDevice = true;
            }
            else
            {
                IsZalmetraDevice = false;
            }
            return IsZalmetraDevice;
        }


        /// <summary>
        /// Disables the controller and programs the admin queue sizes, which are zero-based (32
        /// entries are written as 31). It allocates the ASQ at 64 bytes per entry and the ACQ at 16
        /// bytes per entry and writes their physical addresses shifted right by 12 into the base
        /// fields. It then rebuilds CC and sets EN. The loop waits on CSTS.RDY with no timeout.
        /// </summary>
        public void ControllerLevelReset(int asqeCount, int acqeCount)
        {
            //コントローラをディセーブルする
            controllerRegs.CC.EN = 0;
            Delay(DEFINE.NVME_CONTROLLER_ENABLE_DELAY_100);

            //Admin Queue Attribute
            controllerRegs.AQA.ASQS = (uint)(asqeCount - 1);
            controllerRegs.AQA.ACQS = (uint)(acqeCount - 1);
            //コマンド発行のためのAdmin SQ のエントリ数は最大4096、DWORDアラインメントされていes）ければならない
            (ulong phyAddr, ulong virtAddr) = MemoryManager.AllocPermanentMemory(BDFString(), asqeCount * 64, "Admin SQ");
            controllerRegs.ASQ.ASQB = phyAddr >> 12;

            // Admin CQ の管理領域の確保
            //コマンド発行のためのAdmin CQ のエントリ数は最大4096、DWORDアラインメントされていなければならない
            (ulong phyAddr1, ulong virtAddr1) = MemoryManager.AllocPermanentMemory(BDFString(), acqeCount * 16, "Admin CQ");
            controllerRegs.ACQ.ACQB = phyAddr1 >> 12;

            // CC is cleared first, so the entry sizes written next start from zero. They are
            // powers of two: 2^4 = 16-byte CQ entries and 2^6 = 64-byte SQ entries. MPS 0 selects
            // 4 KiB pages. EN is set last so the controller starts with the final configuration.
            controllerRegs.CC.val = 0;
            controllerRegs.CC.IOCQES = 4;
            controllerRegs.CC.IOSQES = 6;
            controllerRegs.CC.SHN = 0;
            controllerRegs.CC.AMS = 0;
            controllerRegs.CC.MPS = 0;

            // コントローラを開始する
            controllerRegs.CC.EN = 1;
            while (controllerRegs.CSTS.RDY != 1)
            {
                Delay(DEFINE.CONTROLLER_RESET_DELAY_10);
            }
        }
        
        /// <summary>
        /// asqSize and acqSize are zero-based, so asqSize 31 gives 32 entries × 64 = 2048 bytes.
        /// Both waits poll deviceStatus.CtrlStatus, which only the status timer changes, so polling
        /// must be on. Each wait gives up after CAP.TO × 500 ms (TO = 20 allows 10 s) and then
        /// returns without any error.
        /// </summary>
        public void SetupNVMeDevice(int asqSize, int acqSize, int numOfIoq, int ioqSize)
        { 
            int acqSizeInByte = (acqSize + 1) * 16;
            int asqSizeInByte = (asqSize + 1) * 64;
           
            ulong disableTime =  controllerRegs.CAP.TO;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            controllerRegs.CC.EN = 0;
            //waiting disabled
            while (true)
            {
                if (deviceStatus.CtrlStatus != true)
                {
                    sw.Stop();
                    break;
                }
                else
                {
                    // CAP.TO counts in 500 ms units, which is why it is multiplied by 500 to get
                    // milliseconds.
                    if (sw.ElapsedMilliseconds > (long)(disableTime * 500))
                    {
                        sw.Stop();
                        return;
                    }
                }
                Utils.Wait(DEFINE.CONTROLLER_ENABLED_CHECK_INTERVAL_5);
            }

            Utils.Wait(20);
            controllerRegs.CC.IOSQES = 6;
            controllerRegs.CC.IOCQES = 4;
            controllerRegs.AQA.ACQS = (uint)acqSize;
            controllerRegs.AQA.ASQS = (uint)asqSize;
            (ulong phyAddrASQ, ulong virAddrASQ) = MemoryManager.AllocPermanentMemory(BDFString(), asqSizeInByte, "ASQ");
            controllerRegs.ASQ.ASQB = phyAddrASQ >> 12;
            (ulong phyAddrACQ, ulong virAddrACQ) = MemoryManager.AllocPermanentMemory(BDFString(), acqSizeInByte, "ACQ");
            controllerRegs.ACQ.ACQB = phyAddrACQ >> 12;
            Utils.Wait(DEFINE.NVME_CONTROLLER_ENABLE_DELAY_100);
            //enable controller
            controllerRegs.CC.EN = 1;
            
            // wait for controller enabling
            sw.Restart();
            while (true)
            {
                if (deviceStatus.CtrlStatus == true)
                {
                    sw.Stop();
                    break;
                }
                else
                {
                    if (sw.ElapsedMilliseconds > (long)(disableTime * 500))
                    {
                        sw.Stop();
                        return;
                    }
                }
                Utils.Wait(DEFINE.CONTROLLER_ENABLED_CHECK_INTERVAL_5);
            }
            // create IO submission queues
            Utils.Wait(20);
            // Depends on queue 0 having been rebuilt by ControllerEnabled through the timer once
            // RDY rose. The 20 ms wait above gives that time to happen.
            SubmissionQueue sq = null;
            SubmissionQueues.TryGetValue(0, out sq);
            AdminCommandLauncher cmdLauncher = sq.cmdLauncher as AdminCommandLauncher;
            cmdLauncher.SetFeature_NumberOfQueues(numOfIoq, numOfIoq);
            // Completion queues are all created before submission queues, because each submission
            // queue names an existing completion queue. With numOfIoq = 4 the loops create ids 1
            // through 5.
            for (int i = 0; i < numOfIoq + 1; i++)
            {
                cmdLauncher.CreateIoCompletionQueue_05h(i + 1, ioqSize);
            }
            for (int i = 0; i < numOfIoq + 1; i++)
            {
                cmdLauncher.CreateIoSubmissionQueue_01h(i + 1, ioqSize);
            }
        }

        /// <summary>
        /// デバイスのCMBを準備をする
        /// </summary>
        public bool SetupCMB()
        {
            // Returns false while CMBMSC.CMSE is clear. The base comes from CMBMSC with its low 12
            // bits masked off, and the size is taken from CMBSZ.sz as a byte count.
            if (controllerRegs.CMBMSC.CMSE == 0)
                return false;

            CmbBaseAddressPhy = (controllerRegs.CMBMSC.val & 0xFFFFFFFFFFFFF000);
           
            CmbBlockSize = (int)controllerRegs.CMBSZ.sz;

            return ZalmetraMonWrapper.MapPhysicalToVirtual(CmbBaseAddressPhy, (ulong)CmbBlockSize, ref CmbBaseAddressLog);
        }
        /// <summary>
        /// Returns 0 while the CMB is unmapped. The caller must keep offset + 4 within
        /// CmbBlockSize.
        /// </summary>
        public unsafe uint ReadCMB32(int offset)
        {
            if (CmbBaseAddressLog == 0)
                return 0;
            return *((uint*)(CmbBaseAddressLog + ((ulong)offset)));
        }
        /// <summary>
        /// Silently does nothing while the CMB is unmapped. Offsets follow the same rule as
        /// ReadCMB32.
        /// </summary>
        public unsafe void WriteCMB32(int offset, uint value)
        {
            if (CmbBaseAddressLog == 0)
                return;
            *((uint*)(CmbBaseAddressLog + ((ulong)offset))) = value;
        }
        /// <summary>
        /// Needs the enable bit, a nonzero PMRMSC and a nonzero PMRWBZ. PMRSZU picks the unit: 0
        /// bytes, 1 KiB, 2 MiB, 3 GiB. For example, PMRWBZ 8 with PMRSZU 2 gives 8 × 1,048,576 =
        /// 8,388,608 bytes. Any other unit leaves k at 0, so the size becomes 0.
        /// </summary>
        public bool SetupPMR()
        {
            if (controllerRegs.PMRMSC.CMSE == 0)
                return false;
            if (controllerRegs.PMRMSC.val == 0)
                return false;
            if (controllerRegs.PMREBS.PMRWBZ == 0)
                return false;
            PmrBaseAddressPhy = (controllerRegs.PMRMSC.val & 0xFFFFFFFFFFFFF000);
            
            int k = 0;
            if (controllerRegs.PMREBS.PMRSZU == 0)
            {
                k = 1; //B
            }
            if (controllerRegs.PMREBS.PMRSZU == 1)
            {
                k = 1024;//KB
            }
            if (controllerRegs.PMREBS.PMRSZU == 2)
            {
                k = 1024*1024;//MB
            }
            if (controllerRegs.PMREBS.PMRSZU == 3)
            {
                k = 1024 * 1024*1024;//GB
            }
            // PMRWBZ is cast to long before the multiply, so GiB sizes do not overflow int; k
            // alone tops out at 2^30, which still fits.
            PmrBlockSize = (long)(controllerRegs.PMREBS.PMRWBZ) * k;
            return ZalmetraMonWrapper.MapPhysicalToVirtual(PmrBaseAddressPhy, (ulong)PmrBlockSize, ref PmrBaseAddressLog);
        }
        /// <summary>
        /// Returns 0 while the PMR is unmapped; the caller keeps offset + 4 within PmrBlockSize.
        /// </summary>
        public unsafe uint ReadPMR32(int offset)
        {
            if (PmrBaseAddressLog == 0)
                return 0;
            return *((uint*)(PmrBaseAddressLog + ((ulong)offset)));
        }
        public unsafe void WritePMR32(int offset, uint value)
        {
            if (PmrBaseAddressLog == 0)
                return;
            if (PmrBaseAddressLog != 0)
                *((uint*)(PmrBaseAddressLog + ((ulong)offset))) = value;
        }

        /// <summary>
        /// GotoPowerOnState
        /// </summary>
        private void GotoPowerOnState()
        {
            // Clears the same four PCI enables that SetPCIRegisters sets and PCIeReady checks:
            // interrupt disable, bus master, memory space and MSI-X enable.
            systemBusRegs.CMD.ID = 0;
            systemBusRegs.CMD.BME = 0;
            systemBusRegs.CMD.MSE = 0;
            systemBusRegs.MSIXCAP.MXC.MXE = 0;
        }

        private void SetPCIRegisters()
        {
            // Sets all four bits that PCIeReady requires; calling GotoPowerOnState clears them
            // again.
            systemBusRegs.CMD.ID = 1;
            systemBusRegs.CMD.BME = 1;
            systemBusRegs.CMD.MSE = 1;
            systemBusRegs.MSIXCAP.MXC.MXE = 1;
        }




        /// <summary>
        /// ポーリングにより、コマンドの完了を確認する
        /// </summary>
        /// <param name="qid"></param>
        /// <returns></returns>
        public ErrorCode PollCommandsCompletion(int qid)
        {
            return ErrorCode.NVME_SUCCESS;
        }

        public ErrorCode DoOneCmdSynchronous()
        {
            // Each lookup gives null when the admin queue or its doorbell does not exist yet.
            SubmissionQueue sq = null;
            CompletionQueue cq = null;
            SubmissionQueues.TryGetValue(0, out sq);
            CompletionQueues.TryGetValue(0, out cq);
            // Doorbells are found by QId, not by list index, because the lists are rebuilt in
            // whatever order queues get created.
            Doorbell lastSqDBL = doorbells.SQDoorbells.Find(db => db.QId == 0);
            Doorbell lastCqDBL = doorbells.CQDoorbells.Find(db => db.QId == 0);
            //controller 未起動
            if (sq == null || cq == null || lastSqDBL == null || lastCqDBL == null)
            {
                Console.WriteLine("q,db is null!");
                return ErrorCode.NVME_INVALID_QID;
            }
            return ErrorCode.NVME_SUCCESS;
        }

        /// <summary>
        /// Uses the current SQ tail doorbell value both as the slot and as the command id. The CQ
        /// entry at that slot is cleared before the SQE is written, and then the tail is advanced
        /// with wrap, so with QSize 32 slot 31 goes back to 0. It then busy-waits up to 300 ms for
        /// a CQ entry whose CID matches. The head doorbell is written only on a match; after a
        /// timeout the head doorbell is left unchanged.
        /// </summary>
        private void IssueIoCommand(int qid,Ctrl_AdminSQE adminSqe)
        {
            int sid, cid;
            sid = (int)doorbells.SQDoorbells[qid].Value;
            cid = (int)doorbells.SQDoorbells[qid].Value;

            CompletionQueues[qid].QueueEntries[cid].Clear();
            if (cid == 0)
            {
                // Clear leaves CID 0, which would look like a completed command 0, so slot 0 gets
                // 0xFFFF instead, a value no slot index here can reach.
                CompletionQueues[qid].QueueEntries[cid].CID = 0xFFFF;
            }
            adminSqe.CID = (uint)sid;
            // write sqe to sq memory
            SubmissionQueues[qid].QueueEntries[sid].ustream.Seek(0, global::System.IO.SeekOrigin.Begin);
            SubmissionQueues[qid].QueueEntries[sid].ustream.Write(adminSqe.sqeArray, 0, 64);
            //update sqeTail of Doorbell
            if (sid == SubmissionQueues[qid].QSize - 1)
            {
                doorbells.SQDoorbells[qid].Value = 0;
            }
            else
                doorbells.SQDoorbells[qid].Value = doorbells.SQDoorbells[qid].Value + 1;
            //waiting

            Stopwatch sw = new Stopwatch();
            sw.Start();

            while (true)
            {
                if (CompletionQueues[qid].QueueEntries[cid].CID == adminSqe.CID)
                {
                    //update  cqHeadDoorbell
                    if (cid == CompletionQueues[qid].QSize - 1)
                    {
                        doorbells.CQDoorbells[qid].Value = 0;
                    }
                    else
                    {
                        doorbells.CQDoorbells[qid].Value = (uint)(cid + 1);
                    }
                    sw.Stop();
                    return;
                }
                if (sw.ElapsedMilliseconds > 300)
                {
                    break;
                }
            }
            sw.Stop();
        }

        /// <summary>
        /// Passes only the SQE to subscribers; the opcode is not forwarded.
        /// </summary>
        public void AdminCommandCompletion(EnumAdminCdw0Opcode opc, SQE sqe)
        {
            if (EvtAdminCommandCompletion != null)
            {
                EvtAdminCommandCompletion(sqe);
            }
        }
        public void IoCommandCompletion(EnumIoOpcode opc, SQE sqe)
        {
            if (EvtIoCommandCompletion != null)
            {
                EvtIoCommandCompletion(sqe);
            }
        }
        public delegate void HWAccessEventHandler(NVMeDevice dev,string msg);
        /// <summary>
        /// Sends hardware-access log text to EvtHwAccess subscribers; nothing happens if there are
        /// none.
        /// </summary>
        public void LogOutput(string msg)
        {
            if(EvtHwAccess!=null)
                EvtHwAccess(this,msg);
        }
        /// <summary>
        /// Decodes the create-SQ command from its admin queue slot. CDW10_QSIZE is zero-based, so
        /// the queue and doorbell get qSize + 1 entries. Any doorbell and queue that already exist
        /// for this id are torn down first. The old doorbell gets 10 ms after StopDoorbell before
        /// it is removed. The new tail doorbell sits at 0x1000 + 2·qid·(4 &lt;&lt; DSTRD); with
        /// DSTRD 0 and qid 3 that is 0x1018.
        /// </summary>
        public void IoSubmissionQCreated(EnumAdminCdw0Opcode opc, SQE sqe)
        {
            AdminSqe_CreateIoSubmissionQueue asqe= new AdminSqe_CreateIoSubmissionQueue(this,0,sqe.Slot,sqe.baseAddressLog);
            int qId = (int)(asqe.CDW10_QID);
            ulong qBaseAddr = asqe.PRP1;
            int qSize = (int)(asqe.CDW10_QSIZE);
            int cqId = (int)asqe.CDW11_CQID;

            Doorbell sqDBL = doorbells.SQDoorbells.Find(r => r.QId == qId);
            if (sqDBL != null)
            {
                sqDBL.StopDoorbell();
                Utils.Wait(10);
                doorbells.SQDoorbells.Remove(sqDBL);
            }

            SubmissionQueue oldQ = null;
            SubmissionQueues.TryRemove(qId, out oldQ);
            if (oldQ != null)
            {
                for (int j = 0; j < oldQ.QSize; j++)
                {
                    SQE sEntry = null;
                    oldQ.QueueEntries.TryRemove(j, out sEntry);
                }
                oldQ.ReleaseQueue();
            }
            int dstrd = (int)controllerRegs.CAP.DSTRD;

            int offset1 = 0x1000 + 2 * qId * (4 << dstrd);
            ulong tailDBaddr = controllerRegs.baseAddressLog + (ulong)offset1;
            Doorbell sqto = new Doorbell(this, "sq", tailDBaddr, qId, qSize + 1);
            doorbells.AddSqDoorbell(sqto);
            SubmissionQueue squ = new SubmissionQueue(this, qId, qBaseAddr, qSize + 1, cqId);
            SubmissionQueues.TryAdd(qId, squ);

            if (IsZalmetraNVMeDevice())
            {
                // Only the Zalmetra driver has its own command launcher. For other drivers the
                // queue is just a mirror and nothing is started.
                squ.cmdLauncher.Start();
            }
            if (EvtCreateIoSubmQIssued != null)
            {
                EvtCreateIoSubmQIssued(asqe);
            }
        }
       

        /// <summary>
        /// Mirrors create-CQ the same way as IoSubmissionQCreated, but it also stops the old
        /// queue's completion consumer and gives it 5 ms before disposing it. The head doorbell is
        /// at 0x1000 + (2·qid + 1)·(4 &lt;&lt; DSTRD); with DSTRD 0 and qid 3 that is 0x101C, just
        /// after the SQ tail doorbell for the same id.
        /// </summary>
        public void IoCompletionQCreated(EnumAdminCdw0Opcode opc, SQE sqe)
        {
            AdminSqe_CreateIoCompletionQueue asqe = new AdminSqe_CreateIoCompletionQueue(this, 0, sqe.Slot, sqe.baseAddressLog);
            int qId = (int)(asqe.CDW10_QID);
            ulong qBaseAddr = asqe.PRP1;
            int qSize = (int)(asqe.CDW10_QSIZE);
            Doorbell cqDBL = doorbells.CQDoorbells.Find(b => b.QId == qId);
            if (cqDBL != null)
            {
                cqDBL.StopDoorbell();
                Utils.Wait(10);
                doorbells.CQDoorbells.Remove(cqDBL);
            }
            // remove all cqeQEntries
            CompletionQueue oldQ = null;
            CompletionQueues.TryRemove(qId, out oldQ);

            if (oldQ != null)
            {
                if(oldQ.completionConcumer!=null)
                {
                    oldQ.completionConcumer.Stop();
                    Utils.Wait(5);
                    oldQ.completionConcumer.Dispose();
                }
               
                for (int j = 0; j < oldQ.QSize; j++)
                {
                    CQE cEntry = null;
                    oldQ.QueueEntries.TryRemove(j, out cEntry);
                }
                oldQ.ReleaseQueue();

            }
            int dstrd = (int)controllerRegs.CAP.DSTRD;
            int offset2 = 0x1000 + (2 * qId + 1) * (4 << dstrd);
            ulong headDBaddr = controllerRegs.baseAddressLog + (ulong)offset2;
            Doorbell cqdb = new Doorbell(this, "cq", headDBaddr, qId, qSize + 1);
            doorbells.AddCqDoorbell(cqdb);
            CompletionQueue cqu = new CompletionQueue(this, qId, qBaseAddr, qSize + 1);
            CompletionQueues.TryAdd(qId, cqu);

            if (IsZalmetraNVMeDevice())
            {
                cqu.completionConcumer.Start();
            }
            if (EvtCreateIoCompQIssued != null)
            {
                EvtCreateIoCompQIssued(asqe);
            }
        }
        /// <summary>
        /// Queue id 0 is the admin queue and is left alone. SingleOrDefault throws if two doorbells
        /// share the id. The event is raised even when no mirrored queue existed.
        /// </summary>
        public void IoSubmissionQDeleted(EnumAdminCdw0Opcode opc, SQE sqe)
        {
            AdminSqe_DeleteIoSubmissionQueue asqe = new AdminSqe_DeleteIoSubmissionQueue(this, 0, sqe.Slot, sqe.baseAddressLog);

            int qIdToDelete = (int)(asqe.CDW10_QID);
            if (qIdToDelete == 0)
                return;

            var sqDB = doorbells.SQDoorbells.SingleOrDefault(r => r.QId == qIdToDelete);
            if (sqDB != null)
            {
                sqDB.StopDoorbell();
                doorbells.SQDoorbells.Remove(sqDB);
            }

            SubmissionQueue olsQ = null;
            if (SubmissionQueues.TryRemove(qIdToDelete, out olsQ))
            {

                for (int j = 0; j < olsQ.QSize; j++)
                {
                    SQE sEntry = null;
                    olsQ.QueueEntries.TryRemove(j, out sEntry);
                }
                olsQ.ReleaseQueue();
            }


            if (EvtDeleteIoSubmQIssued != null)
            {
                EvtDeleteIoSubmQIssued((int)(asqe.CDW10_QID));
            }
        }

        /// <summary>
        /// Ignores qid 0 like the SQ variant. It stops the doorbell, then stops and disposes the
        /// consumer before the entries are dropped, and raises the event whether or not the queue
        /// was found.
        /// </summary>
        public void IoCompletionQDeleted(EnumAdminCdw0Opcode opc, SQE sqe)
        {
            AdminSqe_DeleteIoCompletionQueue asqe = new AdminSqe_DeleteIoCompletionQueue(this, 0, sqe.Slot, sqe.baseAddressLog);

            int qIdToDelete = (int)(asqe.CDW10_QID);
            if (qIdToDelete == 0)
                return;

            var cqDB = doorbells.CQDoorbells.Find(r => r.QId == qIdToDelete);
            if (cqDB != null)
            {
                cqDB.StopDoorbell();
                doorbells.CQDoorbells.Remove(cqDB);
            }

            CompletionQueue oldQ = null;
            if (CompletionQueues.TryRemove(qIdToDelete, out oldQ))
            {
                // Stopped and given 5 ms before Dispose, as in IoCompletionQCreated.
                oldQ.completionConcumer.Stop();
                Utils.Wait(5);
                oldQ.completionConcumer.Dispose();
                for (int j = 0; j < oldQ.QSize; j++)
                {
                    // remove all cqeQEntries
                    CQE sEntry = null;
                    oldQ.QueueEntries.TryRemove(j, out sEntry);
                }
                oldQ.ReleaseQueue();
            }

            if (EvtDeleteIoCompQIssued != null)
            {
                EvtDeleteIoCompQIssued((int)(asqe.CDW10_QID));
            }
        }


        /// <summary>
        /// Stops the watcher and throws away the mirrored admin CQ and SQ, then builds new ones
        /// from the live AQA, ASQ and ACQ registers. qid stays 0 the whole time, so each removal
        /// loop ends as soon as key 0 is gone. After that, every admin doorbell is replaced by new
        /// ones at 0x1000 and 0x1000 + (4 &lt;&lt; DSTRD).
        /// </summary>
        private void RebuildAdminQueuePair()
        {
            int qid = 0;
            adminQueueWatcher.Stop();
            while (true)
            {
                CompletionQueue cqu = null;
                CompletionQueues.TryGetValue(qid, out cqu);
                if (cqu == null)
                    break;

                cqu.Status = false;
                if (cqu.completionConcumer != null)
                {
                    cqu.completionConcumer.Stop();
                    Utils.Wait(5);
                    cqu.completionConcumer.Dispose();
                }
                for (int j = 0; j < cqu.QSize; j++)
                {
                    // remove all cqeQEntries
                    CQE cEntry = null;
                    cqu.QueueEntries.TryRemove(j, out cEntry);
                }
                cqu.ReleaseQueue();
                cqu.Dispose();
                CompletionQueues.TryRemove(qid, out cqu);
            }

            while (true)
            {
                SubmissionQueue sq = null;
                SubmissionQueues.TryGetValue(qid, out sq);
                if (sq == null)
                    break;
                sq.Status = false;
                for (int j = 0; j < sq.QSize; j++)
                {
                    SQE sEntry = null;
                    sq.QueueEntries.TryRemove(j, out sEntry);
                }

                SubmissionQueues.TryRemove(qid, out sq);
            }

            // AQA fields are zero-based, so ASQS 31 gives 32 entries.
            int asqSize = (int)controllerRegs.AQA.ASQS + 1;
            int acqSize = (int)controllerRegs.AQA.ACQS + 1;
            ulong baseAddrOfAsq = controllerRegs.ASQ.val;
            ulong baseAddrOfAcq = controllerRegs.ACQ.val;
            // Below 3 entries it returns after the old queues are removed, so no admin queue
            // remains. This matches the timer's rule that both sizes must be above 1.
            if (asqSize < 3)
                return;
            SubmissionQueue adminSq = new SubmissionQueue(this, qid, baseAddrOfAsq, asqSize, 0);
            CompletionQueue adminCq = new CompletionQueue(this, qid, baseAddrOfAcq, acqSize);
            SubmissionQueues.TryAdd(qid, adminSq);
            CompletionQueues.TryAdd(qid, adminCq);
            //---------------------------------------------------------------------------
            while (true)
            {
                // Loops until no doorbell with id 0 is left, so duplicates are cleared as well.
                Doorbell sqDBL = doorbells.SQDoorbells.Find(db => db.QId == qid);
                if (sqDBL == null)
                    break;
                sqDBL.StopDoorbell();
                doorbells.SQDoorbells.Remove(sqDBL);
                SQyTDBL[0] = null;
            }
            while (true)
            {
                Doorbell cqDBL = doorbells.CQDoorbells.Find(db => db.QId == qid);
                if (cqDBL == null)
                    break;
                cqDBL.StopDoorbell();
                doorbells.CQDoorbells.Remove(cqDBL);
                CQyHDBL[0] = null;
            }

            int dstrd = (int)controllerRegs.CAP.DSTRD;
            int offset1 = 0x1000 + 2 * qid * (4 << dstrd);
            int offset2 = 0x1000 + (2 * qid + 1) * (4 << dstrd);
            ulong sqTailBaseAddr = controllerRegs.baseAddressLog + (ulong)offset1;
            ulong cqHeadBaseAddr = controllerRegs.baseAddressLog + (ulong)offset2;
            Doorbell sqdbl = new Doorbell(this, "sq", sqTailBaseAddr, qid, asqSize);
            Doorbell cqdbl = new Doorbell(this, "cq", cqHeadBaseAddr, qid, acqSize);
            doorbells.SQDoorbells.Add(sqdbl);
            doorbells.CQDoorbells.Add(cqdbl);
            SQyTDBL[0] = sqdbl;
            CQyHDBL[0] = cqdbl;
        }

        /// <summary>
        /// Rebuilds the admin pair only when the timer has just found the admin registers
        /// programmed. For the Zalmetra driver it then starts the admin launcher and consumer; for
        /// other drivers it starts the watcher. Setting CtrlStatus true on both paths is what stops
        /// the timer from raising the enable event again on the next tick.
        /// </summary>
        private void ControllerEnabled(NVMeDevice dev)
        {
            if (deviceStatus.AdminQStatus == true)
                RebuildAdminQueuePair();
            
            if (IsZalmetraNVMeDevice())
            {
                SubmissionQueue sq = null;
                CompletionQueue cq = null;
                SubmissionQueues.TryGetValue(0, out sq);
                CompletionQueues.TryGetValue(0, out cq);
                if (sq != null)
                    sq.cmdLauncher.Start();
                if (cq != null)
                    cq.completionConcumer.Start();
                deviceStatus.CtrlStatus = true;
            }
            else
            {
                adminQueueWatcher.Start();
                deviceStatus.CtrlStatus = true;
                return;
            }

        }

        /// <summary>
        /// For other drivers it only stops the watcher. For the Zalmetra driver, the consumer and
        /// watcher are stopped only if an admin CQ exists. CtrlStatus is cleared on every path so
        /// that a later RDY = 1 counts as a new enable.
        /// </summary>
        private void ControllerDisabled(NVMeDevice dev)
        {
            if (!IsZalmetraNVMeDevice())
            { 
                adminQueueWatcher.Stop();
                deviceStatus.CtrlStatus = false;
                return;
            }

            CompletionQueue adminCq = null;
            CompletionQueues.TryGetValue(0, out adminCq);
            if (adminCq != null)
            {
                adminCq.completionConcumer.Stop();
                Utils.Wait(5);
                adminCq.completionConcumer.Dispose();
                adminQueueWatcher.Stop();
            }

            deviceStatus.CtrlStatus = false;
        }

        public bool NVMeDeviceEnabled
        {
            get
            {
                // Each of these four properties tests one bit of _nvmeStatus (0x01, 0x02, 0x04,
                // 0x08).
                if ((_nvmeStatus & 0x01) != 0)
                    return true;
                else return false;
            }
        }
        public bool NVMeControllerEnabled
        {
            get
            {
                if ((_nvmeStatus & 0x02) != 0)
                    return true;
                else return false;
            }
        }
        public bool NVMeControllerReady
        {
            get
            {
                if ((_nvmeStatus & 0x04) != 0)
                    return true;
                else return false;
            }
        }
        public bool NVMeAdminQueueReady
        {
            get
            {
                if ((_nvmeStatus & 0x08) != 0)
                    return true;
                else return false;
            }
        }

        /// <summary>
        /// The timer is switched off on entry and back on at the end, unless UpdateDeviceStatus was
        /// turned off meanwhile, so that runs never overlap. Otherwise System.Timers.Timer raises
        /// Elapsed again on another pool thread while a slow run is still going. If anything in
        /// here throws, the last line is skipped and polling stays off.
        /// </summary>
        private void timNVMeDevice_Elapsed(object sender, EventArgs e)
        {
            timNVMeDevice.Enabled = false;
            #region Check Device status
            // A CSTS read of all ones is treated as the device being gone. The events fire only on
            // the change from present to gone, and once DevStatus is cleared later ticks skip this
            // block. Both disabled events lead to ControllerDisabled, so it runs twice here.
            if (controllerRegs.CSTS.val == 0xFFFFFFFF)
            {
                if (deviceStatus.DevStatus == true)
                {
                    deviceStatus.DevStatus = false;
                    deviceStatus.CtrlStatus = false;
                    deviceStatus.AdminQStatus = false;
                    if (EvtNVMeDeviceStatusChanged != null)
                        EvtNVMeDeviceStatusChanged(this, false);

                    if (EvtDeviceDisabled != null)
                    {
                        EvtDeviceDisabled(this);
                        EvtControllerDisabled(this);
                    }
                }
            }
            else
            {
                if (deviceStatus.DevStatus != true)
                {
                    deviceStatus.DevStatus = true;
                    if (EvtDeviceEnabled != null)
                        EvtDeviceEnabled(this);
                }
            }
            #endregion

            #region Admin Queue Status
            // The admin queue counts as configured when both zero-based sizes are above 1 (at
            // least 3 entries) and both base registers are nonzero. This runs before the enable
            // check so that ControllerEnabled sees the current value.
            if (controllerRegs.AQA.ACQS > 1 && controllerRegs.AQA.ASQS > 1 && controllerRegs.ACQ.val != 0 && controllerRegs.ASQ.val != 0)
                deviceStatus.AdminQStatus = true;
            else
                deviceStatus.AdminQStatus = false;
            #endregion

            #region Enable and Sleeping

            // Edge detection: RDY = 1 while CtrlStatus is false means the controller has just come
            // up. ControllerEnabled then sets CtrlStatus, so the event fires once per rise.
            if (controllerRegs.CSTS.val != 0xFFFFFFFF && controllerRegs.CSTS.RDY == 1 && deviceStatus.CtrlStatus == false)
            {
                if (EvtControllerEnabled != null)
                    EvtControllerEnabled(this);
                if (EvtNVMeDeviceStatusChanged != null)
                    EvtNVMeDeviceStatusChanged(this, true);
            }

            // The opposite edge: RDY dropped to 0 while CtrlStatus is still true. A lost device is
            // excluded because the all-ones value was handled above.
            if (controllerRegs.CSTS.val != 0xFFFFFFFF && controllerRegs.CSTS.RDY == 0 && deviceStatus.CtrlStatus == true)
            {
                if (EvtControllerDisabled != null)
                    EvtControllerDisabled(this);
                if (EvtNVMeDeviceStatusChanged != null)
                    EvtNVMeDeviceStatusChanged(this, false);
            }
            #endregion


            timNVMeDevice.Enabled = _UpdateDeviceStatus;
        }
        public delegate void DeviceStatusChangedHandler(NVMeDevice dev, bool devStatus);
        public delegate void DeviceStatusForMainWindowHandler(NVMeDevice dev, uint devStatus);
        public delegate void Acmd_CreateIoSubmQIssuedHandler(AdminSqe_CreateIoSubmissionQueue sq);
        public delegate void Acmd_CreateIoCompQIssuedHandler(AdminSqe_CreateIoCompletionQueue sq);
        public delegate void Acmd_DeleteIoSubmQIssuedHandler(int qid);
        public delegate void Acmd_DeleteIoCompQIssuedHandler(int qid);
        public delegate void Acmd_CommandCompletionHandler(SQE sqe);
        public delegate void Iocmd_CommandCompletionHandler(SQE sqe);
        /// <summary>
        /// Packs three flags: bit 0 CC.EN, bit 1 CSTS.RDY, bit 2 admin queue configured (the same
        /// rule as the timer). An enabled, ready controller with admin queues set gives 0x7. This
        /// assumes EN and RDY read as 0 or 1.
        /// </summary>
        public uint GetDeviceStatusForMainWindow()
        {
            uint ret = 0;
            ret |= (controllerRegs.CC.EN );
            ret |= (controllerRegs.CSTS.RDY << 1);
            if (controllerRegs.AQA.ACQS > 1 && controllerRegs.AQA.ASQS > 1 && controllerRegs.ACQ.val != 0 && controllerRegs.ASQ.val != 0)
                ret |= 0x04;
            return ret;
        }

        public bool Enabled
        {

            get
            {
                // lockObject is static, so reads and writes of this flag are serialized across
                // every device instance.
                lock (lockObject)
                {
                    return _enabled;
                }
            }
            set
            {
                lock (lockObject)
                {
                    _enabled = value;

                }
            }
        }

        private bool _enabled = false;

        /// <summary>
        /// The first link of a chain: AdminQueueReady requires this, and ControllerReady requires
        /// AdminQueueReady. Ready therefore implies all four PCI enables plus programmed admin
        /// queues.
        /// </summary>
        private bool PCIeReady()
        {
            if (systemBusRegs.CMD.MSE == 1
                                   && systemBusRegs.CMD.BME == 1
                                   && systemBusRegs.CMD.ID == 1
                                   && systemBusRegs.MSIXCAP.MXC.MXE == 1)
            {
                return true;
            }
            return false;
        }
        private bool AdminQueueReady()
        {
            if (PCIeReady() == true)
            {
                if (controllerRegs.AQA.ACQS > 1 && controllerRegs.AQA.ASQS > 1 && controllerRegs.ACQ.val != 0 && controllerRegs.ASQ.val != 0)
                    return true;
            }
            return false;
        }
        private bool ControllerReady()
        {
            if (AdminQueueReady() == true)
            {
                if (controllerRegs.CSTS.RDY == 1)
                    return true;
            }
            return false;
        }

       
        /// <summary>
        /// Combines the four PCI enables with a present, ready controller; a lost device fails on
        /// its all-ones CSTS.
        /// </summary>
        private bool CheckDeviceStatus()
        {
            if (systemBusRegs.CMD.MSE == 1
                                && systemBusRegs.CMD.BME == 1
                                && systemBusRegs.CMD.ID == 1
                                && systemBusRegs.MSIXCAP.MXC.MXE == 1
                                && controllerRegs.CSTS.val != 0xFFFFFFFF
                                && controllerRegs.CSTS.RDY == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pads the bus number to three characters, so bus 1 shows as "  1:0.0". BDFString gives
        /// the unpadded "1:0.0" that is used to tag permanent memory allocations.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0,3}:{1}.{2}", bus, device, function);
        }
        public string BDFString()
        {
            return String.Format("{0}:{1}.{2}", bus, device, function);
        }
        #region "dispose"
        private bool disposed = false;

        /// <summary>
        /// Disposes the timer and logger only when called from Dispose. The finalizer path just
        /// marks the object disposed. Clearing _UpdateDeviceStatus first stops a running timer tick
        /// from switching polling back on.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                // Release the managed resources you added in
                // this derived class here.
                _UpdateDeviceStatus = false;
                timNVMeDevice?.Dispose();
                logger?.Dispose();
            }
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~NVMeDevice()
        {
            Dispose(false);
        }

        #endregion
    }
}
