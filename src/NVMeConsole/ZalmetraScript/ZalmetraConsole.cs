/*
 * Runs an interactive console for a small scripting interpreter that works on NVMe devices. The
 * constructor builds the interpreter, sends all of its output to standard output, sets up history
 * and tab completion, and then reads lines until input ends or the user types exit. Every line
 * goes through HexToDecimal before the interpreter sees it. When Program.ExecuteScript is set, the
 * file at Program.ScriptPath is run after that line. ConsoleScriptRun is a separate blocking loop
 * that runs lastLine each time the shared static event is signalled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Management;
using System.Threading;
using System.Text.RegularExpressions;
using Zalmetra.Core.Hardware;
using NVMeCraft.DataStructure;
using NVMeCraft.Hardware;
using Serilog;
using HardwareHelperLib;
using Zalmetra.Core.Utilities;
using NVMeCraft;

namespace NVMeConsole.ZalmetraScript
{
    public class ZalmetraConsole
    {
        public Miniscript.Interpreter ConsoleRepl = null;
        public Thread ConsoleScriptThread = null;
        readonly string strDriverTarget = Environment.SystemDirectory + @"\drivers\ZalmetraMon.sys";

        NVMeDevice device;
        private FixedSizedQueue<string> ScriptLines = new FixedSizedQueue<string>(30);
        private int currIdx = 0;
        private string lastLine = "";
        /// <summary>
        /// Static, so all instances share it; ConsoleScriptRun waits on it and resets it after each
        /// wake-up, so one signal releases one pass of that loop.
        /// </summary>
        private static ManualResetEvent mre = new ManualResetEvent(false);

        public ZalmetraConsole()
        {
            // Clearing the selection here leaves device null, so the interpreter starts with no
            // device bound.
            Program.selectedNVMeDevice = null;
            device = Program.selectedNVMeDevice;

            if (ConsoleRepl == null)
            {
                // AppendLine is passed for both output callbacks and for implicit output, so every
                // interpreter message becomes one console line.
                ConsoleRepl = new Miniscript.Interpreter(null, device, AppendLine, AppendLine);
                ConsoleRepl.implicitOutput = AppendLine;
                ConsoleRepl.clearScreen = null;
            }

            IList<string> history = new List<string>();
            history.Add("");
            ReadLine.AddHistory(history.ToArray());
            ReadLine.AutoCompletionHandler = new AutoCompletionHandler();

            // Consume Control+C as input rather than process signal
            Console.TreatControlCAsInput = true;

            for (;;)
            {
                // Read the user input and return control to the editor.
                string input = "";
                // The ">>> " prompt means the interpreter is still waiting for the rest of an
                // unfinished statement.
                if (ConsoleRepl.NeedMoreInput())
                {
                    input = ReadLine.Read(">>> ");
                }
                else
                {
                    input = ReadLine.Read("> ");
                }
                // A null read ends the loop, and the constructor returns without the exit cleanup
                // or the farewell message.
                if (input == null) break;

                if (input.Trim() != "")
                {
                    history.Add(input);
                    ReadLine.AddHistory(history.ToArray());
                }
                
                // Only the exact text "exit" matches. It frees resources on every Zalmetra NVMe
                // device in the system list, not just the selected one.
                if (input == "exit")
                {
                    foreach (var dev in Program.system.lstDevice)
                    {
                        if (dev.IsZalmetraNVMeDevice())
                        {
                            dev.FreeNVMeDeviceResources();
                        }
                    }
                    Console.WriteLine("Bye!");
                    return;
                }

                // replace "0x" Hex to decimal
                input = HexToDecimal(input);

                // Example: typing "x = 0x1F" reaches the interpreter as "x = 31".
                ConsoleRepl.REPL(input, 1000);
                // This is checked after every line, so a command that sets the flag has its script
                // run right away; the flag is cleared on every pass, and a missing file makes
                // File.ReadAllText throw out of the constructor.
                if (Program.ExecuteScript)
                {
                    string inputbatch = File.ReadAllText(Program.ScriptPath);

                    // input script replace "0x" Hex to decimal
                    inputbatch = HexToDecimal(inputbatch);

                    ConsoleRepl.REPL(inputbatch, 1000);
                }
                Program.ExecuteScript = false;
            }
        }
        
        /// <summary>
        /// Rewrites each hexadecimal literal with a lowercase 0x prefix into decimal and leaves all
        /// other text unchanged. The line is split on the delimiters to find candidate words, and
        /// each qualifying word is then replaced throughout the whole line. Example: "Read32(0x10,
        /// 0xA)" yields the words "0x10" and "0xA" and becomes "Read32(16, 10)". A repeated word is
        /// fully replaced on its first visit, so later visits find nothing left to change. "0X" is
        /// not recognised, and more than 16 hex digits make Convert.ToUInt64 throw.
        /// </summary>
        internal static string HexToDecimal(string line)
        {
            char[] delimiterChars = { ',', ' ' ,'|','\\', ' ', '(', ')','[', ']', '{', '}','+','-','*','/','?','<','>','!','~','.','\r','\n' };

            // find "0x" and replace
            string[] parsedData = line.Split(delimiterChars);

            foreach (var word in parsedData)
            {
                if (word.StartsWith("0x") && word.IsHexString())
                {
                    ulong myUInt64 = Convert.ToUInt64(word, 16);
                    string myUInt64Str = $"{myUInt64}";
                    // Only whole words are replaced, so "0x1" leaves "0x10" alone.
                    line = Regex.Replace(line, $@"(?<![0-9A-Za-z_]){word}(?![0-9A-Za-z_])", myUInt64Str);
                }
            }

            return line;
        }

        /// <summary>
        /// Never returns. Each pass prints a prompt matching the interpreter's state, blocks until
        /// the event is signalled and resets it, then copies the queue's Count into currIdx. It
        /// runs lastLine once if it is non-empty and clears it so the same text is not run twice.
        /// </summary>
        public void ConsoleScriptRun(int idx)
        {
            while (true)
            {
                AppendLine((ConsoleRepl.NeedMoreInput() == true) ? ">>> " : "> ");
                mre.WaitOne();
                mre.Reset();

                currIdx = ScriptLines.Count;

                if (lastLine != "")
                {
                    ConsoleRepl.REPL(lastLine, 1000);
                    lastLine = "";
                }
            }
        }

        public void AppendLine(string str)
        {
            Console.WriteLine(str);
        }
    }
    
    /// <summary>
    /// Supplies command names to the line editor. GetSuggestions checks only how the whole entered
    /// text begins, not the word at the cursor index. It matches only the listed capitalizations,
    /// so "LIST" gets nothing. A matching prefix returns that family's full name list, and any
    /// other text returns null.
    /// </summary>
    class AutoCompletionHandler : IAutoCompleteHandler
    {
        // characters to start completion from
        public char[] Separators { get; set; } = new char[] { ' ', '.', '/', '\\', ':', '(' };

        // text - The current text entered in the console
        // index - The index of the terminal cursor within {text}
        public string[] GetSuggestions(string text, int index)
        {
            if (text.StartsWith("List") || text.StartsWith("list"))
            {
                return new[] {"ListDevice","ListQueue","ListSQE","ListCQE"};
            }
            else if (text.StartsWith("Select") || text.StartsWith("select"))
            {
                return new[] {"SelectDevice"};
            }
            else if (text.StartsWith("Config") || text.StartsWith("config"))
            {
                return new[] {"ConfigDevice"};
            }
            else if (text.StartsWith("Bit") || text.StartsWith("bit"))
            {
                return new[] {"BitOr32","BitAnd32","BitOr32","BitXor32","BitNot32","BitShiftLeft32","BitShiftRight32"};
            }
            else if (text.StartsWith("Sqe") || text.StartsWith("sqe"))
            {
                return new[] {"Sqe_GetEntry","Sqe_Dump","Sqe_SubmitTailSync"};
            }
            else if (text.StartsWith("Cqe") || text.StartsWith("cqe"))
            {
                return new[] {"Cqe_GetEntry","Cqe_Dump"};
            }
            else if (text.StartsWith("DataMem") || text.StartsWith("datamem") || text.StartsWith("Datamem"))
            {
                return new[] {"DataMem_Assign","DataMem_Dump","DataMem_HumanReadable","DataMem_FromFile","DataMem_ToFile","DataMem_Write32","DataMem_Read32"};
            }
            else if (text.StartsWith("PCMem") || text.StartsWith("pcmem") || text.StartsWith("PcMem"))
            {
                return new[] {"PCMem_Assign","PCMem_Dump","PCMem_Free","PCMem_FromFile","PCMem_ToFile","PCMem_Write32","PCMem_Read32"};
            }

            else
            {
                return null;
            }        
        }
    }
}
