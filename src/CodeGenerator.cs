using System;
using System.Collections;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using StringDecoder;

namespace Licensing
{
    internal sealed partial class CodeGenerator
    {
        // The hardware reads below cache their value here on the first call.
        private static bool deviceNameRead;
        private static bool boardSerialRead;
        private static bool processorIdRead;
        private static bool serialNumberRead;
        private static bool machineIdRead;
        private static string deviceName = "";
        private static string boardSerial = "";
        private static string processorId = "";
        private static string serialNumber = "";
        private static string machineId = "";

        internal static string BuildFingerprint(bool useMachineId, bool useMacAddress,
            bool useProcessorId, bool useSerialNumber)
        {
            // Builds five groups of hash bytes: four optional groups, each followed by the
            // separator, and a final group with no separator. A group that is switched off hashes
            // the code built so far, so it depends on every earlier group. Reordering the groups
            // or changing the byte format changes every later group.
            string result = "";

            // This is a process-wide setting: RSA key containers created after this point use the
            // machine key store instead of the current user's profile.
            RSACryptoServiceProvider.UseMachineKeyStore = true;
            byte[] data;
            if (useMachineId)
            {
                // Text is hashed as UTF-16 (Encoding.Unicode), so a stored code only matches while
                // this encoding and these byte positions stay the same.
                data = DecodingProvider.ComputeHash(Encoding.Unicode.GetBytes(GetMachineId()));
                // Byte positions go up to 15, so the digest must be at least 16 bytes long.
                result += data[3].ToString(DecodingProvider.DecodeString(2416));
                result = result + data[11].ToString(DecodingProvider.DecodeString(2416)) + DecodingProvider.DecodeString(1522);
            }
            else
            {
                // This assigns instead of appending, but result is still empty here, so both give
                // the same start.
                result = DecodingProvider.DecodeString(2424);
            }

            byte[] buffer2;
            if (useMacAddress)
            {
                buffer2 = DecodingProvider.ComputeHash(Encoding.Unicode.GetBytes(SystemInfo.GetPrimaryMacAddress()));
                result += buffer2[3].ToString(DecodingProvider.DecodeString(2416));
                result = result + buffer2[11].ToString(DecodingProvider.DecodeString(2416)) + DecodingProvider.DecodeString(1522);
            }
            else
            {
                // When a switch is off, a group is still emitted, derived from the code so far.
                // The code therefore has the same number of groups whatever the flags are.
                buffer2 = DecodingProvider.ComputeHash(Encoding.Unicode.GetBytes(result));
                result += buffer2[15].ToString(DecodingProvider.DecodeString(2416));
                result = result + buffer2[7].ToString(DecodingProvider.DecodeString(2416)) + DecodingProvider.DecodeString(1522);
            }

            byte[] buffer3;
            if (useProcessorId)
            {
                buffer3 = DecodingProvider.ComputeHash(Encoding.Unicode.GetBytes(GetProcessorId()));
                result += buffer3[3].ToString(DecodingProvider.DecodeString(2416));
                result = result + buffer3[11].ToString(DecodingProvider.DecodeString(2416)) + DecodingProvider.DecodeString(1522);
            }
            else
            {
                buffer3 = DecodingProvider.ComputeHash(Encoding.Unicode.GetBytes(result));
                result += buffer3[2].ToString(DecodingProvider.DecodeString(2416));
                result = result + buffer3[14].ToString(DecodingProvider.DecodeString(2416)) + DecodingProvider.DecodeString(1522);
            }

            byte[] buffer4;
            if (useSerialNumber)
            {
                buffer4 = DecodingProvider.ComputeHash(Encoding.Unicode.GetBytes(GetSerialNumber()));
                result += buffer4[3].ToString(DecodingProvider.DecodeString(2416));
                result = result + buffer4[11].ToString(DecodingProvider.DecodeString(2416)) + DecodingProvider.DecodeString(1522);
            }
            else
            {
                buffer4 = DecodingProvider.ComputeHash(Encoding.Unicode.GetBytes(result));
                result += buffer4[1].ToString(DecodingProvider.DecodeString(2416));
                result = result + buffer4[9].ToString(DecodingProvider.DecodeString(2416)) + DecodingProvider.DecodeString(1522);
            }

            // The last group hashes the whole code before it, so it changes whenever any earlier
            // group changes.
            byte[] buffer5 = DecodingProvider.ComputeHash(Encoding.Unicode.GetBytes(result));
            result += buffer5[1].ToString(DecodingProvider.DecodeString(2416));
            return (result + buffer5[9].ToString(DecodingProvider.DecodeString(2416)));
        }

