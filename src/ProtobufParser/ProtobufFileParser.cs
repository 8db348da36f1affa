using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ProtobufParser
{
    public class ProtobufFileParser
    {
        public string IdentifyParser()
        {
            return "ProtobufParser";
        }

        public string IdentifyParserClass()
        {
            return "HIDDEN";
        }

        public string IdentifyParserVersion()
        {
            return "4.0.1";
        }

        public string DLLDescription()
        {
            return "Binary Plist Parser is a required DLL";
        }

        private int currentPosition = 0;
        private byte[] protoBufFile;
        private Assembly assembly;
        private Type type;
        private object instance;
        private Dictionary<string, object> protoDictionary = new Dictionary<string, object>();
        private Dictionary<string, object> protoBinaryDictionary = new Dictionary<string, object>(); //stores parsed dictionary
        private bool showAlternates = false;

        //used for debugging
        private int tempGlobal = 0;

        public object GetHDIcon()
        {
            return Properties.Resources.expand;
        }

        /// <summary>
        /// Resets all state, so one instance can be reused but not shared across threads. Both
        /// dictionaries are new objects, so ones returned earlier keep the previous results.
        /// filePath is read only when fileBytes is null.
        /// </summary>
        public void ParseProtobuf(byte[] fileBytes, string filePath, bool alts)
        {
            showAlternates = alts;
            currentPosition = 0;
            protoDictionary = new Dictionary<string, object>(); //tag, value
            protoBinaryDictionary = new Dictionary<string, object>(); //tag, binary value

            if (fileBytes == null)
            {
                protoBufFile = File.ReadAllBytes(filePath);
            }
            else
            {
                protoBufFile = fileBytes;
            }

            HandleBytes();
            //handles bytes in protoBufFile and puts them in protoDictionary
        }

        public object ReturnEntireDictionary()
        {
            return protoDictionary;
        }

        public object ReturnEntireBinaryDictionary()
        {
            return protoBinaryDictionary;
        }

        /// <summary>
        /// Path segments are separated by a backslash, for example "3\0\1". Segments are numeric
        /// tags on message dictionaries, zero-based indexes on lists built from repeated tags, and
        /// string keys on plist dictionaries. Any failure, such as a non-numeric segment or a bad
        /// index, returns null. An empty key also returns null because int.Parse("") throws.
        /// </summary>
        public object FindKey(string targetKey, bool prioritizeString)
        {
            //searches the dictionary for given key and returns object
            //key syntax is \ separator
            //list indexes in key must be zero-based

            try
            {
                string[] tempKeyChain = targetKey.Split('\\');
                object testObj = protoDictionary;
                int i = 0;
                foreach (var entry in tempKeyChain)
                {
                    i++;
                    if (testObj == null)
                    {
                        return null;
                    }
                    else if (testObj.GetType() == typeof(List<object>))
                    {
                        testObj = ((List<object>)testObj)[int.Parse(entry)];
                    }
                    else
                    {
                        // Segments are parsed as int and turned back into text, so "02" finds tag
                        // "2". An "(alternate)" segment that is not last fails this parse and
                        // yields null.
                        if (testObj.GetType() == typeof(Dictionary<string, object>))
                        {
                            if (entry.Contains("(alternate)"))
                            {
                                if (i == tempKeyChain.Count() && ((Dictionary<string, object>)testObj).ContainsKey(entry))
                                {
                                    //if this is the last entry and testObj contains this entry, just return it here - we're probably looking for an (alternate) string value
                                    return ((Dictionary<string, object>)testObj)[entry];
                                }
                            }
                            else
                            {
                                // With prioritizeString, a final segment that has an "N
                                // (alternate)" sibling returns those raw bytes instead of the
                                // decoded value.
                                if (i == tempKeyChain.Count() && ((Dictionary<string, object>)testObj).ContainsKey(entry + " (alternate)") && prioritizeString)
                                {
                                    //if this is the last entry and testobj contains the "same" key entry with an "(alternate)" tag, return these result instead of parsing the below value normally
                                    return ((Dictionary<string, object>)testObj)[entry + " (alternate)"];
                                }
                            }

                            //if not, just handle regularly
                            testObj = SearchSubDictionary(int.Parse(entry), (Dictionary<string, object>)testObj);
                        }
                        else if (testObj.GetType() == typeof(Dictionary<object, object>))
                        {
                            // Any other value type leaves testObj unchanged, so segments past a
                            // leaf are ignored.
                            testObj = SearchPlistDictionary(entry, (Dictionary<object, object>)testObj);
                        }
                    }
                }

                return testObj;
            }
            catch
            {
                return null;
            }
        }

        private object SearchSubDictionary(int targetKey, Dictionary<string, object> parentNode)
        {
            if (parentNode.ContainsKey(targetKey.ToString()))
            {
                return parentNode[targetKey.ToString()];
            }
            else
            {
                return null;
            }
        }

        private object SearchPlistDictionary(string targetKey, Dictionary<object, object> parentNode)
        {
            if (parentNode.ContainsKey(targetKey))
            {
                return parentNode[targetKey];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The first value is stored bare, and a second turns it into a List&lt;object&gt;, so
        /// readers must handle both shapes. If the first value already is a List&lt;object&gt;,
        /// later values are appended to it instead of being wrapped.
        /// </summary>
        private void AddOrAppend(Dictionary<string, object> dict, string key, object value)
        {
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, value);
            }
            else if (dict[key].GetType() == typeof(List<object>))
            {
                //if repeat key and value is already a list - just add object to the list
                ((List<object>)dict[key]).Add(value);
            }
            else
            {
                //if one tag has repeat values - turn the dict value into a list containing all the repeat values
                dict[key] = new List<object>() { dict[key], value };
            }
        }

        private void HandleBytes()
        {
            while (currentPosition < protoBufFile.Length)
            {
                //variable for looping through to proper location
                int i = currentPosition;

                //calculate tag and wiretype
                //assumes first value of each block is tag (appears correct)
                //starts small and works up, assuming the first byte where the value is < 127 indicates the end of the length, 
                //as that = "0########" (first value is 0) - this is true except for 'negative' numbers, which you won't ever see here (a protobuf quirk I'm not accounting for)
                int varIntCount = 0;
                // A byte above 127 has the continuation bit set. This counts key bytes up to and
                // including the first byte of 127 or less.
                do
                {
                    i++;
                    varIntCount++;
                } while (protoBufFile[i - 1] > 127);

                byte[] tagBytes = new byte[varIntCount];
                for (int byteLoc = 0; byteLoc < varIntCount; byteLoc++)
                {
                    tagBytes[byteLoc] = protoBufFile[currentPosition + byteLoc];
                }
                var tagAndType = GetTagAndTypeFromBlock(tagBytes);

                //add length of tag to position
                currentPosition += (int)tagAndType[2];

                //get length of type
                int typeLength = GetObjectSize((int)tagAndType[1]);

                // For wire types other than length-delimited, varint, 8 and 4 bytes, only the key
                // bytes are consumed, and the loop resumes at the next byte.
                if (typeLength == -2)
                {
                    var strLengthList = new List<int>();
                    do
                    {
                        strLengthList.Add(protoBufFile[currentPosition]);
                        currentPosition++;
                    } while (Convert.ToString(protoBufFile[currentPosition - 1], 2).PadLeft(8, '0').Substring(0, 1) == "1"); //checks if first bit is 0 which indicates end of the length

                    var strLength = CalculateVarintValueAsInt64(strLengthList);
                    // Rejects a length that runs past the end before anything is allocated. Unlike
                    // inside HandleBlock, this exception is not caught and reaches the caller of
                    // ParseProtobuf.
                    if (strLength < 0 || strLength > protoBufFile.Length - currentPosition)
                    {
                        throw new InvalidDataException("Length-delimited field at position " + currentPosition + " extends past the end of the data.");
                    }

                    //extract next chunk of bytes
                    byte[] bytesExtract = new byte[strLength];
                    for (int byteLoc = 0; byteLoc < strLength; byteLoc++)
                    {
                        bytesExtract[byteLoc] = protoBufFile[currentPosition];
                        currentPosition++;
                    }

                    //handles bytes
                    var result = HandleBlock(bytesExtract, false);
                    // The same payload is decoded twice, once into values and once into raw byte
                    // forms, so protoDictionary and protoBinaryDictionary receive the same keys.
                    var resultBinary = HandleBlock(bytesExtract, true);

                    if (protoDictionary.ContainsKey(tagAndType[0].ToString()))
                    {
                        if (protoDictionary[tagAndType[0].ToString()].GetType() == typeof(List<object>))
                        {
                            //if repeat key and value is already a list - just add object to the list
                            ((List<object>)protoDictionary[tagAndType[0].ToString()]).Add(result);
                            ((List<object>)protoBinaryDictionary[tagAndType[0].ToString()]).Add(resultBinary);
                        }
                        else
                        {
                            //if one tag has repeat values - turn the dict value into a list containing all the repeat values
                            var resultList = new List<object>() { protoDictionary[tagAndType[0].ToString()], result };
                            var resultListBin = new List<object>() { protoBinaryDictionary[tagAndType[0].ToString()], resultBinary };
                            protoDictionary[tagAndType[0].ToString()] = resultList;
                            protoBinaryDictionary[tagAndType[0].ToString()] = resultListBin;
                        }
                    }
                    else
                    {
                        protoDictionary.Add(tagAndType[0].ToString(), result);
                        protoBinaryDictionary.Add(tagAndType[0].ToString(), resultBinary);
                        // At top level, an alternate is recorded only for the first occurrence of
                        // a tag; repeats never reach this branch.
                        if (showAlternates && result.GetType() != typeof(byte[]) && AreAllCharactersViewable(bytesExtract))
                        {
                            //store any viewable chars as the raw byte array
                            protoDictionary.Add(tagAndType[0].ToString() + " (alternate)", bytesExtract);
                            protoBinaryDictionary.Add(tagAndType[0].ToString() + " (alternate)", bytesExtract);
                        }
                    }
                }
                else if (typeLength == -1)
                {
                    //variable length - gets bytes as varint and calculate
                    var varintBytes = new List<int>();
                    do
                    {
                        varintBytes.Add(protoBufFile[currentPosition]);
                        currentPosition++;
                    } while (Convert.ToString(protoBufFile[currentPosition - 1], 2).PadLeft(8, '0').Substring(0, 1) == "1");

                    AddOrAppend(protoDictionary, tagAndType[0].ToString(), CalculateVarintValueAsInt64(varintBytes));
                    AddOrAppend(protoBinaryDictionary, tagAndType[0].ToString(), varintBytes);
                }
                else if (typeLength == 8 || typeLength == 4)
                {
                    byte[] bytesExtract = new byte[typeLength];
                    for (int byteLoc = 0; byteLoc < typeLength; byteLoc++)
                    {
                        bytesExtract[byteLoc] = protoBufFile[currentPosition];
                        currentPosition++;
                    }

                    AddOrAppend(protoDictionary, tagAndType[0].ToString(), bytesExtract);
                    AddOrAppend(protoBinaryDictionary, tagAndType[0].ToString(), bytesExtract);
                }
            }

            //sort the results by tag number
            Dictionary<string, int> tempDic = new Dictionary<string, int>(); //stores tags in string for sorting
            foreach (var entry in protoDictionary) //writing tags to tempDic
            {
                // Only protoDictionary is reordered here. protoBinaryDictionary keeps the order in
                // which fields appeared.
                tempDic.Add(entry.Key, int.Parse(entry.Key.Split(' ').First()));
            }
            var orderedTags = tempDic.OrderBy(x => x.Value); //sorting tags
            Dictionary<string, object> protoDictionaryTemp = new Dictionary<string, object>(); //storing sorted dictionary
            foreach (var item in orderedTags) //pulling entry from dictionary
            {
                protoDictionaryTemp.Add(item.Key, protoDictionary[item.Key]); //adding to new dictionary
            }
            protoDictionary = protoDictionaryTemp; //transferring to original dictionary
        }

        private List<object> GetTagAndTypeFromBlock(byte[] passedBytes)
        {
            //gets the tag and type for each block

            var returnList = new List<object>();
            string binaryString = Convert.ToString(passedBytes[0], 2).PadLeft(8, '0');
            Int64 tag = 0;
            int headerLength = 0;
            int wireType = 0;

            // A clear high bit means the key fits in one byte as 0TTTTWWW: four tag bits, then
            // three wire-type bits. For example, 0x12 = 00010010 gives tag 2, wire type 2.
            if (binaryString.Substring(0, 1) == "1")
            {
                //for tags over 15
                var resultTags = new List<string>();
                // Each key byte contributes its low 7 bits, least significant group first, so the
                // groups are reversed before joining. For example, 0x82 0x01 joins to "0000001" +
                // "0000010", which trims to "10000010": tag 10000 = 16, wire type 010 = 2.
                foreach (var num in passedBytes)
                {
                    resultTags.Add(Convert.ToString(num, 2).PadLeft(8, '0').Substring(1));
                }

                var combinedString = "";
                for (int i = resultTags.Count() - 1; i > -1; i--)
                {
                    combinedString += resultTags[i];
                }

                combinedString = combinedString.TrimStart('0'); //trims off the leading 0 values that come from the combination above
                // The last three bits are the wire type and everything before them is the tag.
                string tagString = combinedString.Substring(0, combinedString.Length - 3);
                tag = Convert.ToInt64(tagString, 2);
                string typeString = combinedString.Substring(combinedString.Length - 3);
                wireType = Convert.ToInt32(typeString, 2);
                headerLength = passedBytes.Count(); //this should equal the length of passedBytes in this scenario - but varies for short
            }
            else
            {
                //for tags under 15
                tag = Convert.ToInt32(binaryString.Substring(1, 4), 2);
                headerLength = 1; //this is always 1 for short tags
                wireType = Convert.ToInt32(binaryString.Substring(5), 2);
            }

            // The order is tag (Int64), wire type (int), header length (int). Callers index and
            // unbox by position, so changing the order or element types breaks their (int) casts.
            returnList.Add(tag);
            returnList.Add(wireType);
            returnList.Add(headerLength);
            return returnList; //returns tag, type, and length
        }

        private List<int> GetVarintBytes()
        {
            var returnList = new List<int>();
            do
            {
                returnList.Add(protoBufFile[currentPosition]);
            } while (Convert.ToString(protoBufFile[currentPosition], 2).PadLeft(8, '0').Substring(0, 1) == "1"); //works -test

            return returnList;
        }

        private object HandleBlock(byte[] passedBytes, bool asBinary)
        {
            // Any exception or unhandled wire type returns the whole block as its raw bytes. A
            // nested message is therefore decoded all-or-nothing, and fields already parsed are
            // dropped.
            try
            {
                //check to see if the block is a binary plist and handle it that way
                if (passedBytes.Length > 8)
                {
                    var tempString = Encoding.ASCII.GetString(passedBytes, 0, 8);
                    if (tempString == "bplist00" || tempString == "<?xml ve")
                    {
                        // Loads BPListParser.dll by a path relative to the current directory on
                        // every plist block. The result is a Dictionary<object, object>, the same
                        // for both asBinary values.
                        var assembly = Assembly.LoadFrom("BPListParser.dll");
                        var type = assembly.GetType("BPListParser.Class1");
                        var instance = Activator.CreateInstance(type);
                        type.GetMethod("ParseBPList").Invoke(instance, new object[] { passedBytes, null, true, showAlternates });

                        var resultObj = (Dictionary<object, object>)type.GetMethod("ReturnEntireDictionary").Invoke(instance, new object[] { });
                        // Add throws if the plist already has a "BPList" key, and the catch then
                        // returns raw bytes.
                        resultObj.Add("BPList", true);

                        return resultObj;
                    }
                }

                var returnDict = new Dictionary<string, object>(); //storing the output of this method for traditional parsing
                var returnDictBinary = new Dictionary<string, object>(); //storing the output of this method for binary parsing
                var localPosition = 0; //used like above "currentPosition" to track position while method iterates through block

                do
                {
                    //locates tag and type inside block - works
                    int i = localPosition;
                    int varIntCount = 0;
                    do
                    {
                        i++;
                        varIntCount++;
                    } while (passedBytes[i - 1] > 127);

                    byte[] tagBytes = new byte[varIntCount];
                    for (int byteLoc = 0; byteLoc < varIntCount; byteLoc++)
                    {
                        tagBytes[byteLoc] = passedBytes[localPosition + byteLoc];
                    }
                    var tagAndType = GetTagAndTypeFromBlock(tagBytes);

                    //add length of tag to position
                    localPosition += (int)tagAndType[2];

                    //extract data - works
                    var typeLength = GetObjectSize((int)tagAndType[1]);

                    // A wire type 7 key that ends the block returns what has been parsed so far.
                    // Anywhere else, -98 reaches the default case and the block is kept as raw
                    // bytes.
                    if (typeLength == -98 && localPosition == passedBytes.Length)
                    {
                        //special length type - used as a terminator
                        if (asBinary)
                        {
                            return returnDictBinary;
                        }
                        return returnDict;
                    }

                    // When the whole block looks like text, every field except a varint (wire type
                    // 0) is read as length-delimited, whatever its wire type says. Both inner
                    // branches below set -2.
                    if (AreAllCharactersViewable(passedBytes))
                    {
                        //this fixes consecutive ascii items - test
                        if ((int)tagAndType[1] > 5)
                        {
                            typeLength = -2;
                        }
                        else
                        {
                            if (typeLength != -1)  //added this to fix issue with subsequent strings (these were being read as type -3)
                            {
                                //fixes an issue where a length on the string would be so long (~61,000 for example) where they shouldn't be
                                if (typeLength > passedBytes.Length)
                                {
                                    typeLength = -2;
                                }
                                else
                                {
                                    typeLength = -2;
                                }
                            }
                        }
                    }

                    tempGlobal++;

                    switch (typeLength)
                    {
                        // A fixed field cut short by the end of the block abandons the whole
                        // block.
                        case 8:
                            //value is 8 bytes long/little endian order - test
                            if (localPosition + 8 > passedBytes.Length)
                            {
                                return passedBytes;
                            }

                            byte[] bytesExtract = new byte[8];
                            for (int byteLoc = 0; byteLoc < 8; byteLoc++)
                            {
                                bytesExtract[byteLoc] = passedBytes[localPosition];
                                localPosition++;
                            }

                            AddOrAppend(returnDict, tagAndType[0].ToString(), BitConverter.ToUInt64(bytesExtract, 0));
                            AddOrAppend(returnDictBinary, tagAndType[0].ToString(), bytesExtract);

                            // The alternate reinterprets the same eight bytes as a double.
                            if (showAlternates)
                            {
                                AddOrAppend(returnDict, tagAndType[0].ToString() + " (alternate)", BitConverter.ToDouble(bytesExtract, 0));
                                AddOrAppend(returnDictBinary, tagAndType[0].ToString() + " (alternate)", bytesExtract);
                            }

                            break;

                        case 4:
                            //4 bytes long/little endian order - test
                            if (localPosition + 4 > passedBytes.Length)
                            {
                                return passedBytes;
                            }

                            byte[] bytesExtract2 = new byte[4];
                            for (int byteLoc = 0; byteLoc < 4; byteLoc++)
                            {
                                bytesExtract2[byteLoc] = passedBytes[localPosition];
                                localPosition++;
                            }
                            AddOrAppend(returnDict, tagAndType[0].ToString(), BitConverter.ToUInt32(bytesExtract2, 0));
                            AddOrAppend(returnDictBinary, tagAndType[0].ToString(), bytesExtract2);
                            break;

                        case -1:
                            //variable length - gets bytes as varint and calculate

                            typeLength = 0;
                            var varintBytes = new List<int>();
                            do
                            {
                                // Running out of bytes in the middle of a varint abandons the
                                // whole block.
                                if (localPosition > passedBytes.Length - 1)
                                {
                                    return passedBytes;
                                }
                                varintBytes.Add(passedBytes[localPosition]);
                                typeLength++;
                                localPosition++;
                            } while (Convert.ToString(passedBytes[localPosition - 1], 2).PadLeft(8, '0').Substring(0, 1) == "1"); //works -test

                            AddOrAppend(returnDict, tagAndType[0].ToString(), CalculateVarintValueAsInt64(varintBytes));
                            AddOrAppend(returnDictBinary, tagAndType[0].ToString(), varintBytes);

                            break;

                        case -2:
                            //length-delimited, first get length of block as varint (length is a varint)
                            var strLengthList = new List<int>();
                            if (localPosition > passedBytes.Length - 1)
                            {
                                return passedBytes;
                            }

                            do
                            {
                                if (localPosition > passedBytes.Length - 1)
                                {
                                    return passedBytes;
                                }
                                strLengthList.Add(passedBytes[localPosition]);
                                localPosition++;

                            } while (Convert.ToString(passedBytes[localPosition - 1], 2).PadLeft(8, '0').Substring(0, 1) == "1");

                            var strLength = CalculateVarintValueAsInt64(strLengthList);
                            if (strLength < 0 || strLength > passedBytes.Length - localPosition)
                            {
                                return passedBytes;
                            }
                            byte[] bytesExtract3 = new byte[strLength];
                            for (int byteLoc = 0; byteLoc < bytesExtract3.Length; byteLoc++)
                            {
                                bytesExtract3[byteLoc] = passedBytes[localPosition];
                                localPosition++;
                            }

                            object result;

                            // An empty payload is stored as an empty string instead of recursing.
                            if (bytesExtract3.Length != 0)
                            {
                                result = HandleBlock(bytesExtract3, asBinary);
                            }
                            else
                            {
                                result = "";
                            }


                            // The repeat check uses returnDict, but only the dictionary matching
                            // asBinary is updated, because only that one is returned. First
                            // occurrences go into both, which keeps their keys identical.
                            if (returnDict.ContainsKey(tagAndType[0].ToString()))
                            {
                                if ((asBinary ? returnDictBinary : returnDict)[tagAndType[0].ToString()].GetType() == typeof(List<object>))
                                {
                                    //if repeat key and value is already a list - just add object to the list
                                    if (asBinary)
                                    {
                                        ((List<object>)returnDictBinary[tagAndType[0].ToString()]).Add(result);
                                    }
                                    else
                                    {
                                        ((List<object>)returnDict[tagAndType[0].ToString()]).Add(result);
                                    }
                                }
                                else
                                {
                                    //if one tag has repeat values - turn the dict value into a list containing all the repeat values
                                    if (asBinary)
                                    {
                                        var returnList = new List<object>() { returnDictBinary[tagAndType[0].ToString()], result };
                                        returnDictBinary[tagAndType[0].ToString()] = returnList;
                                    }
                                    else
                                    {
                                        var returnList = new List<object>() { returnDict[tagAndType[0].ToString()], result };
                                        returnDict[tagAndType[0].ToString()] = returnList;
                                    }
                                }
                            }
                            else
                            {
                                returnDict.Add(tagAndType[0].ToString(), result);
                                returnDictBinary.Add(tagAndType[0].ToString(), result);
                            }

                            if (showAlternates)
                            {
                                // A byte[] result means the nested parse fell back to raw bytes.
                                // Alternates are added only when the payload decoded as a message
                                // and also looks like text. Here they accumulate for every
                                // occurrence.
                                if (result.GetType() != typeof(byte[]))
                                {

                                    //store any ascii chars detected as char array
                                    if (bytesExtract3.Length != 0 && AreAllCharactersViewable(bytesExtract3))
                                    {
                                        AddOrAppend(returnDict, tagAndType[0].ToString() + " (alternate)", bytesExtract3);
                                        AddOrAppend(returnDictBinary, tagAndType[0].ToString() + " (alternate)", bytesExtract3);
                                    }
                                }
                            }

                            break;

                        case -3:
                            //start group - deprecated
                            return passedBytes;

                        default:
                            return passedBytes;
                    }
                } while (localPosition < passedBytes.Length);


                //sort the results
                Dictionary<string, int> tempDic = new Dictionary<string, int>(); //stores tags in string for sorting
                foreach (var entry in returnDict) //writing tags to tempDic
                {
                    // Sorting on the number before the first space keeps "N (alternate)" next to
                    // tag N, and OrderBy is stable so the alternate stays after its tag. For
                    // example, keys "10", "2", "2 (alternate)" order as 2, 2 (alternate), 10,
                    // where string order would put "10" first.
                    tempDic.Add(entry.Key, int.Parse(entry.Key.Split(' ').First()));
                }
                var orderedTags = tempDic.OrderBy(x => x.Value); //sorting tags
                Dictionary<string, object> returnDictTemp = new Dictionary<string, object>(); //storing sorted dictionary
                Dictionary<string, object> returnDictBinaryTemp = new Dictionary<string, object>(); //storing sorted dictionary

                foreach (var item in orderedTags) //pulling entry from dictionary
                {
                    returnDictTemp.Add(item.Key, returnDict[item.Key]); //adding to new dictionary
                    // This indexes returnDictBinary with returnDict keys, so both must hold the
                    // same key set. A missing key throws, and the catch returns raw bytes.
                    returnDictBinaryTemp.Add(item.Key, returnDictBinary[item.Key]); //adding to new dictionary
                }

                if (asBinary)
                {
                    return returnDictBinaryTemp;
                }
                else
                {
                    return returnDictTemp;
                }

            }
            catch (Exception)
            {
                //if a parsing error occurs, just store the endian array
                return passedBytes;
            }
        }

        /// <summary>
        /// Bytes 32 to 127 count as text. The listed lead bytes skip the next 1, 2 or 3 bytes
        /// without checking their values. An empty array counts as viewable.
        /// </summary>
        private bool AreAllCharactersViewable(byte[] passedBytes)
        {
            //if any char is under 32 or over 127 and not part of an accepted multi-byte sequence, it's not viewable (i.e., not text format)
            for (int i = 0; i < passedBytes.Length; i++)
            {
                if (passedBytes[i] < 32 || passedBytes[i] > 127)
                {
                    //allow some UTF-8 multi-byte sequences
                    switch (passedBytes[i])
                    {
                        case 194: if (passedBytes.Length >= i + 1) { i++; } else { return false; }; break; //has to be paired with one byte after the first
                        case 224: if (passedBytes.Length >= i + 2) { i += 2; } else { return false; }; break; //has to be paired with two bytes after the first
                        case 226: if (passedBytes.Length >= i + 2) { i += 2; } else { return false; }; break; //has to be paired with two bytes after the first
                        case 237: if (passedBytes.Length >= i + 2) { i += 2; } else { return false; }; break; //has to be paired with two bytes after the first
                        case 240: if (passedBytes.Length >= i + 3) { i += 3; } else { return false; }; break; //has to be paired with three bytes after the first
                        default:
                            if (passedBytes[i] == 240 && i < passedBytes.Length - 4)
                            { i += 3; continue; } //this weird one isn't like the others
                            if (passedBytes[i] == 226 && i < passedBytes.Length - 3)
                            { i += 2; continue; } //this weird one isn't like the others
                            // 195 is accepted as a two-byte lead only when at least two more bytes
                            // follow it.
                            var tempArray = new List<int>() { 194, 195 };  //after seeing more, the traverse 2 on first character: 194, 195
                            if (tempArray.Contains(passedBytes[i]) && i < passedBytes.Length - 2)
                            { i++; continue; } //this weird one isn't like the others
                            return false;
                    }
                }
            }
            return true; //true = view (i.e., text)
        }

        /// <summary>
        /// ASCII encoding writes one byte per char, substituting characters it cannot encode, so
        /// the counts differ only when some char needs more than one UTF-8 byte. For example, "é"
        /// gives 1 against 2, so the result is true.
        /// </summary>
        public static bool IsUnicode(string input)
        {
            var asciiBytesCount = Encoding.ASCII.GetByteCount(input);
            var unicodeBytesCount = Encoding.UTF8.GetByteCount(input);
            return asciiBytesCount != unicodeBytesCount;
        }

        /// <summary>
        /// Returns a byte count for fixed-size types and a negative code otherwise: -1 varint, -2
        /// length-delimited, -3 start group, -98 wire type 7, -99 end group or anything unknown.
        /// Callers switch on these exact values.
        /// </summary>
        private int GetObjectSize(int wireType)
        {
            //returns size of type based on wireType (from tag)
            //0 = varint
            //1 = 64-bit
            //2 = length-delimited
            //3 = start group
            //4 = end group
            //5 = 32-bit
            //7 = nested sequence end (not official)

            switch (wireType)
            {
                case 0: return -1;
                case 1: return 8;
                case 2: return -2;
                case 3: return -3;
                case 4: return -99;
                case 5: return 4;
                case 7: return -98;
                default: return -99;
            }
        }

        /// <summary>
        /// Varint bytes come least significant group first, and each contributes its low 7 bits.
        /// For example, 0xAC 0x02 joins to "0000010" + "0101100" = 300.
        /// </summary>
        private UInt64 CalculateVarintValueAsUInt64(List<int> varint)
        {
            //takes a varint and calculates unsigned int value from it
            var binaryBuild = new List<string>();
            foreach (var i in varint)
            {
                var tempStr = Convert.ToString(i, 2).PadLeft(8, '0').Substring(1);
                binaryBuild.Add(tempStr);
            }
            binaryBuild.Reverse();
            var result = "";
            foreach (var item in binaryBuild)
            {
                result += item;
            }
            return Convert.ToUInt64(result, 2);
        }

        private Int64 CalculateVarintValueAsInt64(List<int> varint)
        {
            //takes a varint and calculates signed int value from it

            if (varint.Count < 10)
            {
                return Convert.ToInt64(CalculateVarintValueAsUInt64(varint));
            }
            else
            {
                var binaryBuild = new List<string>();
                foreach (var i in varint)
                {
                    var tempStr = Convert.ToString(i, 2).PadLeft(8, '0').Substring(1);
                    binaryBuild.Add(tempStr);
                }
                binaryBuild.Reverse();
                var result = "";
                foreach (var item in binaryBuild)
                {
                    result += item;
                }
                return Convert.ToInt64(result, 2);
            }
        }
    }
}
