/*
 * Tests the machine-info, storage and record helpers of the analysis library on this machine. A
 * class fixture writes a fresh MachineGuid to the registry and builds a param factory over a
 * unique store folder. MachineInfoTests then compares what LocalInfoReader reports and stores with
 * values read straight from /proc/meminfo and through WMIReader. DBHelperTests use a new folder
 * for each test to check the thirty-day expiry of stored machine info and the kept first launch
 * time. RecordHelperTests cover MD5, gzip, the JSON round trip of a record's user fields and the
 * where clause of ReadByWMI.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DradaVio.MsgModels;
using DradaVio.Utils;
using LiteDB;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Only the parts of 001 that touch no WPF type run here; the report calls load OutPutWindow.
    public class MachineInfoFixture : IDisposable
    {
        public const string CryptographyKey = @"SOFTWARE\Microsoft\Cryptography";
        /// <summary>
        /// A new folder per fixture keeps each run's store apart from earlier runs, and Dispose
        /// removes it.
        /// </summary>
        public readonly string Folder = "tests-" + Guid.NewGuid();
        public readonly string MachineGuid = Guid.NewGuid().ToString();
        public readonly BelviLixParamFactory Factory;
        public readonly LocalInfoReader Reader;

        public MachineInfoFixture()
        {
            // The GUID is written before the factory and reader are built, so anything they read
            // from this key during construction sees the fresh value.
            using (var key = Registry.LocalMachine.CreateSubKey(CryptographyKey))
            {
                key.SetValue("MachineGuid", MachineGuid);
            }
            // The factory hands its store folder to LocalInfoReader, as ReportAppLaunch does.
            Factory = new BelviLixParamFactory("TestApp", "1.0", "direct_package", 0, 0, false, Folder, true);
            Reader = LocalInfoReader.Instance;
        }

        /// <summary>
        /// The store lives under the ApplicationData folder, and Dispose deletes it recursively.
        /// </summary>
        public static string StorePath(string folder) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folder);

        public void Dispose()
        {
            // With false, DeleteValue does not throw when the value is already gone.
            Registry.LocalMachine.OpenSubKey(CryptographyKey, true).DeleteValue("MachineGuid", false);
            Directory.Delete(StorePath(Folder), true);
        }
    }

    public class MachineInfoTests : IClassFixture<MachineInfoFixture>
    {
        readonly MachineInfoFixture machine;

        public MachineInfoTests(MachineInfoFixture machine)
        {
            this.machine = machine;
        }

        [Fact]
        public void MachineInfoComesFromTheMachineAndIsStoredUnderTheKeyItIsReadBy()
        {
            var reader = machine.Reader;
            var wmi = new WMIReader();
            // MemTotal is given in kB, so this is the machine's memory in kibibytes.
            var memTotal = ulong.Parse(Regex.Match(File.ReadLines("/proc/meminfo").First(v => v.StartsWith("MemTotal:")), @"\d+").Value);

            // The first division is integer division on ulong and the second is a double division.
            // For example, 16318000 kB gives 15935, then 15.56, which is rounded up to "16GB".
            Assert.Equal(Math.Ceiling(memTotal / 1024 / 1024d) + "GB", reader.PhysicalMemory);
            var version = wmi.ReadByWMI<string>("root\\cimv2", "Win32_OperatingSystem", "Version");
            var architecture = wmi.ReadByWMI<string>("root\\cimv2", "Win32_OperatingSystem", "OSArchitecture");

            Assert.Equal(version + "-" + architecture, reader.OSVersion);
            Assert.Equal(machine.MachineGuid, reader.MachineGUID);
            Assert.False(string.IsNullOrEmpty(reader.IPAddress));

            // Each pair is a stored key and the value it must hold. Memory is stored in bytes (kB
            // times 1024), while the reader shows it in GB.
            var stored = new[]
            {
                ("Manufacturer", reader.DeviceBrand), ("Model", reader.DeviceModels), ("TotalPhysicalMemory", (memTotal * 1024).ToString()),
                ("ScreenHeight", reader.ScreenHeight.ToString()), ("ScreenWidth", reader.ScreenWidth.ToString()),
                ("Version", version), ("OSArchitecture", architecture),
                ("IPAddress", reader.IPAddress), ("UUID", reader.Uuid), ("MacAddress", reader.MACAddress),
                ("ProcessorId", reader.CpuId), ("MachineGuid", reader.MachineGUID),
            };
            foreach (var (key, value) in stored)
            {
                // The key is passed as the assertion message, so a failure names the missing
                // entry.
                Assert.True(DBHelper.GetMachineInfo(machine.Folder, key, out var found), key);
                Assert.Equal(value ?? "", found ?? ""); // LiteDB keeps an empty string as null
            }
        }

        [Fact]
        public void UserIdJoinsMacAddressAppNameAndDeviceModel()
        {
            // GetUserId returns Base64, and the decoded bytes are read as one char per byte.
            var id = Convert.FromBase64String(machine.Factory.GetUserId());

            Assert.Equal(machine.Reader.MACAddress + "TestApp" + machine.Reader.DeviceModels, new string(id.Select(v => (char)v).ToArray()));
        }
    }

    public class DBHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own store folder.
        /// </summary>
        readonly string folder = "tests-" + Guid.NewGuid();

        public void Dispose() => Directory.Delete(MachineInfoFixture.StorePath(folder), true);

        [Fact]
        public void MachineInfoIsFoundUntilItIsOlderThanThirtyDays()
        {
            // An empty store reports not found and gives a null value.
            Assert.False(DBHelper.GetMachineInfo(folder, "Model", out var missing));
            Assert.Null(missing);

            DBHelper.SetMachineInfo(folder, "Model", "M1");
            Assert.True(DBHelper.GetMachineInfo(folder, "Model", out var value));
            Assert.Equal("M1", value);

            // The database is opened directly to backdate the entry, and the using block closes it
            // before DBHelper reads again.
            using (var db = new LiteDatabase(Path.Combine(MachineInfoFixture.StorePath(folder), "MyData.db")))
            {
                var col = db.GetCollection("Config");
                var doc = col.FindOne(Query.EQ("Name", "Model"));
                // Thirty-one days back is one day past the thirty-day limit, so the following read
                // must report not found.
                doc["UpdateTime"] = DateTime.Now.AddDays(-31);
                col.Update(doc);
            }
            Assert.False(DBHelper.GetMachineInfo(folder, "Model", out _));
        }

        [Fact]
        public void FirstLaunchTimeIsKeptFromTheFirstCall()
        {
            var first = DBHelper.GetFirstLauchTime(folder);
            // After sleeping over a second, a recomputed time would differ from the first one, so
            // equal values show that the stored time was kept.
            Thread.Sleep(1100);

            Assert.Equal(first, DBHelper.GetFirstLauchTime(folder));
            // The stored value is Unix seconds, and it is at least one second in the past because
            // of the sleep.
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - first, 1, 10);
        }
    }

    public class RecordHelperTests
    {
        [Fact]
        public void Md5IsThirtyTwoLowercaseHexDigits()
        {
            // This is the MD5 of empty input, given as 32 lowercase hex digits.
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", BelviLixParamFactory.GetMD5WithString(""));
        }

        [Fact]
        public void GzipBodyUnzipsToTheUtf8TextAndEmptyTextGivesNull()
        {
            // The Chinese text checks that the body is encoded as UTF-8 and not as a single-byte
            // encoding.
            var text = "{\"en\":\"wm_launch_event\",\"c\":\"渠道\"}";
            using (var zip = new GZipStream(new MemoryStream(PostClient.GZipCompressString(text)), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
            {
                Assert.Equal(text, reader.ReadToEnd());
            }
            Assert.Null(PostClient.GZipCompressString(""));
            Assert.Null(PostClient.GZipCompressString(null));
        }

        [Fact]
        public void LoginIdAndVipExpiryOfARecordReadBackFromJsonAreSentAgain()
        {
            // The user fields "id" and "vd" under "u" must survive deserializing the record and
            // serializing it again.
            var record = JsonConvert.DeserializeObject<BelviLixAnalysisParamModel>("{\"u\":{\"id\":\"42\",\"vd\":\"1767225600\"}}");

            var user = JObject.FromObject(record)["u"];
            Assert.Equal("42", (string)user["id"]);
            Assert.Equal("1767225600", (string)user["vd"]);
        }

        [Fact]
        public void WmiReadAddsWhereOnlyWhenAConditionIsGiven()
        {
            var wmi = new WMIReader();

            // A condition of only whitespace must give the same answer as no condition at all.
            Assert.Equal(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit", wmi.ReadByWMI<string>("root\\cimv2", "Win32_OperatingSystem", "OSArchitecture", " "));
            // When no instance matches the condition, the result is the default value, which is
            // null for string.
            Assert.Null(wmi.ReadByWMI<string>("root\\cimv2", "Win32_OperatingSystem", "OSArchitecture", "OSArchitecture = 'none'"));
            Assert.True(wmi.ReadByWMI<ulong>("root\\cimv2", "Win32_ComputerSystem", "TotalPhysicalMemory") > 0);
        }
    }
}
