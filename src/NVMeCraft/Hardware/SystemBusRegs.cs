/*
 * Builds the register view of one PCI function: every header wrapper gets the same logical base
 * pointer and size, and the capability list is then walked to create the capability objects found
 * in it. The walk reads capability headers straight from memory at baseAddressLog, while the
 * header wrappers go through the device's hwAccess calls, so baseAddressLog must map that same
 * configuration space. The controller register base and size are then derived from MLBAR and
 * MUBAR, the size by a probe that briefly overwrites MLBAR.
 */
using Zalmetra.Core.Hardware;
using System;



namespace NVMeCraft.Hardware
{
    public class SystemBusRegs :IDisposable
    {
        private readonly NVMeDevice _dev;
        private ulong baseAddressPhy;
        /// <summary>
        /// Base pointer for every wrapper's stream and for the capability header reads.
        /// </summary>
        public ulong baseAddressLog;
        public int memSize;


        public PCIe_ID              ID;
        public PCIe_CMD             CMD;
        public PCIe_STS             STS;
        public PCIe_RID             RID;
        public PCIe_CC              CC;
        public PCIe_CLS             CLS;
        public PCIe_MLT             MLT;
        public PCIe_HTYPE           HTYPE;
        public PCIe_BIST            BIST;
        public PCIe_MLBAR           MLBAR;
        public PCIe_MUBAR           MUBAR;
        public PCIe_BAR2            BAR2;
        public PCIe_BAR3            BAR3;
        public PCIe_BAR4            BAR4;
        public PCIe_BAR5            BAR5;
        public PCIe_CCPTR           CCPTR;
        public PCIe_SS              SS;
        public PCIe_EROM            EROM;
        public PCIe_CAP             CAP;
        public PCIe_INTR            INTR;
        public PCIe_MGNT            MGNT;
        public PCIe_MLAT            MLAT;
        /// <summary>
        /// Each of these stays null unless the walk meets its ID, and a repeated ID replaces the
        /// earlier object.
        /// </summary>
        public PMCAP PMCAP;
        public MSICAP MSICAP;
        public MSIXCAP MSIXCAP;
        public PXCAP PXCAP;

        


        public SystemBusRegs(NVMeDevice dv, ulong pPhy, ulong pLogi, int ms)
        {
            _dev = dv;
            this.baseAddressPhy = pPhy;
            this.memSize = ms;
            this.baseAddressLog = pLogi;

            ID = new PCIe_ID(_dev, (UIntPtr)baseAddressLog, memSize);
            CMD = new PCIe_CMD(_dev, (UIntPtr)baseAddressLog, memSize);
            STS = new PCIe_STS(_dev, (UIntPtr)baseAddressLog, memSize);
            RID = new PCIe_RID(_dev, (UIntPtr)baseAddressLog, memSize);
            CC = new PCIe_CC(_dev, (UIntPtr)baseAddressLog, memSize);
            CLS = new PCIe_CLS(_dev, (UIntPtr)baseAddressLog, memSize);
            MLT = new PCIe_MLT(_dev, (UIntPtr)baseAddressLog, memSize);
            HTYPE = new PCIe_HTYPE(_dev, (UIntPtr)baseAddressLog, memSize);
            BIST = new PCIe_BIST(_dev, (UIntPtr)baseAddressLog, memSize);
            MLBAR = new PCIe_MLBAR(_dev, (UIntPtr)baseAddressLog, memSize);
            MUBAR = new PCIe_MUBAR(_dev, (UIntPtr)baseAddressLog, memSize);
            BAR2 = new PCIe_BAR2(_dev, (UIntPtr)baseAddressLog, memSize);
            BAR3 = new PCIe_BAR3(_dev, (UIntPtr)baseAddressLog, memSize);
            BAR4 = new PCIe_BAR4(_dev, (UIntPtr)baseAddressLog, memSize);
            BAR5 = new PCIe_BAR5(_dev, (UIntPtr)baseAddressLog, memSize);
            CCPTR = new PCIe_CCPTR(_dev, (UIntPtr)baseAddressLog, memSize);
            SS = new PCIe_SS(_dev, (UIntPtr)baseAddressLog, memSize);
            EROM = new PCIe_EROM(_dev, (UIntPtr)baseAddressLog, memSize);
            CAP = new PCIe_CAP(_dev, (UIntPtr)baseAddressLog, memSize);
            INTR = new PCIe_INTR(_dev, (UIntPtr)baseAddressLog, memSize);
            MGNT = new PCIe_MGNT(_dev, (UIntPtr)baseAddressLog, memSize);
            MLAT = new PCIe_MLAT(_dev, (UIntPtr)baseAddressLog, memSize);

            // The walk starts at the offset CAP.val returns and follows each header's NEXT byte
            // until it reads 0.
            int os = CAP.val;
            while (true)
            {
                CAPID capID = new CAPID(_dev, baseAddressLog, os);
                // Only IDs 1, 5, 16 and 17 create objects; any other ID is passed over, but its
                // NEXT link is still followed.
                switch (capID.ID)
                {
                    case 1:
                        PMCAP = new PMCAP(_dev, os, 6);
                        break;
                    case 5:
                        MSICAP = new MSICAP(_dev, os, 24);
                        break;
                    case 16:
                        PXCAP = new PXCAP(_dev, os, 48);
                        break;
                    case 17:
                        MSIXCAP = new MSIXCAP(_dev, os, 12);
                        break;
                }

                if (capID.NEXT == 0)
                    break;
                os = capID.NEXT;
            }
        }

        // Les controller registers sont alloués à partir d'une base localisée en MUBAR et MLBAR.
        // la MSB de MLBAR indique la taille. 
        public ulong GetControllerRegBaseAddress()
        {
            // MUBAR supplies bits 32..63 and MLBAR bits 4..31, since its low four bits are flags.
            // Example: MUBAR 0x1 and MLBAR 0xFEBF0004 give 0x1FEBF0000.
            return ((UInt64)MUBAR.val << 32) + (MLBAR.val & 0xFFFFFFF0);
        }
        public int GetControllerRegSize()
        {
            UInt32 regVal = MLBAR.val;
            UInt32 muval = MUBAR.val;
            // After all ones are written, the readback holds zeros in the bits that select the
            // region size. Example: a readback of 0xFFFFC004 masks to 0xFFFFC000, whose complement
            // plus one is 0x4000, a 16 KiB region.
            MLBAR.val = 0xFFFFFFFF;
            UInt32 size = ~(MLBAR.val & 0xFFFFFFF0) + 1;
            // Restoring is required; without it MLBAR would keep the all-ones probe value in place
            // of the base address.
            MLBAR.val = regVal;
            // A readback of 0 gives ~0 + 1 = 0 after wrap-around, and sizes of 0x80000000 or more
            // turn negative in the int cast.
            return (int)size;
        }


        /// <summary>
        /// Only sets the disposed flag, and nothing else is released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }


        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SystemBusRegs()
        {
        }

        bool disposed = false;

    }
}
