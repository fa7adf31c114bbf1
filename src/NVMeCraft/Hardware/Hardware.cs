/*
 * Lists the byte offsets of NVMe controller registers and the selectors for data patterns written
 * into data memory. Each member's value is the offset or selector, and its Description attribute
 * gives a short display name. A register is reached by adding the member's value to the base
 * address of the controller's register block.
 */
using System;
using System.ComponentModel;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// The offsets of the NVME controller registers
    /// </summary>
    public enum EnumCtrlRegs : uint
    {
        /// <summary>
        /// Each 64-bit register appears as Lower and Upper halves 4 bytes apart. CAP is read as two
        /// 32-bit accesses at 0x00 and 0x04, then joined with the upper half shifted left by 32.
        /// </summary>
        [Description("CAP Lower")]
        CAP_L = 0x00,
        [Description("CAP Upper")]
        CAP_U = 0x04,
        [Description("VS")]
        VS = 0x08,
        [Description("INTMS")]
        INTMS = 0x0C,
        [Description("INTMC")]
        INTMC = 0x10,
        [Description("CC")]
        CC = 0x14,
        /// <summary>
        /// CC sits at 0x14 and CSTS at 0x1C, so offset 0x18 between them has no member.
        /// </summary>
        [Description("CSTS")]
        CSTS = 0x1C,
        [Description("NSSR")]
        NSSR = 0x20,
        [Description("AQA")]
        AQA = 0x24,
        [Description("ASQ Lower")]
        ASQ_L = 0x28,
        [Description("ASQ Upper")]
        ASQ_U = 0x2C,
        [Description("ACQ Lower")]
        ACQ_L = 0x30,
        [Description("ACQ Upper")]
        ACQ_U = 0x34,
        [Description("CMBLOC")]
        CMBLOC = 0x38,
        [Description("BPINFO")]
        BPINFO = 0x40,
        [Description("BPRSEL")]
        BPRSEL = 0x44,
        [Description("BPMBL Lower")]
        BPMBL_L = 0x48,
        [Description("BPMBL Upper")]
        BPMBL_U = 0x4C,
        [Description("CMBMSC Lower")]
        CMBMSC_L = 0x50,
        [Description("CMBMSC Upper")]
        CMBMSC_U = 0x54,
        [Description("CMBSTS")]
        CMBSTS = 0x58,
        /// <summary>
        /// The PMR registers start at 0xE00, far above the 0x58 CMBSTS offset, so the offsets do
        /// not form one contiguous block.
        /// </summary>
        [Description("PMRCAP")]
        PMRCAP = 0XE00,
        [Description("PMRCTL")]
        PMRCTL = 0xE04,
        [Description("PMRSTS")]
        PMRSTS = 0xE08,
        [Description("PMREBS")]
        PMREBS = 0xE0C,
        [Description("PMRSWTP")]
        PMRSWTP = 0xE10,
        [Description("PMRMSC")]
        PMRMSC = 0xE14
    }
    /// <summary>
    /// The data pattern type for the pattern of data wrote into the data memory
    /// </summary>
    public enum EnumDataPattern : uint
    {
        /// <summary>
        /// Pattern values run from 0 to 16 without gaps, so a value can be checked as a plain range
        /// before use.
        /// </summary>
        [Description("User data")] 
        DATAPATTERN_USER = 0,
        [Description("Zeros data")] 
        DATAPATTERN_ZEROS = 1,
        [Description("Ones data")] 
        DATAPATTERN_ONES = 2,
        [Description("Sequential data")] 
        DATAPATTERN_SEQUENTIAL = 3,
        [Description("Sector Number")] 
        DATAPATTERN_SECTOR = 4,
        [Description("Random data1")] 
        DATAPATTERN_RANDOM1 = 5,
        [Description("Random data2")] 
        DATAPATTERN_RANDOM2 = 6,
        /// <summary>
        /// For the binary patterns, the Description gives the hex unit the pattern is built from,
        /// such as 55h or 0000FFFFh; these units are one to four bytes wide.
        /// </summary>
        [Description("Binary data1(55h)")] 
        DATAPATTERN_BINARY1 = 7,
        [Description("Binary data2(AAh)")] 
        DATAPATTERN_BINARY2 = 8,
        [Description("Binary data1(33h)")] 
        DATAPATTERN_BINARY3 = 9,
        [Description("Binary data2(CCh)")] 
        DATAPATTERN_BINARY4 = 10,
        [Description("Binary data1(0Fh)")] 
        DATAPATTERN_BINARY5 = 11,
        [Description("Binary data2(F0h)")] 
        DATAPATTERN_BINARY6 = 12,
        [Description("Binary data1(00FFh)")] 
        DATAPATTERN_BINARY7 = 13,
        [Description("Binary data2(FF00h)")] 
        DATAPATTERN_BINARY8 = 14,
        [Description("Binary data1(0000FFFFh)")] 
        DATAPATTERN_BINARY9 = 15,
        [Description("Binary data2(FFFF0000h)")] 
        DATAPATTERN_BINARY10 = 16,
        /// <summary>
        /// 255 lies outside the 0–16 range of real patterns, so it can mark an unset or unknown
        /// pattern without colliding with a defined one.
        /// </summary>
        [Description("Undefined")] 
        DATAPATTERN_UNDEFINED = 255
    }
}
