/*
 * Wraps the 32-bit register at offset 0x38, made of a 20-bit field in bits 12–31, six single-bit
 * flags in bits 3–8 and a 3-bit field in bits 0–2. Every field access goes through val, so each
 * getter is one hardware read and each setter is a read followed by a full 32-bit write. Bits 9–11
 * belong to no field and are written back as they were read. No setter here checks CSTS.RDY.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_CMBLOC
    {
        private NVMeDevice _dev;

        public int os = 0x0038;
        public int sz = 4;
        internal uint raw;

        public CTRL_CMBLOC(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        public uint val
        {
            get
            {
                raw = _dev.hwAccess.ReadCtrlReg32(os);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WriteCtrlReg32(os, raw);
            }
        }

        private const int locOFST = 12;
        private const int szOFST = 20;
        private const uint maskOFST = (((1U << szOFST) - 1) << locOFST);//0xFFFFF000;
        public uint OFST
        {
            get
            {
                // Example: a register value of 0x00002003 gives OFST 2 (0x2000 >> 12) and BIR 3.
                return (val & maskOFST) >> locOFST;
            }

            set
            {
                // OFST fills the top 20 bits, so an input above 0xFFFFF loses its upper bits when
                // shifted left by 12 in a 32-bit uint.
                val = (val & ~maskOFST) | ((value << locOFST) & maskOFST);
            }
        }

        private const int locCQDA = 8;
        private const int szCQDA = 1;
        private const uint maskCQDA = (((1U << szCQDA) - 1) << locCQDA);//0x100;
        public uint CQDA
        {
            get
            {
                // Each one-bit setter keeps only the lowest input bit, so setting any even value
                // clears the flag.
                return (val & maskCQDA) >> locCQDA;
            }

            set
            {
                val = (val & ~maskCQDA) | ((value << locCQDA) & maskCQDA);
            }
        }

        private const int locCDMMMS = 7;
        private const int szCDMMMS = 1;
        private const uint maskCDMMMS = (((1U << szCDMMMS) - 1) << locCDMMMS);// 0x80;
        public uint CDMMMS
        {
            get
            {
                // The flags sit at CQDA bit 8, CDMMMS bit 7, CDPCILS bit 6, CDPMLS bit 5, CQPDS
                // bit 4 and CQMMS bit 3. Each getter shifts by its own position, so the result is
                // 0 or 1.
                return (val & maskCDMMMS) >> locCDMMMS;
            }

            set
            {
                val = (val & ~maskCDMMMS) | ((value << locCDMMMS) & maskCDMMMS);
            }
        }

        private const int locCDPCILS = 6;
        private const int szCDPCILS = 1;
        private const uint maskCDPCILS = (((1U << szCDPCILS) - 1) << locCDPCILS);//0x40;
        public uint CDPCILS
        {
            get
            {
                return (val & maskCDPCILS) >> locCDPCILS;
            }

            set
            {
                val = (val & ~maskCDPCILS) | ((value << locCDPCILS) & maskCDPCILS);
            }
        }

        private const int locCDPMLS = 5;
        private const int szCDPMLS = 1;
        private const uint maskCDPMLS = (((1U << szCDPMLS) - 1) << locCDPMLS);// 0x20;
        public uint CDPMLS
        {
            get
            {
                return (val & maskCDPMLS) >> locCDPMLS;
            }

            set
            {
                val = (val & ~maskCDPMLS) | ((value << locCDPMLS) & maskCDPMLS);
            }
        }

        private const int locCQPDS = 4;
        private const int szCQPDS = 1;
        private const uint maskCQPDS = (((1U << szCQPDS) - 1) << locCQPDS);//0x10;
        public uint CQPDS
        {
            get
            {
                return (val & maskCQPDS) >> locCQPDS;
            }

            set
            {
                val = (val & ~maskCQPDS) | ((value << locCQPDS) & maskCQPDS);
            }
        }

        private const int locCQMMS = 3;
        private const int szCQMMS = 1;
        private const uint maskCQMMS = (((1U << szCQMMS) - 1) << locCQMMS);//0x8;
        public uint CQMMS
        {
            get
            {
                return (val & maskCQMMS) >> locCQMMS;
            }

            set
            {
                val = (val & ~maskCQMMS) | ((value << locCQMMS) & maskCQMMS);
            }
        }

        private const int locBIR = 0;
        private const int szBIR = 3;
        private const uint maskBIR = (((1U << szBIR) - 1) << locBIR);// 0x7;
        public uint BIR
        {
            get
            {
                // BIR sits at bit 0 and needs no shift. Setting 9 stores 1, since only the low 3
                // bits are kept.
                return (val & maskBIR);
            }

            set
            {
                val = (val & ~maskBIR) | (value & maskBIR);
            }
        }
    }
}
