// Does the host program's part: loads the parser, reads its identity, parses a file and prints what comes back.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using ProtobufParser;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Example FILE [--alternates] [KEY...]");
                return 1;
            }

            // The path is made absolute before the current directory changes below, since a
            // relative path would then resolve against the program's own folder.
            var path = Path.GetFullPath(args[0]);
            // "--alternates" only counts in second position. Given as "a.pb 3 --alternates", it
            // leaves alternates off and is looked up as a key.
            var alternates = args.Length > 1 && args[1] == "--alternates";
            var keys = args.Skip(alternates ? 2 : 1);

            //the host keeps BPListParser.dll beside itself, and the parser loads it by that relative name
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);

            var parser = new ProtobufFileParser();
            Console.WriteLine("name: " + parser.IdentifyParser());
            Console.WriteLine("class: " + parser.IdentifyParserClass());
            Console.WriteLine("version: " + parser.IdentifyParserVersion());
            Console.WriteLine("description: " + parser.DLLDescription());
            Console.WriteLine("icon: " + ((byte[])parser.GetHDIcon()).Length + " bytes");

            // With null bytes the parser reads from the path, as the file route in the tests also
            // does.
            parser.ParseProtobuf(null, path, alternates);
            Console.Write("dictionary:");
            Print(parser.ReturnEntireDictionary(), "  ");
            Console.Write("binary dictionary:");
            Print(parser.ReturnEntireBinaryDictionary(), "  ");

            foreach (var key in keys)
            {
                Console.Write(key + ":");
                // A key may be a backslash path such as 3\0\2 into nested fields and list indexes.
                Print(parser.FindKey(key, true), "  ");
            }
            return 0;
        }

        /// <summary>
        /// Prints value on the caller's label line, or a newline and then indented children. The
        /// byte[] case must come before IList, since arrays are ILists and would otherwise print
        /// one indexed line per byte.
        /// </summary>
        private static void Print(object value, string indent)
        {
            switch (value)
            {
                case null:
                    Console.WriteLine(" null");
                    break;
                case byte[] bytes:
                    Console.WriteLine(" " + Convert.ToHexString(bytes));
                    break;
                case IDictionary dictionary:
                    Console.WriteLine();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        Console.Write(indent + entry.Key + ":");
                        Print(entry.Value, indent + "  ");
                    }
                    break;
                case IList list:
                    Console.WriteLine();
                    for (int i = 0; i < list.Count; i++)
                    {
                        Console.Write(indent + "[" + i + "]:");
                        Print(list[i], indent + "  ");
                    }
                    break;
                default:
                    // Numbers, booleans and dates print through ToString, in the current culture's
                    // format.
                    Console.WriteLine(" " + value);
                    break;
            }
        }
    }
}