        /// <summary>
        /// Reads one property from the first query result that passes the filters and keeps only
        /// the text after its last backslash. The result is cached on the first call, even when it
        /// is empty or the query failed, so the query never runs again in this process.
        /// </summary>
        private static string GetDeviceName()
        {
            if (deviceNameRead)
            {
                return deviceName;
            }
            // The flag is set before querying, so a failing query is not retried on later calls.
            deviceNameRead = true;
            try
            {
                string str = string.Empty;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(DecodingProvider.DecodeString(2438));
                foreach (ManagementObject item in searcher.Get())
                {
                    // An exception on one object skips only that object, and the scan carries on.
                    try
                    {
                        // The filters below clear str so the loop moves on. The loop only breaks
                        // on a value that passed all of them.
                        if ((str == string.Empty) && (item.Properties[DecodingProvider.DecodeString(2472)] != null) &&
                            (item.Properties[DecodingProvider.DecodeString(2472)].Value != null))
                        {
                            str = item.Properties[DecodingProvider.DecodeString(2472)].Value.ToString();
                            if ((str.Length > 0) && (str.IndexOf(DecodingProvider.DecodeString(2498)) >= 0))
                            {
                                str = "";
                            }
                            if ((item.Properties[DecodingProvider.DecodeString(2516)] != null) &&
                                (item.Properties[DecodingProvider.DecodeString(2516)].Value != null) &&
                                (item.Properties[DecodingProvider.DecodeString(2516)].Value.ToString().ToUpper().IndexOf(DecodingProvider.DecodeString(2538)) >= 0))
                            {
                                str = "";
                            }
                            if ((item.Properties[DecodingProvider.DecodeString(2560)] != null) &&
                                (item.Properties[DecodingProvider.DecodeString(2560)].Value != null))
                            {
                                if (item.Properties[DecodingProvider.DecodeString(2560)].Value.ToString() == DecodingProvider.DecodeString(2590))
                                {
                                    str = "";
                                }
                                if (item.Properties[DecodingProvider.DecodeString(2560)].Value.ToString() == DecodingProvider.DecodeString(2600))
                                {
                                    str = "";
                                }
                            }
                            if (str.Length == 0)
                            {
                                str = string.Empty;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (str == string.Empty)
                {
                    str = "";
                }
                deviceName = str;
                if (deviceName.Length > 0)
                {
                    // When there is no backslash, Split returns the whole string as one element,
                    // so the value is kept unchanged.
                    string[] strArray = deviceName.Split('\\');
                    deviceName = strArray[strArray.Length - 1];
                }
            }
            catch
            {
                deviceName = "";
            }
            return deviceName;
        }

        /// <summary>
        /// Uses the same search, filters and caching as GetDeviceName, except for the upper-cased
        /// property check. It can therefore return a value that GetDeviceName rejects.
        /// </summary>
        private static string GetBoardSerial()
        {
            if (boardSerialRead)
            {
                return boardSerial;
            }
            boardSerialRead = true;
            try
            {
                string str = string.Empty;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(DecodingProvider.DecodeString(2438));
                foreach (ManagementObject item in searcher.Get())
                {
                    try
                    {
                        if ((str == string.Empty) && (item.Properties[DecodingProvider.DecodeString(2472)] != null) &&
                            (item.Properties[DecodingProvider.DecodeString(2472)].Value != null))
                        {
                            str = item.Properties[DecodingProvider.DecodeString(2472)].Value.ToString();
                            if ((str.Length > 0) && (str.IndexOf(DecodingProvider.DecodeString(2498)) >= 0))
                            {
                                str = "";
                            }
                            if ((item.Properties[DecodingProvider.DecodeString(2560)] != null) &&
                                (item.Properties[DecodingProvider.DecodeString(2560)].Value != null))
                            {
                                if (item.Properties[DecodingProvider.DecodeString(2560)].Value.ToString() == DecodingProvider.DecodeString(2590))
                                {
                                    str = "";
                                }
                                if (item.Properties[DecodingProvider.DecodeString(2560)].Value.ToString() == DecodingProvider.DecodeString(2600))
                                {
                                    str = "";
                                }
                            }
                            if (str.Length == 0)
                            {
                                str = string.Empty;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (str == string.Empty)
                {
                    str = "";
                }
                boardSerial = str;
                if (boardSerial.Length > 0)
                {
                    string[] strArray = boardSerial.Split('\\');
                    boardSerial = strArray[strArray.Length - 1];
                }
            }
            catch
            {
                boardSerial = "";
            }
            return boardSerial;
        }

        /// <summary>
        /// Works in two passes. In the first pass, a usable value on any object that passes the
        /// filters is returned at once; otherwise that object's key is collected. In the second
        /// pass, each collected key is looked up, in order, in a second query. The first call
        /// returns empty when nothing is found or the query fails.
        /// </summary>
        private static string GetProcessorId()
        {
            if (processorIdRead)
            {
                return processorId;
            }
            processorIdRead = true;
            try
            {
                ArrayList list = new ArrayList();
                ManagementObjectSearcher searcher1 = new ManagementObjectSearcher(DecodingProvider.DecodeString(2612));
                foreach (ManagementObject item in searcher1.Get())
                {
                    if (item[DecodingProvider.DecodeString(2674)] != null &&
                        item[DecodingProvider.DecodeString(2560)] != null &&
                        item[DecodingProvider.DecodeString(2560)].ToString() != DecodingProvider.DecodeString(2590) &&
                        item[DecodingProvider.DecodeString(2560)].ToString() != DecodingProvider.DecodeString(2600))
                    {
                        bool include = true;
                        if (item[DecodingProvider.DecodeString(2516)] != null &&
                            item[DecodingProvider.DecodeString(2516)].ToString() == DecodingProvider.DecodeString(2694))
                        {
                            include = false;
                        }
                        if (include)
                        {
                            if (item[DecodingProvider.DecodeString(2728)] != null)
                            {
                                object value = item[DecodingProvider.DecodeString(2728)];
                                // A value counts as usable when it is non-blank after trimming and
                                // its first untrimmed character is not 0x1F.
                                if (((value != null) && (value.ToString().Trim() != string.Empty)) && (value.ToString()[0] != Convert.ToChar(0x1f)))
                                {
                                    processorId = value.ToString().Trim();
                                    return processorId;
                                }
                            }
                            list.Add(item[DecodingProvider.DecodeString(2674)].ToString());
                        }
                    }
                }
                // This is reached only when no first-pass object had a usable value. If the list
                // is empty, nothing matches and empty is returned.
                ManagementObjectSearcher searcher2 = new ManagementObjectSearcher(DecodingProvider.DecodeString(2756));
                ManagementObjectCollection items = searcher2.Get();
                foreach (string key in list)
                {
                    foreach (ManagementObject match in items)
                    {
                        if ((match[DecodingProvider.DecodeString(2826)] != null) &&
                            (match[DecodingProvider.DecodeString(2826)].ToString() == key) &&
                            (match[DecodingProvider.DecodeString(2728)] != null))
                        {
                            object value = match[DecodingProvider.DecodeString(2728)];
                            if (((value == null) || (value.ToString() == string.Empty)) || (value.ToString()[0] == Convert.ToChar(0x1f)))
                            {
                                // An unusable match ends the search for this key only; the loop
                                // then tries the next collected key.
                                break;
                            }
                            // Unlike the first pass, this value also has the decoded substring
                            // removed.
                            processorId = value.ToString().Trim().Replace(DecodingProvider.DecodeString(1700), "");
                            return processorId;
                        }
                    }
                }
            }
            catch
            {
                processorId = "";
            }
            return "";
        }

        /// <summary>
        /// Uses the same two-pass lookup as GetProcessorId, but also excludes objects whose
        /// upper-cased property contains either of two markers. BuildFingerprint calls this when
        /// useSerialNumber is set.
        /// </summary>
        private static string GetSerialNumber()
        {
            if (serialNumberRead)
            {
                return serialNumber;
            }
            serialNumberRead = true;
            try
            {
                ArrayList list = new ArrayList();
                ManagementObjectSearcher searcher1 = new ManagementObjectSearcher(DecodingProvider.DecodeString(2612));
                foreach (ManagementObject item in searcher1.Get())
                {
                    if ((item[DecodingProvider.DecodeString(2674)] != null) &&
                        (item[DecodingProvider.DecodeString(2560)] != null) &&
                        (item[DecodingProvider.DecodeString(2560)].ToString() != DecodingProvider.DecodeString(2590)) &&
                        (item[DecodingProvider.DecodeString(2560)].ToString() != DecodingProvider.DecodeString(2600)))
                    {
                        bool include = true;
                        if (item[DecodingProvider.DecodeString(2516)] != null &&
                            item[DecodingProvider.DecodeString(2516)].ToString() == DecodingProvider.DecodeString(2694))
                        {
                            include = false;
                        }
                        // This check runs only when the object is still included and the property
                        // is present, so a null property never reaches ToUpper.
                        if (include && item[DecodingProvider.DecodeString(2516)] != null)
                        {
                            string upper = item[DecodingProvider.DecodeString(2516)].ToString().ToUpper();
                            if (upper.IndexOf(DecodingProvider.DecodeString(2836)) >= 0 || upper.IndexOf(DecodingProvider.DecodeString(2860)) >= 0)
                            {
                                include = false;
                            }
                        }
                        if (include)
                        {
                            if (item[DecodingProvider.DecodeString(2728)] != null)
                            {
                                object value = item[DecodingProvider.DecodeString(2728)];
                                if (((value != null) && (value.ToString().Trim() != string.Empty)) && (value.ToString()[0] != Convert.ToChar(0x1f)))
                                {
                                    serialNumber = value.ToString().Trim();
                                    return serialNumber;
                                }
                            }
                            list.Add(item[DecodingProvider.DecodeString(2674)].ToString());
                        }
                    }
                }
                ManagementObjectSearcher searcher2 = new ManagementObjectSearcher(DecodingProvider.DecodeString(2756));
                ManagementObjectCollection items = searcher2.Get();
                foreach (string key in list)
                {
                    foreach (ManagementObject match in items)
                    {
                        if ((match[DecodingProvider.DecodeString(2826)] != null) &&
                            (match[DecodingProvider.DecodeString(2826)].ToString() == key) &&
                            (match[DecodingProvider.DecodeString(2728)] != null))
                        {
                            object value = match[DecodingProvider.DecodeString(2728)];
                            if (((value == null) || (value.ToString() == string.Empty)) || (value.ToString()[0] == Convert.ToChar(0x1f)))
                            {
                                break;
                            }
                            serialNumber = value.ToString().Trim().Replace(DecodingProvider.DecodeString(1700), "");
                            return serialNumber;
                        }
                    }
                }
            }
            catch
            {
                serialNumber = "";
            }
            return "";
        }

        /// <summary>
        /// The value is cached after the first call. If the disk read throws, a fixed decoded value
        /// is used instead, so every machine where the read fails gets the same value.
        /// </summary>
        private static string GetMachineId()
        {
            if (machineIdRead)
            {
                return machineId;
            }
            machineIdRead = true;
            try
            {
                machineId = DiskSerialReader.GetDiskSerial();
            }
            catch
            {
                machineId = DecodingProvider.DecodeString(2882);
            }
            return machineId;
        }

        private static byte[] GetHashBytes(string text)
        {
            return DecodingProvider.ComputeHash(Encoding.Unicode.GetBytes(text));
        }

        internal static class SystemInfo
        {
            /// <summary>
            /// The physical address of the first network interface that is up and not loopback, as
            /// 12 upper-case hex digits, or empty where there is none.
            /// </summary>
            internal static string GetPrimaryMacAddress()
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        return adapter.GetPhysicalAddress().ToString();
                    }
                }
                return "";
            }
        }
    }
}
