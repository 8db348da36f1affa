// Stands in for the maker's BPListParser.dll, which ProtobufParser loads by name at run time
// to decode the Apple property lists (binary or XML) embedded in protobuf fields.
// The plist itself is read by the plist-cil package; this file only hands its values on as plain .NET values.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Claunia.PropertyList;

namespace BPListParser
{
    public class Class1
    {
        private Dictionary<object, object> plistDictionary = new Dictionary<object, object>();

        public void ParseBPList(byte[] fileBytes, string filePath, bool embedded, bool alts)
        {
            //embedded and alts are passed by ProtobufParser; this stand-in has no use for them
            var root = PropertyListParser.Parse(fileBytes ?? File.ReadAllBytes(filePath));
            plistDictionary = (Dictionary<object, object>)ToPlainValue(root);
        }

        public object ReturnEntireDictionary()
        {
            return plistDictionary;
        }

        private static object ToPlainValue(NSObject value)
        {
            switch (value)
            {
                case NSDictionary dictionary:
                    return dictionary.ToDictionary(entry => (object)entry.Key, entry => ToPlainValue(entry.Value));
                case NSArray array:
                    return array.Select(ToPlainValue).ToList();
                case NSNumber number:
                    return number.isBoolean() ? number.ToBool() : number.isInteger() ? number.ToLong() : (object)number.ToDouble();
                case NSString text:
                    return text.Content;
                case NSDate date:
                    return date.Date;
                case NSData data:
                    return data.Bytes;
                default:
                    return value.ToString();
            }
        }
    }
}
