/*
 * Derives short machine-identity codes and a grouped host key from hashed hardware and system
 * identifiers, and checks RSA PKCS#1 v1.5 signatures with a small RSA implementation over big
 * integers. HostIdentity.CollectIdentifiers runs once per process. It hashes each identifier and
 * keeps two bytes of each hash as an uppercased code: one required code each from the machine id
 * and the processor id, and lists of accepted codes from network addresses and from device, board,
 * processor, disk and volume serials. GetHostKey builds a 20-character key, cuts it into five
 * groups of four and caches it. PkcsRsaProvider holds key parts as BigNumber values loaded from
 * XML or RSAParameters, and VerifySignature hashes data, raises the signature to the public
 * exponent and matches the block against a fixed DigestInfo prefix and the hash. BigNumber wraps
 * BigInteger with unsigned big-endian byte conversion.
 */
namespace Licensing
{
    internal sealed partial class CodeGenerator
    {
        internal partial class HostIdentity
        {
            /// <summary>
            /// Set at the very start of CollectIdentifiers, before any probing, so the collection
            /// runs at most once per process even if a probe throws partway through; the static
            /// constructor starts it as false.
            /// </summary>
            private static bool initialized;
            /// <summary>
            /// Code derived from the machine id. It is a single value rather than a list, and stays
            /// empty until CollectIdentifiers has run.
            /// </summary>
            private static string requiredFirstSegment;
            /// <summary>
            /// Code derived from the processor id, built the same way as requiredFirstSegment and
            /// likewise empty before collection.
            /// </summary>
            private static string requiredThirdSegment;
            /// <summary>
            /// Codes for accepted network addresses, in discovery order: the primary address first,
            /// then adapters in query order. Each add is guarded by Contains, so every code appears
            /// once.
            /// </summary>
            private static System.Collections.ArrayList allowedSecondSegments;
            /// <summary>
            /// Codes from the device name, board serial, processor id and each qualifying disk and
            /// volume serial, deduplicated like the address list; unlike the other collections it
            /// is visible to the rest of the assembly.
            /// </summary>
            internal static System.Collections.ArrayList allowedFourthSegments;
            /// <summary>
            /// Result of GetHostKey; an empty string means not yet computed. Once it is set, by
            /// success or by the fallback in the catch, it is returned unchanged.
            /// </summary>
            private static string CachedKey;
            /// <summary>
            /// Four switches set by the static constructor: the first three on and the fourth off.
            /// </summary>
            private static bool EnableFirstCheck;
            private static bool EnableSecondCheck;
            private static bool EnableThirdCheck;
            private static bool EnableFourthCheck;

