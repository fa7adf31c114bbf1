/*
 * Checks that the embedded .bee schemas for the Identify Controller and Identify Namespace data
 * describe exactly 4096 bytes each.
 */
using System.IO;
using BeeSchema;
using Xunit;

namespace NVMeConsole.Tests
{
    public class HumanReadableTests
    {
        static Schema Load(string file)
        {
            // The lookup name joins NVMeConsole.DataParseFormat with the file name, so a renamed
            // or moved resource yields null and fails the NotNull check.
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
            // Parsing only advances the stream by the fields the schema declares, so the final
            // position is the schema's total size.
            Load(file).Parse(data);
            Assert.Equal(4096, data.Position);
        }
    }
}
