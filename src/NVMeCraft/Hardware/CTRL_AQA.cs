/*
 * Wraps the 32-bit register at offset 0x24, which holds two 12-bit fields at bits 16–27 and bits
 * 0–11. Every access goes through val, which reads or writes the register through the device's
 * hardware accessor each time. A write is dropped without notice whenever CSTS.RDY reads 1, and
 * that check is made both in val and in each field setter.
 */
using Zalmetra.Core.Hardware;
using System;

namespace NVMeCraft.Hardware
{
    public class CTRL_AQA
    {
        private NVMeDevice _dev;
        public int os = 0x0024;
        public int sz = 4;
        internal uint raw;

        public CTRL_AQA(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        #region [Register Value Access]

        public uint val
        {
            get
            {
                raw = _dev.hwAccess.ReadCtrlReg32(os);
                return raw;
            }
            set
            {
                // Control Status Register 
                // When RDY (§3.1.6) is set to ‗1‘, then Host Memory Buffer (§5.15) and the Admin Queue (§3.1.9 and §3.1.10) registers become read-only
                if (_dev.controllerRegs.CSTS.RDY == 1) return;
                raw = value;
                _dev.hwAccess.WriteCtrlReg32(os, raw);
            }
        }
        #endregion

        private const int locACQS = 16;
        private const int szACQS = 12;
        private const uint maskACQS = (((1U << szACQS) - 1) << locACQS);//0xFFF0000;
        public uint ACQS
        {
            get
            {
                return (val & maskACQS) >> locACQS;
            }

            set
            {
                if (_dev.controllerRegs.CSTS.RDY == 1) return;
                // Read-modify-write: ASQS comes from a fresh hardware read and only bits 16–27
                // change. For example, ACQS = 0x3F puts 0x003F0000 into those bits, and an input
                // wider than 12 bits loses its upper bits to the mask.
                val = (val & ~maskACQS) | ((value << locACQS) & maskACQS);
            }
        }

        private const int locASQS = 0;
        private const int szASQS = 12;
        private const uint maskASQS = (((1U << szASQS) - 1) << locASQS);//0xFFF;
        public uint ASQS
        {
            get
            {
                return val & maskASQS;
            }

            set
            {
                if (_dev.controllerRegs.CSTS.RDY == 1) return;
                // ASQS sits at bit 0, so no shift is needed. An input of 0x1001 is stored as
                // 0x001.
                val = (val & ~maskASQS) | ( value & maskASQS);
            }
        }
    }
}
