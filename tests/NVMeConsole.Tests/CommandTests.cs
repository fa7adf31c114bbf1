/*
 * Runs console commands through a Miniscript.Interpreter and checks the text they print. Run sends
 * Console.Out to a StringWriter, turns each line's 0x words into decimal with
 * ZalmetraConsole.HexToDecimal, and feeds the lines one by one to a single interpreter, so
 * variables carry over from line to line. Selected builds on Run by first putting SelectDevice(0)
 * in front of the lines, and Configured builds on Selected by also putting ConfigDevice(31, 31, 3,
 * 63) in front. The selected device and the data buffer are static (Program.selectedNVMeDevice,
 * HostInfo.device, DataMem.dataMem), so a test that clears them changes what later lines and later
 * Run calls see.
 */
using System;
using System.IO;
using System.Linq;
using NVMeConsole.ZalmetraScript;
using Xunit;

namespace NVMeConsole.Tests
{
    /// <summary>
    /// The console's commands, typed as the prompt passes them on (0x words made decimal first),
    /// on controller 0 of the stand-in.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Runs the lines through one interpreter and gives everything they print.
        /// </summary>
        static string Run(params string[] lines)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Both output callbacks are Console.WriteLine, which writes to whatever
                // Console.Out is when it is called, so errors and printed text both land in the
                // StringWriter set just above.
                var repl = new Miniscript.Interpreter(null, Program.selectedNVMeDevice, Console.WriteLine, Console.WriteLine);
                // Without this, the value of a top-level bare expression such as BitOr32(1, 16) is
                // not printed, and the bit-operation tests read those printed values.
                repl.implicitOutput = Console.WriteLine;
                foreach (string line in lines) repl.REPL(ZalmetraConsole.HexToDecimal(line));
            }
            finally
            {
                // The console is restored even if a line throws out of REPL; otherwise later tests
                // would write into this test's StringWriter.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Runs the lines after selecting controller 0 (and configuring it).
        /// </summary>
        static string Selected(params string[] lines)
        {
            // The value is thrown away; the property is read only for what reading it does, and
            // that happens before SelectDevice(0) runs.
            _ = TestHost.System;
            return Run(new[] { "SelectDevice(0)" }.Concat(lines).ToArray());
        }

        static string Configured(params string[] lines) => Selected(new[] { "ConfigDevice(31, 31, 3, 63)" }.Concat(lines).ToArray());

        /// <summary>
        /// Output ends with a newline, so the split leaves an empty last element; that is the
        /// trailing "" expected in the bit-operation test.
        /// </summary>
        static string[] Lines(string output) => output.Split(Environment.NewLine);

        [Fact]
        public void HexToDecimalConvertsEachWordWhole()
        {
            // Only a word that is a 0x number as a whole changes: 0x10 becomes 16, but in a0x1 the
            // 0x1 sits inside a longer word and stays as it is.
            Assert.Equal("BitOr32(1, 16) + a0x1", ZalmetraConsole.HexToDecimal("BitOr32(0x1, 0x10) + a0x1"));
        }

        [Fact]
        public void BitOperationsGiveUnsigned32BitResults()
        {
            string output = Run("BitOr32(0x1, 0x10)", "BitNot32(0)", "BitShiftLeft32(1, 31)", "BitShiftLeft32(0xFFFFFFFF, 4)",
                "BitAnd32(0xF0, 0x3C)", "BitXor32(0xF0, 0x3C)", "BitShiftRight32(0x80000000, 31)");
            // All results are unsigned 32-bit values: BitNot32(0) gives 4294967295, not -1;
            // 0xFFFFFFFF shifted left by 4 drops its top bits and gives 0xFFFFFFF0 = 4294967280;
            // 0xF0 AND 0x3C is 0x30 = 48, and 0xF0 XOR 0x3C is 0xCC = 204.
            Assert.Equal(new[] { "17", "4294967295", "2147483648", "4294967280", "48", "204", "1", "" }, Lines(output));
        }

        [Fact]
        public void SelectConfigureAndListQueues()
        {
            // The two bad indexes, device 5 and submission queue 9, must each give a runtime
            // error, and the lines after each error must still run in the same interpreter.
            string output = Selected("SelectDevice(5)", "ListDevice", "ConfigDevice(31, 31, 3, 63)",
                "ListQueue", "ListSQE(0)", "ListCQE(0)", "ListSQE(9)");
            Assert.Contains("  Device 1", output);
            Assert.Contains("Selected Device 0: Red Hat", output);
            Assert.Contains("Runtime Error: There is no device 5", output);
            Assert.Contains("* Device 0", output);
            Assert.Contains("Controller  : Ready\nAdmin Queue : Ready\nData Buffer : Ready".Replace("\n", Environment.NewLine), output);
            // The last ConfigDevice argument is 63, and the queue list has to show the size as 64.
            Assert.Contains("SQ   4  size    64  CQ   4", output);
            Assert.Contains("CQ   4  size    64", output);
            Assert.Contains("Set Features", output);
            Assert.Contains("Create I/O Completion Queue", output);
            Assert.Contains("Create I/O Submission Queue", output);
            Assert.Contains("Successful Completion", output);
            Assert.Contains("Runtime Error: There is no submission queue 9", output);
        }

        [Fact]
        public void DeviceCommandsNeedASelectedDevice()
        {
            // Both static fields are cleared so that no device selected by an earlier test
            // remains; each of the two commands must then print its own "No device is selected"
            // line.
            Program.selectedNVMeDevice = null;
            Miniscript.HostInfo.device = null;
            string output = Run("ConfigDevice(31, 31, 3, 63)", "ListQueue");
            Assert.Equal(2, Lines(output).Count(l => l.StartsWith("Runtime Error: No device is selected")));
        }

        [Fact]
        public void IdentifyThroughSubmitTailSync()
        {
            // Opcode 6 is Identify. In the first command CDW10 = 1 asks for the controller data.
            // The second command leaves CDW10 at 0 and sets NSID = 1, which asks for the data of
            // namespace 1; that is where NN, NSZE and LBAF0 come from.
            string output = Configured("s = Sqe_GetEntry(0)", "s.OPC = 6", "s.CDW10 = 1", "DataMem_Assign(s, 4096)",
                "c = Sqe_SubmitTailSync(s)", "Sqe_Dump(s)", "Cqe_Dump(c)", "BitAnd32(DataMem_Read32(0), 0xFFFF)", "DataMem_Dump",
                "DataMem_HumanReadable", "n = Sqe_GetEntry(0)", "n.OPC = 6", "n.NSID = 1", "DataMem_Assign(n, 4096)",
                "c = Sqe_SubmitTailSync(n)", "DataMem_HumanReadable");
            Assert.Contains("Successful Completion", output);
            Assert.Contains("OPC   06 (Identify)", output);
            // 0x1B36 prints as 6966: the low 16 bits of the first dword of the controller Identify
            // data, read with BitAnd32(..., 0xFFFF).
            Assert.Contains(0x1B36.ToString(), Lines(output));
            Assert.Matches(@"00000010: .*Stand-in", output);
            Assert.Matches(@"VID +: 1B36 ", output);
            Assert.Matches(@"NN +: 1 ", output);
            Assert.Matches(@"NSZE +: 2000 ", output);
            Assert.Matches(@"LBAF0 +: 90000 ", output);
        }

        [Fact]
        public void WriteThenReadGivesBackTheSameBytes()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string written = Path.Combine(dir, "written.bin"), read = Path.Combine(dir, "read.bin");
            var bytes = new byte[1024];
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(written, bytes);
            // Opcode 1 is Write and opcode 2 is Read. CDW12 = 1 is a zero-based block count, so
            // two blocks are moved. The Write32 at offset 0 changes the buffer after it was loaded
            // from the file, so the device must receive the changed bytes.
            string output = Configured("w = Sqe_GetEntry(1)", "w.OPC = 1", "w.NSID = 1", "w.CDW12 = 1", "DataMem_Assign(w, 1024)",
                $"DataMem_FromFile(\"{written}\")", "DataMem_Write32(0, 0xA5A5A5A5)", "c = Sqe_SubmitTailSync(w)",
                "r = Sqe_GetEntry(1)", "r.OPC = 2", "r.NSID = 1", "r.CDW12 = 1", "DataMem_Assign(r, 1024)", "c = Sqe_SubmitTailSync(r)",
                $"DataMem_ToFile(\"{read}\")", "DataMem_Read32(0)");
            // The expected file is the random bytes with their first four bytes replaced by
            // 0xA5A5A5A5. Each of those bytes is A5, so byte order does not matter.
            BitConverter.GetBytes(0xA5A5A5A5).CopyTo(bytes, 0);
            Assert.Equal(bytes, File.ReadAllBytes(read));
            // 0xA5A5A5A5 prints in decimal as 2779096485; it is read back from the buffer filled
            // by the Read command.
            Assert.Contains("2779096485", Lines(output));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void EntryAndBufferErrorsAreReported()
        {
            // Selection and configuration are set up first. Clearing DataMem.dataMem afterwards
            // makes the first DataMem_Dump find no buffer.
            Configured();
            Miniscript.DataMem.dataMem = null;
            // The size 3000000 must be refused, the 512-byte assignment must succeed, and opcode
            // 0x7F must come back as an invalid opcode, so the submit reports a failed command.
            string output = Run("DataMem_Dump", "Sqe_GetEntry(9)", "x = Sqe_GetEntry(1)", "DataMem_Assign(x, 3000000)",
                "DataMem_Assign(x, 512)", "x.OPC = 0x7F", "c = Sqe_SubmitTailSync(x)", "DataMem_HumanReadable");
            Assert.Contains("Runtime Error: No data buffer is assigned", output);
            Assert.Contains("Runtime Error: There is no submission queue 9", output);
            Assert.Contains("Runtime Error: Size 3000000 is too large", output);
            Assert.Contains("Invalid Command Opcode", output);
            Assert.Contains("Runtime Error: Command is not successful.", output);
        }

        [Fact]
        public void PCMemRoundTrip()
        {
            string path = Path.GetTempFileName();
            // PCMem blocks are passed around as a value (p). Reading after PCMem_Free(p) must
            // report that the block is gone.
            string output = Selected("p = PCMem_Assign(8192)", "PCMem_Write32(p, 4, 7)", "PCMem_Read32(p, 4)",
                $"PCMem_ToFile(p, \"{path}\")", "PCMem_Free(p)", "PCMem_Read32(p, 4)");
            Assert.Contains("bytes at physical 0x", output);
            Assert.Contains("7", Lines(output));
            Assert.Equal(8192, File.ReadAllBytes(path).Length);
            // The value 7 was written as a 32-bit value at offset 4. The file holds the whole
            // 8192-byte block, and byte 4 of the file must be 7.
            Assert.Equal(7, File.ReadAllBytes(path)[4]);
            Assert.Contains("Runtime Error: There is no PCMem block", output);
            File.Delete(path);
        }
    }
}
