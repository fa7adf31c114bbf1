using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BeeSchema;
using Xunit;

namespace NVMeConsole.Tests
{
    public class HumanReadableTests
    {
        static Schema Load(string file)
        {
            var stream = typeof(Program).Assembly.GetManifestResourceStream("NVMeConsole.DataParseFormat." + file);
            Assert.NotNull(stream);
            using (var reader = new StreamReader(stream))
                return Schema.FromStream(reader);
        }

        [Theory]
        [InlineData("IdentifyControllerDataStructure.bee")]
        [InlineData("IdentifyNamespaceDataStructure.bee")]
        public void SchemaFieldsAddUpTo4096Bytes(string file)
        {
            // A longer buffer than the structure: parsing must stop at exactly 4096 bytes.
            var data = new MemoryStream(new byte[8192]);
            Load(file).Parse(data);
            Assert.Equal(4096, data.Position);
        }

        [Fact]
        public void IdentifyControllerFieldsPrint()
        {
            var data = new byte[4096];
            data[0] = 0x36; data[1] = 0x1B;                    // VID 1B36
            Encoding.ASCII.GetBytes("SN01").CopyTo(data, 4);   // SN
            data[516] = 1;                                     // NN 1
            var results = Load("IdentifyControllerDataStructure.bee").Parse(new MemoryStream(data));

            // WriteResults is the console's printer for these results.
            var write = typeof(Program).Assembly.GetType("NVMeConsole.ZalmetraScript.ZalmetraConsoleHumanReadable")
                .GetMethod("WriteResults", BindingFlags.NonPublic | BindingFlags.Static);
            var output = new StringWriter();
            var saved = Console.Out;
            Console.SetOut(output);
            try { write.Invoke(null, new object[] { results, 0 }); }
            finally { Console.SetOut(saved); }
            var lines = output.ToString().Split('\n').Select(l => l.TrimEnd()).ToList();

            Assert.Contains(lines, l => l.Contains("PCI Vendor ID VID") && l.EndsWith(": 1B36"));
            Assert.Contains(lines, l => l.Contains("|- SN[0]") && l.EndsWith(": 53          S"));
            Assert.Contains(lines, l => l.Contains("Number of Namespaces NN") && l.EndsWith(": 1"));
            Assert.DoesNotContain(lines, l => l.Contains("SKIP"));
        }
    }
}
