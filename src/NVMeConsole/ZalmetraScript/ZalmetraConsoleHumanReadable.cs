/*
 * Prints the data buffer of a completed NVMe Identify command as a labelled list of fields. Dump
 * first checks that the buffer belongs to a submission entry whose completion reported success. It
 * then picks an embedded BeeSchema layout from the command's CNS value, parses the buffer memory
 * with it and passes the result tree to WriteResults. WriteResults prints one line per field and
 * recurses into nested groups.
 */
using BeeSchema;
using NVMeCraft.Hardware;
using System;
using System.Linq;
using System.Dynamic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace NVMeConsole.ZalmetraScript
{
    static class ZalmetraConsoleHumanReadable
    {
        /// <summary>
        /// Only admin-queue commands (Qid 0) with opcode 06h, Identify in the NVMe standard, print
        /// data. Other commands, and CNS values other than 0 and 1, return silently after the
        /// checks.
        /// </summary>
        static unsafe public void Dump(DataMemory256K datamem)
        {
            var sqe = datamem.sqe;

            if (sqe == null)
            {
                Console.WriteLine("Runtime Error: DataMem is no used.");
                return;
            }

            if (sqe.cqe == null)
            {
                Console.WriteLine("Runtime Error: Command is not completed.");
                return;
            }

            // Success is judged by exact text equality with the completion's status string.
            if (sqe.cqe.StatusString != "Successful Completion")
            {
                Console.WriteLine("Runtime Error: Command is not successful.");
                return;
            }
            
            /* If Get Controller Identify */
            if (sqe.Qid == 0 && sqe.OPC == 0x06)
            {
                // The low byte of CDW10 is the CNS field: 0 selects the namespace layout and 1
                // selects the controller layout.
                if ((sqe.CDW10 & 0xFF) == 0x00)
                {
                    var assembly = Assembly.GetExecutingAssembly();

                    string resourceName = "NVMeConsole.DataParseFormat.IdentifyNamespaceDataStructure.bee";

                    Schema schema;
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
                        schema = Schema.FromStream(reader);
                    
                    UnmanagedMemoryStream ms = null;
                    // The stream covers exactly Size bytes at the buffer's address; with a zero
                    // address it stays null and is passed to Parse as null.
                    if (datamem.LogicalAddress != 0)
                    {
                        ms = new UnmanagedMemoryStream((byte*)datamem.LogicalAddress, datamem.Size, datamem.Size, FileAccess.ReadWrite);
                    }

                    WriteResults(schema.Parse(ms));
                }

                if ((sqe.CDW10 & 0xFF) == 0x01)
                {
                    var assembly = Assembly.GetExecutingAssembly();

                    string resourceName = "NVMeConsole.DataParseFormat.IdentifyControllerDataStructure.bee";

                    Schema schema;
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
                        schema = Schema.FromStream(reader);

                    UnmanagedMemoryStream ms = null;
                    if (datamem.LogicalAddress != 0)
                    {
                        ms = new UnmanagedMemoryStream((byte*)datamem.LogicalAddress, datamem.Size, datamem.Size, FileAccess.ReadWrite);
                    }

                    WriteResults(schema.Parse(ms));
                }
            }
        }

        /// <summary>
        /// Prints each result at indent level tab and skips any entry whose name contains SKIP,
        /// along with that entry's children. Only levels 0 to 2 print a line; deeper entries print
        /// nothing but are still walked. Groups print a comment and a name, and leaves add a value.
        /// </summary>
        private static void WriteResults(ResultCollection r, int tab = 0)
        {
            foreach (var res in r)
            {
                if (res.Name.Contains("SKIP"))
                {
                    continue;
                }
                if (!res.HasChildren)
                {
                    // The value passes through its string form into a ulong and is shown as
                    // uppercase hex with no prefix, so 255 prints FF; non-numeric text makes
                    // Convert throw.
                    var tempValue = Convert.ToUInt64(res.Value.ToString());
                    string hexValue = tempValue.ToString("X");

                    if (tab == 0)
                    {
                        // The comment is right-aligned and the name left-aligned; deeper levels
                        // widen the comment column and narrow the name column.
                        Console.WriteLine(String.Format("    {0}{1, 40} {2,-20} : {3,-20}", new string('\t', 0), res.Comment, res.Name, hexValue));
                    }    
                    if (tab == 1)
                    {
                        // One-byte fields at level 1 also show the value as a character, so 65
                        // prints 41 and A.
                        if(res.TypeName == "byte")
                        {
                            Console.WriteLine(String.Format("    {0}{1, 41} {2,-19} : {3,-10}  {4}", new string('\t', 0), res.Comment, "|- " + res.Name, hexValue, (char)tempValue));
                        }
                        else
                        {
                            Console.WriteLine(String.Format("    {0}{1, 41} {2,-19} : {3,-10}", new string('\t', 0), res.Comment, "|- " + res.Name, hexValue));
                        }
                    }
                    if (tab == 2)
                    {
                        Console.WriteLine(String.Format("    {0}{1, 43} {2,-18} : {3,-10}", new string('\t', 0), res.Comment, "|- " + res.Name, hexValue));
                    }

                }
                else
                {
                    if (tab == 0)
                    {
                        Console.WriteLine(String.Format("    {0}{1, 40} {2,-20}", new string('\t', 0), res.Comment, res.Name));
                    }
                    if (tab == 1)
                    {
                        Console.WriteLine(String.Format("    {0}{1, 41} {2,-19}", new string('\t', 0), res.Comment, res.Name));
                    }
                    if (tab == 2)
                    {
                        Console.WriteLine(String.Format("    {0}{1, 43} {2,-18}", new string('\t', 0), res.Comment, res.Name));
                    }
                }

                if (res.HasChildren)
                {
                    WriteResults(res.Children, tab + 1);
                }
            }
        }
    }
}
