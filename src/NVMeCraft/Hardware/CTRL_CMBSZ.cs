/*
 * Wraps the 32-bit register at offset 0x3C with a 20-bit field in bits 12–31, a 4-bit field in
 * bits 8–11 and five flags in bits 0–4. All access goes through val, so each getter is a separate
 * hardware read. Each setter reads, merges its bits and writes the full register back. Bits 5–7
 * belong to no field and are carried over from the read.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_CMBSZ
    {
        private NVMeDevice _dev;

        public int os = 0x003C;
        public int sz = 4;
        internal uint raw;

        public CTRL_CMBSZ(NVMeDevice dev, ulong ctrlRegBase)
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

        private const int locSZ = 12;
        private const int szSZ = 20;
        private const uint maskSZ = (((1U << szSZ) - 1) << locSZ);//0xfffff000;
        public uint SZ
        {
            get
            {
                // Example: a register value of 0x00010215 gives SZ 0x10 (16), SZU 2, WDS 1, RDS 0,
                // LISTS 1, CQS 0 and SQS 1.
                return (val & maskSZ) >> locSZ;
            }

            set
            {
                // SZ fills the top 20 bits, so an input above 0xFFFFF loses its high bits in the
                // left shift before the mask is applied.
                val = (val & ~maskSZ) | ((value << locSZ) & maskSZ);
            }
        }

        private const int locSZU = 8;
        private const int szSZU = 4;
        private const uint maskSZU = (((1U << szSZU) - 1) << locSZU);//0xf00;
        public uint SZU
        {
            get
            {
                return (val & maskSZU) >> locSZU;
            }

            set
            {
                // SZU is 4 bits wide, so values 0–15 are stored as given and larger ones keep only
                // their low 4 bits.
                val = (val & ~maskSZU) | ((value << locSZU) & maskSZU);
            }
        }

        private const int locWDS = 4;
        private const int szWDS = 1;
        private const uint maskWDS = (((1U << szWDS) - 1) << locWDS);//0x10;
        public uint WDS
        {
            get
            {
                return (val & maskWDS) >> locWDS;
            }

            set
            {
                val = (val & ~maskWDS) | ((value << locWDS) & maskWDS);
            }
        }

        private const int locRDS = 3;
        private const int szRDS = 1;
        private const uint maskRDS = (((1U << szRDS) - 1) << locRDS);//0x8;
        public uint RDS
        {
            get
            {
                return (val & maskRDS) >> locRDS;
            }

            set
            {
                val = (val & ~maskRDS) | ((value << locRDS) & maskRDS);
            }
        }

        private const int locLISTS = 2;
        private const int szLISTS = 1;
        private const uint maskLISTS = (((1U << szLISTS) - 1) << locLISTS);//0x4;
        public uint LISTS
        {
            get
            {
                return (val & maskLISTS) >> locLISTS;
            }

            set
            {
                val = (val & ~maskLISTS) | ((value << locLISTS) & maskLISTS);
            }
        }

        private const int locCQS = 1;
        private const int szCQS = 1;
        private const uint maskCQS = (((1U << szCQS) - 1) << locCQS);//0x2;
        public uint CQS
        {
            get
            {
                return (val & maskCQS) >> locCQS;
            }

            set
            {
                val = (val & ~maskCQS) | ((value << locCQS) & maskCQS);
            }
        }

        private const int locSQS = 0;
        private const int szSQS = 1;
        private const uint maskSQS = (((1U << szSQS) - 1) << locSQS);//0x1;
        public uint SQS
        {
            get
            {
                // SQS is bit 0 and needs no shift, so like the other one-bit getters it returns 0
                // or 1.
                return (val & maskSQS);
            }

            set
            {
                val = (val & ~maskSQS) | (value & maskSQS);
            }
        }
    }
}