            /// <summary>
            /// Every code is made the same way: hash the identifier's UTF-16 bytes, format hash
            /// bytes 3 and 11 with decoded format strings, join them and uppercase the result, so
            /// the hash must be at least 12 bytes long. Failures in the network and disk probes are
            /// swallowed, leaving whatever was collected up to that point.
            /// </summary>
            public static void CollectIdentifiers()
            {
                if (initialized)
                {
                    return;
                }
                // Because the flag is set first, an exception from GetMachineId or GetProcessorId,
                // which sit outside any try, reaches the caller once and is not retried on the
                // next call; the required codes then stay empty.
                initialized = true;
                byte[] machineIdHash = StringDecoder.DecodingProvider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CodeGenerator.GetMachineId()));
                requiredFirstSegment = machineIdHash[3].ToString(StringDecoder.DecodingProvider.Decode(1098381737 ^ 1098379481));
                requiredFirstSegment += machineIdHash[11].ToString(StringDecoder.DecodingProvider.Decode(1005180274 ^ 1005181954));
                // Uppercasing makes letter case uniform, because the ArrayList.Contains checks
                // below use case-sensitive string equality.
                requiredFirstSegment = requiredFirstSegment.ToUpper();
                byte[] processorIdHash = StringDecoder.DecodingProvider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CodeGenerator.GetProcessorId()));
                requiredThirdSegment = processorIdHash[3].ToString(StringDecoder.DecodingProvider.Decode(1098381737 ^ 1098379481));
                requiredThirdSegment += processorIdHash[11].ToString(StringDecoder.DecodingProvider.Decode(1005180274 ^ 1005181954));
                requiredThirdSegment = requiredThirdSegment.ToUpper();
                try
                {
                    // The primary address must be exactly 12 characters and differ from one
                    // decoded value. A null, shorter or longer address adds nothing, and any
                    // exception is dropped by the empty catch.
                    string macAddress = CodeGenerator.SystemInfo.GetPrimaryMacAddress();
                    if (macAddress != null && macAddress.Length == 12 && macAddress != StringDecoder.DecodingProvider.Decode(2098486730 << 2 ^ -195986450))
                    {
                        byte[] macHash = StringDecoder.DecodingProvider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(macAddress));
                        string segment = macHash[3].ToString(StringDecoder.DecodingProvider.Decode(unchecked(2035697063 + 775578143) ^ -1483690314));
                        segment += macHash[11].ToString(StringDecoder.DecodingProvider.Decode(-1581555754 ^ 1116476230 ^ -482916896));
                        segment = segment.ToUpper();
                        // A code already collected, for example the same adapter found again by
                        // the WMI query below, is not added a second time.
                        if (!allowedSecondSegments.Contains(segment))
                        {
                            allowedSecondSegments.Add(segment);
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    // The WMI query text is decoded at run time. The outer try covers failures
                    // when creating or running the query, and the inner try covers a single
                    // adapter.
                    System.Management.ManagementObjectSearcher adapterSearcher = new System.Management.ManagementObjectSearcher(StringDecoder.DecodingProvider.Decode(~-123689609 ^ 123687272));
                    foreach (System.Management.ManagementObject adapter in adapterSearcher.Get())
                    {
                        // Per-adapter try: an adapter whose property read throws is skipped
                        // without stopping the loop over the remaining adapters.
                        try
                        {
                            if (adapter[StringDecoder.DecodingProvider.Decode(unchecked(-1926971522 - 179888112) ^ -2106862650)] != null)
                            {
                                // The address is uppercased and every occurrence of a decoded
                                // substring is removed before the 12-character length test and
                                // hashing; a null property read here throws and is absorbed by the
                                // per-adapter catch.
                                string address = adapter[StringDecoder.DecodingProvider.Decode(205712463 ^ 205709319)].ToString().ToUpper().Replace(StringDecoder.DecodingProvider.Decode(-1633398512 >> 3 ^ -204175806), "");
                                if (address.Length == 12 && address != StringDecoder.DecodingProvider.Decode(unchecked(-1926971522 - 179888112) ^ -2106862776))
                                {
                                    byte[] addressHash = StringDecoder.DecodingProvider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(address));
                                    string segment = addressHash[3].ToString(StringDecoder.DecodingProvider.Decode(1178752158 ^ 1178754542));
                                    segment += addressHash[11].ToString(StringDecoder.DecodingProvider.Decode(-662184160 ^ -662186416));
                                    segment = segment.ToUpper();
                                    if (!allowedSecondSegments.Contains(segment))
                                    {
                                        allowedSecondSegments.Add(segment);
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
                // One try covers the device name, board serial and processor id. If any of these
                // calls throws, the ones after it and the disk and volume scans are all skipped.
                try
                {
                    byte[] firstHash = StringDecoder.DecodingProvider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CodeGenerator.GetDeviceName()));
                    string firstSegment = firstHash[3].ToString(StringDecoder.DecodingProvider.Decode(~1692473434 ^ -1692471595));
                    firstSegment += firstHash[11].ToString(StringDecoder.DecodingProvider.Decode(-1513356754 ^ -1513354402));
                    firstSegment = firstSegment.ToUpper();
                    if (!allowedFourthSegments.Contains(firstSegment))
                    {
                        allowedFourthSegments.Add(firstSegment);
                    }
                    byte[] boardHash = StringDecoder.DecodingProvider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CodeGenerator.GetBoardSerial()));
                    string boardSegment = boardHash[3].ToString(StringDecoder.DecodingProvider.Decode(896732796 ^ 896730892));
                    boardSegment += boardHash[11].ToString(StringDecoder.DecodingProvider.Decode(235623763 ^ 235625507));
                    boardSegment = boardSegment.ToUpper();
                    if (!allowedFourthSegments.Contains(boardSegment))
                    {
                        allowedFourthSegments.Add(boardSegment);
                    }
                    // The processor id feeds both requiredThirdSegment and this list, so its code
                    // appears in both places.
                    byte[] processorHash = StringDecoder.DecodingProvider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CodeGenerator.GetProcessorId()));
                    string processorSegment = processorHash[3].ToString(StringDecoder.DecodingProvider.Decode(896732796 ^ 896730892));
                    processorSegment += processorHash[11].ToString(StringDecoder.DecodingProvider.Decode(-1058325860 ^ -1058327572));
                    processorSegment = processorSegment.ToUpper();
                    if (!allowedFourthSegments.Contains(processorSegment))
                    {
                        allowedFourthSegments.Add(processorSegment);
                    }
                    // Nested try: a failure in the disk scan also skips the volume scan, but the
                    // codes already added above are kept.
                    try
                    {
                        System.Management.ManagementObjectSearcher diskSearcher = new System.Management.ManagementObjectSearcher(StringDecoder.DecodingProvider.Decode(183762857 ^ 183760285));
                        foreach (System.Management.ManagementObject disk in diskSearcher.Get())
                        {
                            // A disk is considered only if two decoded properties are present and
                            // two property values differ from decoded strings. Calling ToString on
                            // a null property throws, which ends both scans through the catch
                            // below.
                            if (disk[StringDecoder.DecodingProvider.Decode(~545179805 ^ -545178352)] != null && disk[StringDecoder.DecodingProvider.Decode(-2006637485 ^ -320600439 ^ 1686186202)] != null && disk[StringDecoder.DecodingProvider.Decode(~-791213396 ^ 791215955)].ToString() != StringDecoder.DecodingProvider.Decode(1663844630 ^ 1663847176) && disk[StringDecoder.DecodingProvider.Decode(-2100553004 ^ -2100555564)].ToString() != StringDecoder.DecodingProvider.Decode(293522717 ^ 293521205))
                            {
                                bool include = true;
                                // A disk whose decoded property equals a decoded value is left
                                // out, even if it has a usable serial.
                                if (disk[StringDecoder.DecodingProvider.Decode(1005180274 ^ 1005182118)] != null && disk[StringDecoder.DecodingProvider.Decode(350662955 ^ 350664959)].ToString() == StringDecoder.DecodingProvider.Decode(unchecked(-(-1527648097)) ^ 1527645671))
                                {
                                    include = false;
                                }
                                if (include && disk[StringDecoder.DecodingProvider.Decode(unchecked(67464753 - -1452874255) ^ 1520337640)] != null)
                                {
                                    object serialValue = disk[StringDecoder.DecodingProvider.Decode(-458256786 ^ -458259258)];
                                    // The serial must be non-blank after trimming and must not
                                    // start with control character 31; the first-character test is
                                    // made on the untrimmed text.
                                    if (serialValue != null && !(serialValue.ToString().Trim() == string.Empty) && serialValue.ToString()[0] != System.Convert.ToChar(31))
                                    {
                                        string serial = serialValue.ToString().Trim();
                                        if (serial.Length > 0)
                                        {
                                            byte[] serialHash = StringDecoder.DecodingProvider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(serial));
                                            serial = serialHash[3].ToString(StringDecoder.DecodingProvider.Decode(-62648358 ^ -62650710));
                                            serial += serialHash[11].ToString(StringDecoder.DecodingProvider.Decode(-874178481 ^ -874180289));
                                            serial = serial.ToUpper();
                                            if (!allowedFourthSegments.Contains(serial))
                                            {
                                                allowedFourthSegments.Add(serial);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Volumes are scanned after disks, so a throw in the disk loop means no
                        // volume codes are collected.
                        System.Management.ManagementObjectSearcher volumeSearcher = new System.Management.ManagementObjectSearcher(StringDecoder.DecodingProvider.Decode(~-1330216385 ^ 1330214660));
                        foreach (System.Management.ManagementObject volume in volumeSearcher.Get())
                        {
                            if (volume[StringDecoder.DecodingProvider.Decode(unchecked(910089473 - -1120617694) ^ 2030709623)] != null)
                            {
                                object volumeValue = volume[StringDecoder.DecodingProvider.Decode(45555859 ^ 45558331)];
                                // Here the emptiness test is made on the untrimmed text, unlike
                                // the disk check. A whitespace-only serial passes it and is then
                                // rejected by the length test after Trim and Replace.
                                if (volumeValue != null && !(volumeValue.ToString() == string.Empty) && volumeValue.ToString()[0] != System.Convert.ToChar(31))
                                {
                                    string volumeSerial = volumeValue.ToString().Trim().Replace(StringDecoder.DecodingProvider.Decode(unchecked(965179570 + 1980701915) ^ -1349086423), "");
                                    if (volumeSerial.Length > 0)
                                    {
                                        byte[] volumeHash = StringDecoder.DecodingProvider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(volumeSerial));
                                        volumeSerial = volumeHash[3].ToString(StringDecoder.DecodingProvider.Decode(unchecked(207823385 + -2000748077) ^ -1792922980));
                                        volumeSerial += volumeHash[11].ToString(StringDecoder.DecodingProvider.Decode(-1111014727 ^ -1111012407));
                                        volumeSerial = volumeSerial.ToUpper();
                                        if (!allowedFourthSegments.Contains(volumeSerial))
                                        {
                                            allowedFourthSegments.Add(volumeSerial);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Returns the cached key or builds it. The Length test relies on the static
            /// constructor having set CachedKey to an empty string rather than null.
            /// </summary>
            public static string GetHostKey()
            {
                if (CachedKey.Length > 0)
                {
                    return CachedKey;
                }
                try
                {
                    // The fingerprint text is hashed with GetHashBytes and checksummed with
                    // Crc32.ComputeAsciiCrc, both from the same text, before the variable is
                    // reused to hold the formatted output.
                    string key = CodeGenerator.BuildFingerprint(true, true, true, false);
                    byte[] keyHash = CodeGenerator.GetHashBytes(key);
                    // Sets up the table on every call, immediately before the checksum is
                    // computed.
                    CodeGenerator.Crc32.InitializeDefaultTable();
                    byte[] keyCrc = CodeGenerator.Crc32.ComputeAsciiCrc(key);
                    // CRC bytes are formatted first, then hash bytes, each with a decoded format
                    // string. If the formatted text is shorter than 20 characters, Substring
                    // throws and the catch installs the fallback key.
                    key = "";
                    for (int i = 0; i < keyCrc.Length; i++)
                    {
                        key += keyCrc[i].ToString(StringDecoder.DecodingProvider.Decode(unchecked(-(-858625001)) ^ 858626713));
                    }
                    for (int i = 0; i < keyHash.Length; i++)
                    {
                        key += keyHash[i].ToString(StringDecoder.DecodingProvider.Decode(unchecked(-368823053 - -46497788) ^ -322323041));
                    }
                    key = key.Substring(0, 20);
                    // Splits the 20 characters into five groups of four, joined by four decoded
                    // separators: for the text ABCDEFGHIJKLMNOPQRST the groups are ABCD, EFGH,
                    // IJKL, MNOP and QRST.
                    key = key.Substring(0, 4) + StringDecoder.DecodingProvider.Decode(1776751461 ^ -446352096 ^ -1937628233) + key.Substring(4, 4) + StringDecoder.DecodingProvider.Decode(-1412057956 >> 3 ^ -176508063) + key.Substring(8, 4) + StringDecoder.DecodingProvider.Decode(~-1330216385 ^ 1330214962) + key.Substring(12, 4) + StringDecoder.DecodingProvider.Decode(1024946024 >> 1 ^ 512471622) + key.Substring(16, 4);
                    CachedKey = key;
                }
                catch
                {
                    // The fallback is cached too, so once building fails, every later call returns
                    // it without trying again.
                    CachedKey = StringDecoder.DecodingProvider.Decode(unchecked(-(-1052220915)) ^ 1052217617);
                }
                return CachedKey;
            }

            /// <summary>
            /// Runs RuntimeBootstrap.InitHelper.Initialize before setting the defaults. The lists
            /// must exist before CollectIdentifiers adds to them, and CachedKey must be non-null
            /// for GetHostKey.
            /// </summary>
            static HostIdentity()
            {
                RuntimeBootstrap.InitHelper.Initialize();
                CachedKey = "";
                EnableFirstCheck = true;
                EnableSecondCheck = true;
                EnableThirdCheck = true;
                EnableFourthCheck = false;
                requiredFirstSegment = "";
                requiredThirdSegment = "";
                allowedSecondSegments = new System.Collections.ArrayList();
                allowedFourthSegments = new System.Collections.ArrayList();
                initialized = false;
            }
        }

        internal partial class PkcsRsaProvider : System.Security.Cryptography.RSA
        {
            /// <summary>
            /// Set once in the static constructor and shared by all instances; VerifyPkcs1Block
            /// compares it byte by byte and never changes it.
            /// </summary>
            private static byte[] digestInfoPrefix;
            /// <summary>
            /// Modulus length in bytes. It fixes the required input length for encryption,
            /// decryption and verification, as well as the output width. Only the constructors set
            /// it, so importing a key of another size does not change it.
            /// </summary>
            private int keyByteSize;
            /// <summary>
            /// Public key parts; both must be loaded before EncryptWithPublicKey or a verification
            /// can run.
            /// </summary>
            private BigNumber modulus;
            private BigNumber publicExponent;
            /// <summary>
            /// Private parts. Each may be null after loading a public-only key, and
            /// DecryptWithPrivateKey uses only privateExponent with the modulus.
            /// </summary>
            private BigNumber primeP;
            private BigNumber primeQ;
            private BigNumber ExponentModP;
            private BigNumber ExponentModQ;
            private BigNumber CrtCoefficient;
            private BigNumber privateExponent;

            static PkcsRsaProvider()
            {
                // The DER prefix of an MD5 DigestInfo, with byte 13 zeroed: VerifyPkcs1Block checks
                // that byte for 5 and zeroes it before comparing.
                digestInfoPrefix = new byte[] { 0x30, 0x20, 0x30, 0x0C, 0x06, 0x08, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x02, 0x00, 0x05, 0x00, 0x04, 0x10 };
            }

            /// <summary>
            /// Default width of 128 bytes, which is 1024 bits.
            /// </summary>
            public PkcsRsaProvider()
            {
                RuntimeBootstrap.InitHelper.Initialize();
                keyByteSize = 128;
            }

            public PkcsRsaProvider(int keySize)
            {
                RuntimeBootstrap.InitHelper.Initialize();
                // Integer division: 2048 gives 256 bytes, while a size not divisible by 8 is
                // truncated, so 1030 also gives 128.
                keyByteSize = keySize / 8;
            }

            /// <summary>
            /// Parses key XML whose element text is Base64 big-endian numbers. Every key part is
            /// cleared first, so an element missing from the XML leaves its field null instead of
            /// keeping an earlier key.
            /// </summary>
            public override void FromXmlString(string xmlString)
            {
                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new System.IO.StringReader(xmlString));
                // Prohibit makes a document containing a DTD raise an XmlException instead of
                // processing it.
                reader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                privateExponent = null;
                modulus = publicExponent = primeP = primeQ = ExponentModP = ExponentModQ = CrtCoefficient = null;
                while (true)
                {
                    // MoveToContent skips whitespace, comments and processing instructions. None
                    // signals the end of input and ends the parse.
                    switch (reader.MoveToContent())
                    {
                        case System.Xml.XmlNodeType.None:
                            return;
                        case System.Xml.XmlNodeType.Element:
                            string name = reader.Name;
                            // Element names are decoded at run time. On a match, TryReadElement
                            // consumes the element text, leaving the reader on its end tag for the
                            // EndElement branch.
                            if (TryReadElement(reader, name, StringDecoder.DecodingProvider.Decode(-1058325860 ^ -1058326646), ref modulus))
                            {
                                continue;
                            }
                            if (TryReadElement(reader, name, StringDecoder.DecodingProvider.Decode(-62648358 ^ -62651662), ref publicExponent))
                            {
                                continue;
                            }
                            if (TryReadElement(reader, name, StringDecoder.DecodingProvider.Decode(1024946024 >> 1 ^ 512473736), ref primeP))
                            {
                                continue;
                            }
                            if (TryReadElement(reader, name, StringDecoder.DecodingProvider.Decode(598004212 ^ 598006966), ref primeQ))
                            {
                                continue;
                            }
                            if (TryReadElement(reader, name, StringDecoder.DecodingProvider.Decode(-1358952256 ^ -1358953080), ref ExponentModP))
                            {
                                continue;
                            }
                            if (TryReadElement(reader, name, StringDecoder.DecodingProvider.Decode(~1692473434 ^ -1692472587), ref ExponentModQ))
                            {
                                continue;
                            }
                            if (TryReadElement(reader, name, StringDecoder.DecodingProvider.Decode(-1302169820 ^ -1302168964), ref CrtCoefficient))
                            {
                                continue;
                            }
                            if (TryReadElement(reader, name, StringDecoder.DecodingProvider.Decode(unchecked(-2082409344 + 895196131) ^ -1187209969), ref privateExponent))
                            {
                                continue;
                            }
                            // Any other element, such as the outer wrapper, goes through
                            // ReadString, which advances past its start tag. For a wrapper that
                            // holds child elements it stops at the first child, so the children
                            // are visited next.
                            reader.ReadString();
                            continue;
                        case System.Xml.XmlNodeType.EndElement:
                            reader.ReadEndElement();
                            continue;
                        default:
                            // Any other content node, for example text outside a recognised
                            // element, rejects the whole document with ArgumentException.
                            throw new System.ArgumentException();
                    }
                }
            }

            /// <summary>
            /// Modulus and Exponent are copied without a null check. Each private part becomes null
            /// when the structure does not carry it, and keyByteSize is not touched.
            /// </summary>
            public override void ImportParameters(System.Security.Cryptography.RSAParameters parameters)
            {
                modulus = new BigNumber(parameters.Modulus);
                publicExponent = new BigNumber(parameters.Exponent);
                primeP = parameters.P != null ? new BigNumber(parameters.P) : null;
                primeQ = parameters.Q != null ? new BigNumber(parameters.Q) : null;
                ExponentModP = parameters.DP != null ? new BigNumber(parameters.DP) : null;
                ExponentModQ = parameters.DQ != null ? new BigNumber(parameters.DQ) : null;
                CrtCoefficient = parameters.InverseQ != null ? new BigNumber(parameters.InverseQ) : null;
                privateExponent = parameters.D != null ? new BigNumber(parameters.D) : null;
            }

            /// <summary>
            /// With includePrivateParameters true, all six private parts must be loaded, since
            /// GetBytes is called on each without a null check. Exported arrays are minimal
            /// big-endian, so leading zero bytes are not kept.
            /// </summary>
            public override System.Security.Cryptography.RSAParameters ExportParameters(bool includePrivateParameters)
            {
                System.Security.Cryptography.RSAParameters parameters = default(System.Security.Cryptography.RSAParameters);
                parameters.Modulus = modulus.GetBytes();
                parameters.Exponent = publicExponent.GetBytes();
                if (includePrivateParameters)
                {
                    parameters.P = primeP.GetBytes();
                    parameters.Q = primeQ.GetBytes();
                    parameters.DP = ExponentModP.GetBytes();
                    parameters.DQ = ExponentModQ.GetBytes();
                    parameters.InverseQ = CrtCoefficient.GetBytes();
                    parameters.D = privateExponent.GetBytes();
                }
                return parameters;
            }

            /// <summary>
            /// Raw RSA, value^e mod n, with no padding. The input must be exactly keyByteSize bytes
            /// and, read as an unsigned big-endian number, less than the modulus. Each violation
            /// throws ArgumentException with a decoded message, and the length is checked before
            /// the key is.
            /// </summary>
            public byte[] EncryptWithPublicKey(byte[] data)
            {
                if (data.Length != keyByteSize)
                {
                    throw new System.ArgumentException(StringDecoder.DecodingProvider.Decode(unchecked(-1059832865 + 708787633) ^ -351046430));
                }
                if (modulus == null)
                {
                    throw new System.ArgumentException(StringDecoder.DecodingProvider.Decode(-1581555754 ^ 1116476230 ^ -482918102));
                }
                BigNumber value = new BigNumber(data);
                if (value >= modulus)
                {
                    throw new System.ArgumentException(StringDecoder.DecodingProvider.Decode(-2137215818 ^ -2137218718));
                }
                // ModPow output drops leading zero bytes, so a 128-byte key can yield, say, 127
                // bytes; PadToLength restores the fixed width.
                byte[] result = value.ModPow(publicExponent, modulus).GetBytes();
                return PadToLength(result, keyByteSize);
            }

            /// <summary>
            /// Same length, range and padding rules as encryption, but raising to the private
            /// exponent directly without the CRT values.
            /// </summary>
            public byte[] DecryptWithPrivateKey(byte[] data)
            {
                if (data.Length != keyByteSize)
                {
                    throw new System.ArgumentException(StringDecoder.DecodingProvider.Decode(209762526 ^ 209761708));
                }
                if (privateExponent == null)
                {
                    throw new System.ArgumentException(StringDecoder.DecodingProvider.Decode(-894851554 ^ -894851044));
                }
                BigNumber value = new BigNumber(data);
                if (value >= modulus)
                {
                    throw new System.ArgumentException(StringDecoder.DecodingProvider.Decode(-286512951 ^ -286513891));
                }
                byte[] result = value.ModPow(privateExponent, modulus).GetBytes();
                return PadToLength(result, keyByteSize);
            }

            /// <summary>
            /// Accepts only a block laid out as 00 01, a run of FF bytes, a 00 separator, and then
            /// the 18-byte prefix plus a 16-byte hash filling exactly the last 34 bytes. For a
            /// 128-byte key the separator must sit at index 93, with FF at indices 2 to 92.
            /// </summary>
            public bool VerifyPkcs1Block(byte[] hash, byte[] signature)
            {
                if (signature.Length != keyByteSize)
                {
                    return false;
                }
                // Exceptions from EncryptWithPublicKey, such as no modulus loaded or a signature
                // value not below the modulus, are not caught here and reach the caller.
                byte[] block = EncryptWithPublicKey(signature);
                if (block[0] != 0 || block[1] != 1)
                {
                    return false;
                }
                // Walks the padding from index 2. The loop stops one byte short of the end, so a
                // separator in the final byte is never examined.
                for (int length = block.Length, index = 2; index < length - 1; index++)
                {
                    byte current = block[index];
                    if (current == 0)
                    {
                        index++;
                        // 34 is the 18 prefix bytes plus 16 hash bytes; a separator at any other
                        // position returns false.
                        if (length - index == 34)
                        {
                            // The write lands in the fresh array produced by EncryptWithPublicKey,
                            // so the caller's signature is never modified.
                            if (block[index + 13] != 5)
                            {
                                return false;
                            }
                            block[index + 13] = 0;
                            if (!BytesEqualAt(block, index, digestInfoPrefix, 0, 18))
                            {
                                return false;
                            }
                            return BytesEqualAt(block, index + 18, hash, 0, 16);
                        }
                        return false;
                    }
                    // Any padding byte other than FF or the 00 separator ends the scan and the
                    // method returns false.
                    if (current != 255)
                    {
                        break;
                    }
                }
                return false;
            }

            /// <summary>
            /// Hashes the data with StringDecoder.DecodingProvider.ComputeHash; VerifyPkcs1Block
            /// then compares the first 16 bytes of that result.
            /// </summary>
            public bool VerifySignature(byte[] data, byte[] signature)
            {
                byte[] hash = StringDecoder.DecodingProvider.ComputeHash(data);
                return VerifyPkcs1Block(hash, signature);
            }

            /// <summary>
            /// RSA base-class hooks that route to the raw operations, with the same length and
            /// range checks.
            /// </summary>
            public override byte[] EncryptValue(byte[] rgb)
            {
                return EncryptWithPublicKey(rgb);
            }

            public override byte[] DecryptValue(byte[] rgb)
            {
                return DecryptWithPrivateKey(rgb);
            }

            public override string KeyExchangeAlgorithm
            {
                get
                {
                    return StringDecoder.DecodingProvider.Decode(-1022930884 ^ -1022927344);
                }
            }

            public override string SignatureAlgorithm
            {
                get
                {
                    return StringDecoder.DecodingProvider.Decode(unchecked(67464753 - -1452874255) ^ 1520338446);
                }
            }

            /// <summary>
            /// Derived from keyByteSize. The setter always throws, so the size is fixed by the
            /// constructor.
            /// </summary>
            public override int KeySize
            {
                get
                {
                    return keyByteSize * 8;
                }
                set
                {
                    throw new System.ArgumentException();
                }
            }

            /// <summary>
            /// Drops every key part. Afterwards EncryptWithPublicKey and DecryptWithPrivateKey
            /// throw their ArgumentException for the missing modulus or private exponent.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                privateExponent = null;
                modulus = publicExponent = primeP = primeQ = ExponentModP = ExponentModQ = CrtCoefficient = null;
            }

            /// <summary>
            /// Returns false without reading when the names differ. On a match it reads the element
            /// text and decodes it as Base64, which throws FormatException on invalid text.
            /// </summary>
            private static bool TryReadElement(System.Xml.XmlTextReader reader, string name, string elementName, ref BigNumber target)
            {
                if (name != elementName)
                {
                    return false;
                }
                target = new BigNumber(System.Convert.FromBase64String(reader.ReadString()));
                return true;
            }

            /// <summary>
            /// Compares count bytes from the two offsets. Callers must keep both ranges in bounds;
            /// VerifyPkcs1Block has already proved that 34 bytes remain.
            /// </summary>
            private bool BytesEqualAt(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
            {
                for (int i = 0; i < count; i++)
                {
                    if (first[i + firstOffset] != second[i + secondOffset])
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Left-pads with zero bytes, which keeps a big-endian value unchanged: 126 bytes
            /// padded to 128 gives two leading zeros followed by the 126 bytes. Input that is
            /// already long enough is returned as is.
            /// </summary>
            private byte[] PadToLength(byte[] data, int length)
            {
                int dataLength = data.Length;
                if (dataLength >= length)
                {
                    return data;
                }
                byte[] padded = new byte[length];
                int padding = length - dataLength;
                for (int i = 0; i < padding; i++)
                {
                    padded[i] = 0;
                }
                System.Array.Copy(data, 0, padded, padding, dataLength);
                return padded;
            }
        }

        /// <summary>
        /// An unsigned big integer read from and written to big-endian bytes.
        /// </summary>
        internal sealed class BigNumber
        {
            /// <summary>
            /// Built only from unsigned bytes or from a ModPow result.
            /// </summary>
            private readonly System.Numerics.BigInteger value;

            public BigNumber(byte[] data)
            {
                // Unsigned and big-endian: the bytes 01 00 give 256, and a first byte of 0x80 or
                // above is not read as a sign.
                value = new System.Numerics.BigInteger(data, true, true);
            }

            private BigNumber(System.Numerics.BigInteger value)
            {
                this.value = value;
            }

            public byte[] GetBytes()
            {
                // Minimal unsigned big-endian bytes with leading zeros removed, which is why
                // PkcsRsaProvider pads results back to the key width.
                return value.ToByteArray(true, true);
            }

            public BigNumber ModPow(BigNumber exponent, BigNumber modulus)
            {
                // BigInteger.ModPow throws DivideByZeroException for a zero modulus.
                return new BigNumber(System.Numerics.BigInteger.ModPow(value, exponent.value, modulus.value));
            }

            /// <summary>
            /// C# requires &gt;= and &lt;= to be declared as a pair; both compare the wrapped
            /// values.
            /// </summary>
            public static bool operator >=(BigNumber left, BigNumber right)
            {
                return left.value >= right.value;
            }

            public static bool operator <=(BigNumber left, BigNumber right)
            {
                return left.value <= right.value;
            }
        }
    }
}
