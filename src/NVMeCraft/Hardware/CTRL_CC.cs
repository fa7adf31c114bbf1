/*
 * Wraps the 32-bit register at offset 0x14 with seven fields between bit 0 and bit 23, each
 * reached through val, which reads or writes hardware on every access. Setters splice their bits
 * into a fresh read and write the whole register back. Changing one field therefore also rewrites
 * the others with their current values. Setting EN also raises EVT_CC_ENABLE_Changed before the
 * register is written.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_CC
    {
        private NVMeDevice _dev;

        public int os = 0x14;
        public int sz = 4;
        internal uint raw;

        public CTRL_CC(NVMeDevice dev, ulong ctrlRegBase)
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

        private const int locIOCQES = 20;
        private const int szIOCQES = 4;
        private const uint maskIOCQES = (((1U << szIOCQES) - 1) << locIOCQES);//0xF00000;
        public uint IOCQES
        {
            get
            {
                // IOCQES is bits 20–23 and IOSQES is bits 16–19; a register value of 0x00460000
                // gives IOCQES 4 and IOSQES 6.
                return (val & maskIOCQES) >> locIOCQES;
            }

            set
            {
                val = (val & ~maskIOCQES) | ((value << locIOCQES) & maskIOCQES);
            }
        }

        private const int locIOSQES = 16;
        private const int szIOSQES = 4;
        private const uint maskIOSQES = (((1U << szIOSQES) - 1) << locIOSQES);//0xF0000;
        public uint IOSQES
        {
            get
            {
                return (val & maskIOSQES) >> locIOSQES;
            }

            set
            {
                val = (val & ~maskIOSQES) | ((value << locIOSQES) & maskIOSQES);
            }
        }

        private const int locSHN = 14;
        private const int szSHN = 2;
        private const uint maskSHN = (((1U << szSHN) - 1) << locSHN);//0xC000;
        public uint SHN
        {
            get
            {
                // SHN is bits 14–15. Setting 1 writes 0x4000, and a value of 4 or more loses its
                // upper bits to the mask.
                return (val & maskSHN) >> locSHN;
            }

            set
            {
                val = (val & ~maskSHN) | ((value << locSHN) & maskSHN);
            }
        }

        private const int locAMS = 11;
        private const int szAMS = 3;
        private const uint maskAMS = (((1U << szAMS) - 1) << locAMS);//0x3800;
        public uint AMS
        {
            get
            {
                return (val & maskAMS) >> locAMS;
            }

            set
            {
                val = (val & ~maskAMS) | ((value << locAMS) & maskAMS);
            }
        }

        private const int locMPS = 7;
        private const int szMPS = 4;
        private const uint maskMPS = (((1U << szMPS) - 1) << locMPS);//0x780;
        public uint MPS
        {
            get
            {
                // MPS is bits 7–10: a register value of 0x00000080 gives MPS 1, and setting 3 puts
                // 0x180 into the register.
                return (val & maskMPS) >> locMPS;
            }
            set
            {
                val = (val & ~maskMPS) | ((value << locMPS) & maskMPS);
            }
        }

        private const int locCSS = 4;
        private const int szCSS = 3;
        private const uint maskCSS = (((1U << szCSS) - 1) << locCSS);//0x70;
        public uint CSS
        {
            get
            {
                // CSS here is only 3 bits wide at bits 4–6, unlike the 8-bit CSS field in CAP.
                return (val & maskCSS) >> locCSS;
            }

            set
            {
                val = (val & ~maskCSS) | ((value << locCSS) & maskCSS);
            }
        }

        private const int locEN = 0;
        private const int szEN = 1;
        private const uint maskEN = (((1U << szEN) - 1) << locEN);//0x1;
        public uint EN
        {
            get
            {
                return (val & maskEN);
            }
            set
            {
                // Handlers run before the write, so they can still read the old EN through val.
                // They receive the value exactly as passed, not masked to one bit, so a caller
                // passing 2 notifies with 2 while the register gets 0.
                if (EVT_CC_ENABLE_Changed != null)
                {
                    EVT_CC_ENABLE_Changed(value);
                }

                val = (val & ~maskEN) | (value & maskEN);
            }
        }

        /// <summary>
        /// The argument a handler receives is the requested value, not the register contents after
        /// the write.
        /// </summary>
        public delegate void CC_ENABLE_ChangedHandler(uint regVal);
        public event CC_ENABLE_ChangedHandler EVT_CC_ENABLE_Changed;
    }
}
