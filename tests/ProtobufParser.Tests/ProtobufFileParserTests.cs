/*
 * Unit tests that feed ProtobufFileParser hand-built protobuf bytes, written as hex, and check
 * what it returns. The decoded dictionary uses field numbers as string keys, lists for repeated
 * fields and dictionaries for nested messages. Other tests cover the raw-byte dictionary, FindKey
 * paths, alternates, plists decoded through BPListParser, truncated input, the icon and IsUnicode.
 * Each Parse call builds a fresh parser, so no test sees another's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Claunia.PropertyList;
using ProtobufParser;
using Xunit;

namespace ProtobufParser.Tests
{
    public class ProtobufFileParserTests
    {
        //20 = 7, 1 = 150, 2 = "hello", 3 = {2 = 1}, 4 = {1 = 42}, 3 = {2 = 2}
        private const string Sample = "A00107" + "089601" + "120568656C6C6F" + "1A021001" + "2202082A" + "1A021002";

        private static ProtobufFileParser Parse(string hex, bool alts = false)
        {
            var parser = new ProtobufFileParser();
            parser.ParseProtobuf(Convert.FromHexString(hex), null, alts);
            return parser;
        }

        /// <summary>
        /// Runs once per input route. In the file route the temp file is deleted right after
        /// ParseProtobuf, so the parse must have finished reading it by then.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DecodesFieldsFromFileOrBytes(bool fromFile)
        {
            var parser = new ProtobufFileParser();
            if (fromFile)
            {
                var path = Path.GetTempFileName();
                File.WriteAllBytes(path, Convert.FromHexString(Sample));
                parser.ParseProtobuf(null, path, false);
                File.Delete(path);
            }
            else
            {
                parser.ParseProtobuf(Convert.FromHexString(Sample), null, false);
            }

            var dict = (Dictionary<string, object>)parser.ReturnEntireDictionary();
            // Sample starts with field 20, yet its key comes last, so keys are expected in
            // field-number order rather than in the order they appear in the bytes.
            Assert.Equal(new[] { "1", "2", "3", "4", "20" }, dict.Keys);
            Assert.Equal(150L, dict["1"]);
            // Length-delimited field 2 comes back as a byte array, not as a string.
            Assert.Equal("hello", Encoding.ASCII.GetString((byte[])dict["2"]));
            // Field 3 occurs twice in Sample, so its value is a list, and index 1 holds the second
            // message.
            var repeated = (List<object>)dict["3"];
            Assert.Equal(2L, ((Dictionary<string, object>)repeated[1])["2"]);
            Assert.Equal(42L, ((Dictionary<string, object>)dict["4"])["1"]);
            Assert.Equal(7L, dict["20"]);
        }

        [Fact]
        public void AlternatesGiveA64BitFieldAsDouble()
        {
            var dict = (Dictionary<string, object>)Parse("1A09" + "09000000000000F83F", true).ReturnEntireDictionary();
            var nested = (Dictionary<string, object>)dict["3"];
            // With alternates, the 64-bit field keeps its raw bits as an unsigned 64-bit value
            // under "1" and adds the double reading under "1 (alternate)".
            Assert.Equal(BitConverter.ToUInt64(BitConverter.GetBytes(1.5)), nested["1"]);
            Assert.Equal(1.5, nested["1 (alternate)"]);

            //repeated fields in a nested message keep every alternate
            dict = (Dictionary<string, object>)Parse("1A1A" + "09000000000000F83F" + "09000000000000F03F" + "12026869" + "12026861", true).ReturnEntireDictionary();
            nested = (Dictionary<string, object>)dict["3"];
            // When a field repeats inside the nested message, the alternates are gathered into a
            // list in order, and byte fields give byte-array alternates.
            Assert.Equal(new List<object> { 1.5, 1.0 }, nested["1 (alternate)"]);
            Assert.Equal(new List<object> { "hi"u8.ToArray(), "ha"u8.ToArray() }, nested["2 (alternate)"]);
        }

        [Fact]
        public void TopLevel32BitAndRepeatedFieldsAreKept()
        {
            var dict = (Dictionary<string, object>)Parse("0805" + "150000C03F" + "1809" + "150000803F" + "180A" + "2204" + "08010802").ReturnEntireDictionary();
            Assert.Equal(new[] { "1", "2", "3", "4" }, dict.Keys);
            // Without alternates, 32-bit fields stay as raw four-byte arrays, and the repeated
            // field 2 gives a list of both.
            Assert.Equal(new List<object> { new byte[] { 0x00, 0x00, 0xC0, 0x3F }, new byte[] { 0x00, 0x00, 0x80, 0x3F } }, dict["2"]);
            Assert.Equal(new List<object> { 9L, 10L }, dict["3"]);
            Assert.Equal(new List<object> { 1L, 2L }, ((Dictionary<string, object>)dict["4"])["1"]);
            // Empty input gives an empty dictionary rather than an error.
            Assert.Empty((Dictionary<string, object>)Parse("").ReturnEntireDictionary());
        }

        [Fact]
        public void BinaryDictionaryHoldsRawBytes()
        {
            var binary = (Dictionary<string, object>)Parse(Sample).ReturnEntireBinaryDictionary();
            // The binary dictionary keeps each field's varint bytes as ints. For example, 150 =
            // 1×128 + 22, so the low seven bits (22) plus the continuation bit give 0x96, followed
            // by 0x01.
            Assert.Equal(new List<int> { 0x96, 0x01 }, binary["1"]);
            Assert.Equal(new List<int> { 42 }, ((Dictionary<string, object>)binary["4"])["1"]);
        }

        [Fact]
        public void BinaryDictionaryKeepsRepeatedNestedMessagesAsList()
        {
            // Three repeated field-5 messages inside field 2 stay as a list of three dictionaries,
            // and the third holds 3.
            var binary = (Dictionary<string, object>)Parse("0801" + "120C" + "2A020801" + "2A020802" + "2A020803").ReturnEntireBinaryDictionary();
            var items = (List<object>)((Dictionary<string, object>)binary["2"])["5"];
            Assert.Equal(3, items.Count);
            Assert.Equal(new List<int> { 3 }, ((Dictionary<string, object>)items[2])["1"]);
        }

        [Fact]
        public void FindKeyFollowsPathsAndAlternates()
        {
            var parser = Parse(Sample);
            // Backslash path segments step into field 3, then list index 0, then field 2. A path
            // that leads nowhere gives null, not an exception.
            Assert.Equal(1L, parser.FindKey(@"3\0\2", false));
            Assert.Null(parser.FindKey(@"4\9", false));

            parser = Parse("0A026869" + "1005", true);
            Assert.Equal(new byte[] { 0x68, 0x69 }, parser.FindKey("1", true));
        }

        [Fact]
        public void EmbeddedPlistsDecodeThroughBPListParser()
        {
            var plist = new NSDictionary();
            plist.Add("name", "plist");
            plist.Add("items", new NSArray(new NSString("a"), new NSString("b")));
            var binaryPlist = BinaryPropertyListWriter.WriteToArray(plist);
            var xmlPlist = Encoding.UTF8.GetBytes(plist.ToXmlPropertyList());
            using var message = new MemoryStream();
            // Tag 0x12 is field 2 with wire type 2. The one length byte serves as a single-byte
            // varint, so the binary plist must stay under 128 bytes.
            message.Write(new byte[] { 0x12, (byte)binaryPlist.Length });
            message.Write(binaryPlist);
            // Tag 0x1A is field 3. The length is written as a two-byte varint covering up to
            // 16383, e.g. a length of 300 gives 0xAC then 0x02.
            message.Write(new byte[] { 0x1A, (byte)(xmlPlist.Length & 0x7F | 0x80), (byte)(xmlPlist.Length >> 7) });
            message.Write(xmlPlist);

            var parser = new ProtobufFileParser();
            parser.ParseProtobuf(message.ToArray(), null, false);
            var dict = (Dictionary<string, object>)parser.ReturnEntireDictionary();
            foreach (var tag in new[] { "2", "3" })
            {
                var decoded = (Dictionary<object, object>)dict[tag];
                Assert.Equal("plist", decoded["name"]);
                // Class1 does not add a "BPList" entry, so this true marker is expected from
                // ProtobufFileParser on each decoded plist.
                Assert.Equal(true, decoded["BPList"]);
            }
            // The path walks into the plist by its string key, then into the array by index.
            Assert.Equal("b", parser.FindKey(@"3\items\1", false));
        }

        [Fact]
        public void FieldRunningPastTheEndThrows()
        {
            // A length of 5 is declared but only one byte follows.
            Assert.Throws<InvalidDataException>(() => Parse("0A0501"));
        }

        [Fact]
        public void GetHDIconReturnsThePng()
        {
            var icon = (byte[])new ProtobufFileParser().GetHDIcon();
            // These four bytes open the standard PNG signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, icon[..4]);
        }

        [Fact]
        public void IsUnicodeTellsNonAsciiText()
        {
            Assert.True(ProtobufFileParser.IsUnicode("café"));
            Assert.False(ProtobufFileParser.IsUnicode("cafe"));
        }
    }
}
