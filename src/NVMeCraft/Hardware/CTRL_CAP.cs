/*
 * Wraps a 64-bit register and splits it into fields lying between bit 0 and bit 57, each reached
 * through val, which goes to the device's hardware accessor on every access. Every getter masks
 * and shifts a fresh 64-bit read. Every setter reads the register, replaces only its own bits and
 * writes all 64 back, so the fields and gaps it does not touch keep the value just read. No field
 * setter here checks CSTS.RDY.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// 
    /// Provides access to controller register 'CAP'
    /// </summary>
    public class CTRL_CAP
    {
        private NVMeDevice _dev;

        /// <summary>
        /// os is never assigned, so it keeps the int default of 0 and every access targets offset
        /// zero of the register space.
        /// </summary>
        public int os;
        public int sz = 8;
        internal ulong raw;

        public CTRL_CAP(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        #region [Register Value Access]

        public ulong val
        {
            get
            {
                // raw caches the last value read or written, but each getter below calls val again
                // rather than reusing it.
                raw = _dev.hwAccess.ReadCtrlReg64(os);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WriteCtrlReg64(os, raw);
            }
        }
        #endregion

        #region [Bit Fields Access]

        private const int locCMBS = 57;
        private const int szCMBS = 1;
        private const ulong maskCMBS = (((1UL << szCMBS) - 1) << locCMBS);//0x200000000000000;
        public ulong CMBS
        {
            get
            {
                // CMBS (bit 57) and PMRS (bit 56) are single bits, so their getters return 0 or 1.
                return (val & maskCMBS) >> locCMBS;
            }

            set
            {
                val = (val & ~maskCMBS) | ((value << locCMBS) & maskCMBS);
            }
        }

        private const int locPMRS = 56;
        private const int szPMRS = 1;
        private const ulong maskPMRS = (((1UL << szPMRS) - 1) << locPMRS);//0x100000000000000;
        public ulong PMRS
        {
            get
            {
                return (val & maskPMRS) >> locPMRS;
            }

            set
            {
                val = (val & ~maskPMRS) | ((value << locPMRS) & maskPMRS);
            }
        }

        /// <summary>
        /// MPSMAX occupies bits 52–55 and MPSMIN bits 48–51, each 4 bits wide. The MPSMAX mask
        /// works out to 0x00F0000000000000.
        /// </summary>
        private const int locMPSMAX = 52;
        private const int szMPSMAX = 4;
        private const ulong maskMPSMAX = (((1UL << szMPSMAX) - 1) << locMPSMAX);
        public ulong MPSMAX
        {
            get
            {
                return (val & maskMPSMAX) >> locMPSMAX;
            }

            set
            {
                val = (val & ~maskMPSMAX) | ((value << locMPSMAX) & maskMPSMAX);
            }
        }

        private const int locMPSMIN = 48;
        private const int szMPSMIN = 4;
        private const ulong maskMPSMIN = (((1UL << szMPSMIN) - 1) << locMPSMIN);
        public ulong MPSMIN
        {
            get
            {
                // Example: a register value of 0x0001000000000000 gives MPSMIN 1 and MPSMAX 0.
                return (val & maskMPSMIN) >> locMPSMIN;
            }

            set
            {
                val = (val & ~maskMPSMIN) | ((value << locMPSMIN) & maskMPSMIN);
            }
        }

        private const int locBPS = 45;
        private const int szBPS = 1;
        private const ulong maskBPS = (((1UL << szBPS) - 1) << locBPS);//0x200000000000;
        public ulong BPS
        {
            get
            {
                return (val & maskBPS) >> locBPS;
            }

            set
            {
                val = (val & ~maskBPS) | ((value << locBPS) & maskBPS);
            }
        }

        private const int locCSS = 37;
        private const int szCSS = 8;
        /// <summary>
        /// CSS is an 8-bit field at bits 37–44, so its getter returns 0–255.
        /// </summary>
        private const ulong maskCSS = (((1UL << szCSS) - 1) << locCSS);//0x1fe000000000;
        public ulong CSS
        {
            get
            {
                return (val & maskCSS) >> locCSS;
            }

            set
            {
                val = (val & ~maskCSS) | ((value << locCSS) & maskCSS);
            }
        }

        private const int locNSSRS = 36;
        private const int szNSSRS = 1;
        private const ulong maskNSSRS = (((1UL << szNSSRS) - 1) << locNSSRS);//0x1000000000;
        public ulong NSSRS
        {
            get
            {
                return (val & maskNSSRS) >> locNSSRS;
            }

            set
            {
                val = (val & ~maskNSSRS) | ((value << locNSSRS) & maskNSSRS);
            }
        }

        private const int locDSTRD = 32;
        private const int szDSTRD = 4;
        private const ulong maskDSTRD = (((1UL << szDSTRD) - 1) << locDSTRD);//0xf00000000;
        public ulong DSTRD
        {
            get
            {
                // Example: a register value of 0x0000000200000000 has bit 33 set, giving DSTRD 2.
                return (val & maskDSTRD) >> locDSTRD;
            }
            set
            {
                val = (val & ~maskDSTRD) | ((value << locDSTRD) & maskDSTRD);
            }
        }

        private const int locTO = 24;
        private const int szTO = 8;
        private const ulong maskTO = (((1UL << szTO) - 1) << locTO);
        public ulong TO
        {
            get
            {
                // Example: bits 24–31 of 0x14000000 give TO 0x14, which is 20.
                return (val & maskTO) >> locTO;
            }
            set
            {
                val = (val & ~maskTO) | ((value << locTO) & maskTO);
            }
        }

        private const int locAMS = 17;
        private const int szAMS = 2;
        private const ulong maskAMS = (((1UL << szAMS) - 1) << locAMS);//0x60000;
        public ulong AMS
        {
            get
            {
                // AMS is 2 bits wide at bits 17–18; a register value of 0x00060000 gives AMS 3.
                return (val & maskAMS) >> locAMS;
            }

            set
            {
                val = (val & ~maskAMS) | ((value << locAMS) & maskAMS);
            }
        }

        private const int locCQR = 16;
        private const int szCQR = 1;
        private const ulong maskCQR = (((1UL << szCQR) - 1) << locCQR);//0x10000;
        public ulong CQR
        {
            get
            {
                return (val & maskCQR) >> locCQR;
            }
            set
            {
                val = (val & ~maskCQR) | ((value << locCQR) & maskCQR);
            }
        }

        private const int locMQES = 0;
        private const int szMQES = 16;
        private const ulong maskMQES = (((1UL << szMQES) - 1) << locMQES);//0xffff;
        public ulong MQES
        {
            get
            {
                // MQES is the low 16 bits, so no shift is needed; a register value of 0x03FF gives
                // 1023.
                return (val & maskMQES);
            }

            set
            {
                // Only the low 16 bits of the input survive: setting 0x1FFFF stores 0xFFFF.
                val = (val & ~maskMQES) | ((value) & maskMQES);
            }
        }
        #endregion

    }
}
