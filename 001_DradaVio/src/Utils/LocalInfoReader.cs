/*
 * Collects machine details once per process into a lazily created singleton. Each value is first
 * looked up in a local store through DBHelper. WMI, the registry or the network interfaces are
 * queried only when the store has no entry, and the fresh value is then written back. ReadInfo
 * runs all the getters on the first read of Instance, so dbFolder must already be set by then
 * (BelviLixParamFactory's constructor sets it). Numbers are kept in the store as strings and parsed
 * back. Failed lookups become default values or empty strings instead of exceptions.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Microsoft.Win32;
using DradaVio.MsgModels;

namespace DradaVio.Utils
{
    public class LocalInfoReader
    {
        /// <summary>
        /// The sole instance, created on the first read of Instance. Later reads return this same
        /// object and never refresh its values.
        /// </summary>
        private static LocalInfoReader localInfoReader;
        /// <summary>
        /// The folder passed to every DBHelper lookup and store. It is static so the factory can
        /// set it before the singleton is built.
        /// </summary>
        internal static string dbFolder;

        private LocalInfoReader()
        {
        }

        /// <summary>
        /// Creating the instance runs ReadInfo at once, so the first caller pays for every WMI and
        /// registry query whose result is not yet stored.
        /// </summary>
        public static LocalInfoReader Instance
        {
            get
            {
                if (localInfoReader == null)
                {
                    localInfoReader = new LocalInfoReader();
                    localInfoReader.ReadInfo();
                }

                return localInfoReader;
            }
        }
        public string MACAddress { get; private set; }
        public string IPAddress { get; private set; }
        public string TimeZone { get; private set; }
        public string Language { get; private set; }
        public string Country { get; private set; }
        public long UpdateTime { get; private set; }
        public long InstallTime { get; private set; }
        public string Category => "desk";
        public string OS => "Windows";
        public string OSVersion { get; private set; }
        public string DeviceBrand { get; private set; }
        public string DeviceModels { get; private set; }
        public string PhysicalMemory { get; private set; }
        public int ScreenHeight { get; private set; }
        public int ScreenWidth { get; private set; }
        public string ScreenResolution { get; private set; }
        public string Guid { get; private set; }
        public string Uuid { get; private set; }
        public string MachineGUID { get; private set; }
        public string CpuId { get; set; }

        /// <summary>
        /// Builds the WQL text "Select &lt;property&gt; FROM &lt;class&gt;", adding " where
        /// &lt;condition&gt;" when a condition is given. It returns the first instance whose
        /// property is not null, cast to T. If no instance has a value, or the query or the cast
        /// fails, the result is default(T): null for strings and arrays, 0 for numbers. Example:
        /// ("root\\cimv2", "Win32_Computersystem", "Model") runs "Select Model FROM
        /// Win32_Computersystem".
        /// </summary>
        private T ReadByWMI<T>(string wmiScope, string wmiObjName, string wmiObjProperty, string condition = null)
        {
            var str = string.IsNullOrWhiteSpace(condition)
                ? "Select " + wmiObjProperty + " FROM " + wmiObjName
                : "Select " + wmiObjProperty + " FROM " + wmiObjName + " where " + condition;
            try
            {
                using var searcher = new ManagementObjectSearcher(wmiScope, str);
                using var manObjs = searcher.Get();
                var tReturn = default(T);
                foreach (var o in manObjs)
                {
                    using var manObj = (ManagementObject) o;
                    var tempReturn = manObj[wmiObjProperty];
                    if (tempReturn == null)
                    {
                        continue;
                    }

                    // This is an unboxing cast, so T must be exactly the boxed type WMI returns.
                    // That is why callers ask for ulong for TotalPhysicalMemory and uint for
                    // screen sizes. Any other T lands in the InvalidCastException branch.
                    tReturn = (T) tempReturn;
                    return tReturn;
                }

                return tReturn;
            }
            catch (ManagementException e)
            {
                // Query failures are only written to the console and then turned into default(T),
                // so callers cannot tell a failure apart from a missing value.
                Console.WriteLine("查询失败");
                return default(T);
            }
            catch (InvalidCastException e2)
            {
                Console.WriteLine("转换值失败");
                return default(T);
            }
        }
        /// <summary>
        /// Reads every value through the cached getters first, then formats them into the public
        /// properties. Each getter consults the store before doing any live query.
        /// </summary>
        private void ReadInfo()
        {
            var Manufacture = GetManufacture();
            var Model = GetModel();

            var TotalPhysicalMemory = GetTotalPhysicalMemory();
            var ScreenHeight = GetScreenHeight();
            var ScreenWidth = GetScreenWidth();
            var version = GetVersion();
            var arch = GetOSArchitecture();
            var ip = GetIPAddress();
            MACAddress = GetMacAddress();
            Uuid = GetUUID();
            MachineGUID = GetMachineGUID();
            CpuId = GetCPUId();
            // OSVersion is set only when both parts are known. For example, "10.0.19045" and
            // "64-bit" give "10.0.19045-64-bit". Otherwise OSVersion stays null.
            if (version != null && arch != null)
            {
                OSVersion = version + "-" + arch;
            }

            // BaseUtcOffset ignores daylight saving, so a zone at UTC-5 always yields "-05:00:00"
            // and one at UTC+8 yields "08:00:00".
            TimeZone = TimeZoneInfo.Local.BaseUtcOffset.ToString();
            Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // Country holds the full culture name such as "en-US", while Language keeps only the
            // two-letter part such as "en".
            Country = CultureInfo.CurrentUICulture.Name;
            this.ScreenHeight = (int) ScreenHeight;
            this.ScreenWidth = (int) ScreenWidth;
            // The two integer divisions truncate bytes to MiB, then the double division gives GiB,
            // which is rounded up. For example, 17,045,651,456 bytes gives 16,256 MiB, which is
            // 15.875 GiB, stored as "16GB". A size of 0 gives "0GB".
            PhysicalMemory = Math.Ceiling(TotalPhysicalMemory / 1024UL / 1024UL / 1024d) + "GB";
            DeviceModels = Model;
            IPAddress = ip;
            DeviceBrand = Manufacture;
        }
        /// <summary>
        /// Every getter follows the same pattern: return the stored string when the key exists,
        /// otherwise query, pass the result to SetMachineInfo and return it. Whatever the query
        /// produced, even an empty or default value, is handed to the store.
        /// </summary>
        private string GetManufacture()
        {
            if (DBHelper.GetMachineInfo(dbFolder, "Manufacturer",out string res))
            {
                return res;
            }
            var value = ReadByWMI<string>("root\\cimv2", "Win32_Computersystem", "Manufacturer");
            DBHelper.SetMachineInfo(dbFolder,"Manufacturer",value);
            return value;
        }

        private string GetModel()
        {
            if (DBHelper.GetMachineInfo(dbFolder, "Model", out string res))
            {
                return res;
            }

            var value = ReadByWMI<string>("root\\cimv2", "Win32_Computersystem", "Model");
            DBHelper.SetMachineInfo(dbFolder, "Model", value);
            return value;
        }

        private ulong GetTotalPhysicalMemory()
        {
            if (DBHelper.GetMachineInfo(dbFolder, "TotalPhysicalMemory", out string res))
            {
                // Stored text that does not parse as ulong yields 0, the same result as a failed
                // WMI query.
                ulong.TryParse(res, out ulong number);
                return number;
            }
            var value = ReadByWMI<ulong>("root\\cimv2", "Win32_Computersystem", "TotalPhysicalMemory");
            DBHelper.SetMachineInfo(dbFolder, "TotalPhysicalMemory", value.ToString());
            return value;
        }

        private uint GetScreenHeight()
        {
            // nameof(ScreenHeight) is the text "ScreenHeight", which serves both as the store key
            // and as the WMI property name.
            if (DBHelper.GetMachineInfo(dbFolder, nameof(ScreenHeight), out string res))
            {
                uint.TryParse(res, out uint number);
                return number;
            }

            // Only the first Win32_DesktopMonitor instance with a non-null ScreenHeight counts, so
            // on several monitors a single monitor's size is reported.
            var value = ReadByWMI<uint>("root\\cimv2", "Win32_DesktopMonitor", "ScreenHeight");
            DBHelper.SetMachineInfo(dbFolder, nameof(ScreenHeight), value.ToString());
            return value;
        }

        private uint GetScreenWidth()
        {
            if (DBHelper.GetMachineInfo(dbFolder, nameof(ScreenWidth), out string res))
            {
                uint.TryParse(res, out uint number);
                return number;
            }
                        
            var value = ReadByWMI<uint>("root\\cimv2", "Win32_DesktopMonitor", "ScreenWidth");
            DBHelper.SetMachineInfo(dbFolder, nameof(ScreenWidth), value.ToString());
            return value;
        }

        private string GetVersion()
        {
            // No member here is called Version, so nameof(Version) resolves to the System.Version
            // type and yields the key "Version".
            if (DBHelper.GetMachineInfo(dbFolder, nameof(Version), out string res))
            {
                return res;
            }
            var value = ReadByWMI<string>("root\\cimv2", "Win32_OperatingSystem", "Version");
            DBHelper.SetMachineInfo(dbFolder, nameof(Version), value);
            return value;
        }

        private string GetOSArchitecture()
        {
            if (DBHelper.GetMachineInfo(dbFolder, "OSArchitecture", out string res))
            {
                return res;
            }
            var value = ReadByWMI<string>("root\\cimv2", "Win32_OperatingSystem", "OSArchitecture");
            DBHelper.SetMachineInfo(dbFolder, "OSArchitecture", value);
            return value;
        }

        private string GetIPAddress()
        {
            if (DBHelper.GetMachineInfo(dbFolder, nameof(IPAddress), out string res))
            {
                return res;
            }
            // WMI reports IPAddress as a string array per adapter. Only adapters that are
            // IP-enabled and have a MAC address are queried. ReadByWMI returns the array of the
            // first such adapter.
            var addresses =
                ReadByWMI<string[]>("root\\cimv2", "Win32_NetworkAdapterConfiguration",
                        "IPAddress",
                        "IPEnabled  = true and MacAddress is not null");
            // Only the first address in that array is kept, and it may be an IPv4 or an IPv6
            // address.
            if (addresses != null && addresses.Length > 0)
            {
                DBHelper.SetMachineInfo(dbFolder, nameof(IPAddress), addresses[0]);
                return addresses[0];
            }

            // When no adapter matches, an empty string is stored and returned instead of null.
            DBHelper.SetMachineInfo(dbFolder, nameof(IPAddress), "");
            return "";
        }

        /// <summary>
        /// Takes the UUID of the first Win32_ComputerSystemProduct instance. Any exception,
        /// including a null property value on ToString, is swallowed and leaves the result as "".
        /// </summary>
        private string GetUUID()
        {
            if (DBHelper.GetMachineInfo(dbFolder, "UUID", out string res))
            {
                return res;
            }
            string UUID = "";
             
            try
            {
                using (var searcher = new ManagementObjectSearcher(new SelectQuery("select * from Win32_ComputerSystemProduct")))
                {
                    foreach (ManagementBaseObject managementObject in searcher.Get())
                    {
                        using (managementObject)
                        {
                            UUID = managementObject["UUID"].ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            // nameof(UUID) names the local variable, so the key written here is "UUID", the same
            // key the lookup above reads.
            DBHelper.SetMachineInfo(dbFolder, nameof(UUID), UUID);
            return UUID;
        }

        /// <summary>
        /// GetMacByNetworkInterface can return the system product UUID when no interface qualifies.
        /// That fallback is stored under "MacAddress" like a real address.
        /// </summary>
        private string GetMacAddress()
        {
            if (DBHelper.GetMachineInfo(dbFolder, "MacAddress",out string res))
            {
                return res;
            }
            string macAddress = GetMacByNetworkInterface();
            DBHelper.SetMachineInfo(dbFolder, "MacAddress", macAddress);
            return macAddress;
        }

        /// <summary>
        /// Reads ProcessorId from the first Win32_Processor instance only. Any failure, such as a
        /// missing class or a null value, leaves "", and that empty value is still stored.
        /// </summary>
        public string GetCPUId()
        {
            if (DBHelper.GetMachineInfo(dbFolder, "ProcessorId",out string result))
            {
                return result;
            }

            string CPUId = "";
            try
            {
                using var searcher = new ManagementClass("Win32_Processor");
                using var managementObjectCollection = searcher.GetInstances();
                foreach (var managementBaseObject in managementObjectCollection)
                {
                    using var processor = (ManagementObject) managementBaseObject;
                    CPUId = processor.Properties["ProcessorId"].Value.ToString();
                    break;
                }
            }
            catch (Exception ex)
            {
                // ignored
            }
            DBHelper.SetMachineInfo(dbFolder, "ProcessorId", CPUId);
            return CPUId;
        }
        /// <summary>
        /// Reads MachineGuid from both the 64-bit and the 32-bit registry views. "default" marks an
        /// absent value. When both views hold a value, the 32-bit one wins because it is checked
        /// last. If a subkey cannot be opened, OpenSubKey returns null, the next call throws, and
        /// the catch leaves "".
        /// </summary>
        public string GetMachineGUID()
        {
            if (DBHelper.GetMachineInfo(dbFolder, "MachineGuid", out string result))
            {
                return result;
            }

            string machineCode = "";
            try
            {
                string guid64bit = String.Empty;
                string guid32bit = String.Empty;

                // 注册表信息：HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography: MachineGuid
                RegistryKey localMachineX64View = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey localMachineX32View = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey localKey64 = localMachineX64View.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", RegistryKeyPermissionCheck.ReadSubTree);
                RegistryKey localKey32 = localMachineX32View.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", RegistryKeyPermissionCheck.ReadSubTree);

                // "default" is only a marker for a missing value; the checks below compare against
                // it and never use it as a result.
                var value64 = localKey64.GetValue("MachineGuid", "default");
                var value32 = localKey32.GetValue("MachineGuid", "default");

                localKey64.Close();
                localKey32.Close();
                localMachineX64View.Close();
                localMachineX32View.Close();
                localKey64.Dispose();
                localKey32.Dispose();
                localMachineX64View.Dispose();
                localMachineX32View.Dispose();
                localKey64 = null;
                localKey32 = null;
                localMachineX32View = null;
                if (value64 != null && value64.ToString() != "default")
                {
                    machineCode = value64.ToString();
                }
                if(value32 != null && value32.ToString() != "default")
                {
                    machineCode = value32.ToString();
                }
            }
            catch (Exception ex)
            {
                // ignored
            }
            DBHelper.SetMachineInfo(dbFolder, "MachineGuid", machineCode);
            return machineCode;
        }
        /// <summary>
        /// Walks the network interfaces in enumeration order. It takes the first interface that is
        /// up, has a non-empty address and whose first six hex digits are not in the prefix list. A
        /// listed prefix clears the address and the loop moves on. If nothing qualifies, it falls
        /// back to the system product UUID. Any exception returns whatever was found so far.
        /// </summary>
        public string GetMacByNetworkInterface()
        {
            var macAddress = string.Empty;
            try
            {
                // 过滤条件
                var filterConditions = new[]
                {
                    "000569", // VMware
                    "000C29", // VMware
                    "005056", // VMware
                    "001c14", // VMware
                    "001C42", // Parallels
                    "0003FF", // Microsoft
                    "000F4B", // virtual
                    "00163E", // Xen
                    "080027" // VirtualBox
                };

                //获取网络接口信息   
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface ni in interfaces)
                {
                    if (ni.OperationalStatus == OperationalStatus.Up)
                    {
                        // The address bytes are joined with colons; for example, bytes
                        // 00-1A-2B-3C-4D-5E become "00:1A:2B:3C:4D:5E". An interface with no
                        // physical address gives "" and is skipped by the check below.
                        macAddress = BitConverter.ToString(ni.GetPhysicalAddress().GetAddressBytes()).Replace("-", ":");
                        if (!string.IsNullOrEmpty(macAddress))
                        {
                            // Dropping the colons and keeping six characters gives the vendor
                            // prefix; for example, "00:1A:2B:3C:4D:5E" gives "001A2B". This needs
                            // an address of at least three bytes.
                            var preFix = macAddress.Replace(":", "").Substring(0, 6);
                            if (!filterConditions.Contains(preFix))
                            {
                                break;
                            }
                            else
                            {
                                macAddress = string.Empty;
                            }
                        }
                    }
                }

                // Runs when no up interface passed the prefix filter. It uses the same WMI product
                // UUID as GetUUID, so the MAC field can end up equal to BIOSUUID.
                if (string.IsNullOrEmpty(macAddress))
                {
                    using (var searcher = new ManagementObjectSearcher(new SelectQuery("select * from Win32_ComputerSystemProduct")))
                    {
                        foreach (var managementObject in searcher.Get())

                        {
                            using (managementObject)
                            {
                                macAddress = managementObject["UUID"].ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // ignored
            }
            return macAddress;
        }
    }
}
