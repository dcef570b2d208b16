/*
 * Local storage in a LiteDB file, MyData.db, kept under the user's application-data folder in a
 * subfolder the caller names. It holds failed upload messages for resending, named device settings
 * with an update time, and per-name daily serial counters. Every method creates the folder if
 * needed, takes one static lock and opens the database only for that call, so calls from different
 * threads run one at a time.
 */
using LiteDB;
using System;
using System.Linq;

namespace DradaVio.Utils
{
    public class DBHelper
    {
        /// <summary>
        /// SpecialFolderOption.Create makes the base folder exist before it is used.
        /// </summary>
        static string savePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);

        /// <summary>
        /// One failed upload: the serialized message and the Beijing time it was stored, which
        /// decides whether it is resent on a given day.
        /// </summary>
        class UploadFailMsg
        {
            public int Id { get; set; }
            public string GUID { get; set; }
            public string Msg { get; set; }
            public DateTime CreateTime { get; set; }
        }

        static object DBLocker = new object();

        private static void CheckFolder(string _dbFolder)
        {
            if (!System.IO.Directory.Exists(savePath + $"/{_dbFolder}"))
            {
                System.IO.Directory.CreateDirectory(savePath + $"/{_dbFolder}");
            }
        }

        /// <summary>
        /// Matches on the Beijing calendar date only, so a message stored at 23:59 is no longer
        /// returned a minute later.
        /// </summary>
        public static string[] GetUploadFailStringForToday(string _dbFolder)
        {
            CheckFolder(_dbFolder);

            lock (DBLocker)
            using (var db = new LiteDatabase(savePath + $"/{_dbFolder}/MyData.db"))
            {
                var col = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                var list = col.Find(x => x.CreateTime.Date == EnvironmentHelper.GetBeijingTimeNow.Date);

                if (list.Count() > 0)
                {
                    return list.Select(v => v.Msg).ToArray();
                }
                return new string[] { };
            }
        }

        /// <summary>
        /// 获取到设备信息
        /// </summary>
        /// <param name="_dbFolder"></param>
        /// <param name="infoName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool GetMachineInfo(string _dbFolder, string infoName, out string value)
        {
            CheckFolder(_dbFolder);

            lock (DBLocker)
            using (var db = new LiteDatabase($@"{savePath}/{_dbFolder}/MyData.db"))
            {
                var col = db.GetCollection<Config>("Config");

                var cg = col.FindOne(v => v.Name == infoName);

                // A missing name gets a placeholder row with UpdateTime set to DateTime.MinValue.
                // That row keeps failing the age check below until SetMachineInfo writes a real
                // value.
                if (cg == null)
                {
                    cg = new Config() { Name = infoName, Value = null,UpdateTime = DateTime.MinValue };
                    col.Insert(cg);
                    value = null;
                    return false;
                }
                // A value older than 30 whole days counts as missing, e.g. one set 31 days ago
                // returns false. This check uses local time, not Beijing time.
                if ((DateTime.Now-cg.UpdateTime).Days > 30)
                {
                    value = null;
                    return false;
                }
                value = cg.Value;
                return true;
            }
        }

        /// <summary>
        /// 设置设备信息
        /// </summary>
        /// <param name="_dbFolder"></param>
        /// <param name="infoName"></param>
        /// <param name="value"></param>
        public static void SetMachineInfo(string _dbFolder, string infoName, string value)
        {
            CheckFolder(_dbFolder);

            lock (DBLocker)
            using (var db = new LiteDatabase($@"{savePath}/{_dbFolder}/MyData.db"))
            {
                var col = db.GetCollection<Config>("Config");

                var cg = col.FindOne(v => v.Name == infoName);

                // Inserts or updates by name and always refreshes UpdateTime, which restarts the
                // 30-day window in GetMachineInfo.
                if (cg == null)
                {
                    cg = new Config() { Name = infoName, Value = value, UpdateTime = DateTime.Now };
                    col.Insert(cg);
                }
                else
                {
                    cg.Value = value;
                    cg.UpdateTime = DateTime.Now;
                    col.Update(cg);
                }
            }
        }

        public static long GetFirstLauchTime(string _dbFolder)
        {
            CheckFolder(_dbFolder);

            long time;
            lock (DBLocker)
            using (var db = new LiteDatabase($@"{savePath}/{_dbFolder}/MyData.db"))
            {
                var col = db.GetCollection<Config>("Config");

                var cg = col.FindOne(v => v.Name == "FirstInstall");

                // The first call stores the current time as Unix seconds; every later call returns
                // that stored value, the first launch seen for this folder.
                if (cg == null)
                {
                    cg = new Config() { Name = "FirstInstall" ,Value = new DateTimeOffset(DateTime.Now.ToUniversalTime()).ToUnixTimeSeconds().ToString() };
                    col.Insert(cg);
                }
                time = long.Parse(cg.Value);
            }
            return time;
        }

        public static void SetUploadFailString(string msg, string _dbFolder)
        {
            CheckFolder(_dbFolder);

            lock (DBLocker)
            {
                using (var db = new LiteDatabase($@"{savePath}/{_dbFolder}/MyData.db"))
                {
                    var col = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                    // Each row gets its own GUID, so saving the same text twice creates two rows.
                    var newMsg = new UploadFailMsg() { GUID = Guid.NewGuid().ToString(), Msg = msg, CreateTime = EnvironmentHelper.GetBeijingTimeNow };
                    col.Insert(newMsg);
                }
            }
        }

        public static void DeleteUploadFailString(string msg, string _dbFolder)
        {
            CheckFolder(_dbFolder);

            lock (DBLocker)
            {
                using (var db = new LiteDatabase($@"{savePath}/{_dbFolder}/MyData.db"))
                {
                    var col = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                    // Matches the exact message text and removes only the first matching row.
                    var del = col.FindOne(v => v.Msg == msg);
                    if (del != null)
                    {
                        col.Delete(del.Id);
                    }
                }
            }
        }

        class Config
        {
            public int id { get; set; }
            public string Name { get; set; }
            public string Value { get; set; }
            public DateTime UpdateTime { get; set; }
        }

        class IncreaseNo
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Value { get; set; }
            public DateTime RecordDate { get; set; }
            public string Version { get; set; }
        }


        /// <summary>
        /// Returns a per-name counter that restarts at 0 when the Beijing date or the version
        /// changes. Example: calls on one day with one version return 0, 1, 2; the first call on
        /// the next day or after an upgrade returns 0 again.
        /// </summary>
        public static int GetUpdateSerialNo(string name, string _dbFolder, string version)
        {
            CheckFolder(_dbFolder);

            lock (DBLocker)
            {
                using (var db = new LiteDatabase($@"{savePath}\{_dbFolder}\MyData.db"))
                {
                    var col = db.GetCollection<IncreaseNo>("IncreaseNo");

                    var cg = col.FindOne(v => v.Name == name);

                    if (cg == null)
                    {
                        col.Insert(new IncreaseNo() { Name = name, Value = 0, RecordDate = EnvironmentHelper.GetBeijingTimeNow , Version = version });
                        return 0;
                    }
                    else
                    {
                        if (cg.RecordDate.Date == EnvironmentHelper.GetBeijingTimeNow.Date && cg.Version == version)
                        {
                            cg.Value++;
                            col.Update(cg);
                            return cg.Value;
                        }
                        else
                        {
                            cg.Value = 0;
                            cg.RecordDate = EnvironmentHelper.GetBeijingTimeNow;
                            cg.Version = version;
                            col.Update(cg);
                            return 0;
                        }
                    }
                }
            }
        }

    }
}
