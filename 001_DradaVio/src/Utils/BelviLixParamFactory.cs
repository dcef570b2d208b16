/*
 * Builds the event records that PostClient sends. Each GetModelBy... method starts from
 * GetStandardModel, which fills the app, user, device and geo sections from the constructor
 * arguments and the LocalInfoReader singleton. It then sets the session, the event name, the event
 * time in Unix seconds and an event-specific parameter object. The constructor must run before
 * LocalInfoReader.Instance is first read, because it sets the folder the reader's stored lookups
 * use. Every event takes two counters from DBHelper.GetUpdateSerialNo: one keyed by the event name
 * and one by "TotalCount".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using DradaVio.MsgModels;
using DradaVio.Utils;
using System.Text;
using System.Text.RegularExpressions;


namespace DradaVio.Utils
{
    public class BelviLixParamFactory
    {
        /// <summary>
        /// Extra user fields set through AddUserInfo. The field is static, so every factory
        /// instance shares it, and each record receives a snapshot of it.
        /// </summary>
        private static Dictionary<string, object> customerUserInfo = new Dictionary<string, object>();
        public bool IsInitialized { get; private set; }
        private int _appID;
        /// <summary>
        /// One GUID per factory instance, shared by every event that instance builds, so all events
        /// from one factory report the same session.
        /// </summary>
        private string session = Guid.NewGuid().ToString();
        private bool _isActiveTag;
        internal string _appName;
        internal string _appVersion;
        private bool _isVip;
        internal string _channelName;
        private long _firstInstall;
        private long _lastUpdate;
        public string _dbFolder { get; private set; }
        public string _Guid { get; private set; }
        public BelviLixParamFactory(string appName, string appVersion, string channelName, long firstInstall, long lastUpdate, bool isVip, string dbFolder, bool isActiveTag)
        {
            // This is the only place that sets IsInitialized, so any constructed factory reports
            // true.
            IsInitialized = true;
            _appName = appName;
            _appVersion = appVersion;
            _channelName = channelName;
            _firstInstall = firstInstall;
            _lastUpdate = lastUpdate;
            _isVip = isVip;
            _dbFolder = dbFolder;
            _isActiveTag = isActiveTag;
            // Hands the folder to the reader's static field before the reader singleton is
            // created.
            LocalInfoReader.dbFolder = _dbFolder;
        }
        public static void SetUserID()
        {
        }

        /// <summary>
        /// Adds the key or replaces its value. Keys use the dictionary's default case-sensitive
        /// comparison, so "Age" and "age" are separate entries.
        /// </summary>
        public static void AddUserInfo(string key, object value)
        {
            if (customerUserInfo.ContainsKey(key))
            {
                customerUserInfo[key] = value;
            }
            else
            {
                customerUserInfo.Add(key, value);
            }
        }

        private static string MACAddressToGuid(string macaddress)
        {
            if (IsGuidByReg(macaddress))
                return macaddress;
            Int64 v1 = Convert.ToInt64(String.Join("", macaddress.Split(':')), 16);
            Guid guid = new Guid((uint)v1, (byte)v1, (byte)v1, (byte)v1, (byte)v1, (byte)v1, (byte)v1, (byte)v1, (byte)v1, (byte)v1, (byte)v1);
            return guid.ToString();
        }
        private static bool IsGuidByReg(string strSrc)
        {
            Regex g = new Regex("^[A-F0-9]{8}(-[A-F0-9]{4}){3}-[A-F0-9]{12}$", RegexOptions.Compiled);
            return g.IsMatch(strSrc);
        }
        /// <summary>
        /// Hashes the UTF-8 bytes and writes each byte as two lowercase hex digits. For example,
        /// byte 0x0A becomes "0a", and the 16 bytes make 32 characters. The final PadLeft therefore
        /// never adds anything.
        /// </summary>
        public static string GetMD5WithString(string source)
        {
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            //将字符串转换成字节数组
            byte[] buf = Encoding.UTF8.GetBytes(source);
            byte[] b = md5Hasher.ComputeHash(buf, 0, buf.Length);
            md5Hasher.Clear();
            string ret = string.Empty;
            for (int i = 0; i < b.Length; i++)
                ret += Convert.ToString(b[i], 16).PadLeft(2, '0');
            ret = ret.PadLeft(32, '0');
            return ret;
        }
        /// <summary>
        /// Any exception while filling the sections is swallowed, so a caller can receive a model
        /// with later sections unset. For example, if LocalInfoReader throws, UserInfo and
        /// DeviceInfo stay null.
        /// </summary>
        private BelviLixAnalysisParamModel GetStandardModel()
        {
            BelviLixAnalysisParamModel belviLixParam = new BelviLixAnalysisParamModel();
            try
            {
                // Each character of MAC address plus app name is narrowed to its low byte, then
                // Base64-encoded. For example, "AB" plus "x" gives bytes 41 42 78 and the ID
                // "QUJ4". Non-ASCII characters lose their high byte.
                belviLixParam.UserID = Convert.ToBase64String((LocalInfoReader.Instance.MACAddress + _appName).Select(v => (byte)v).ToArray());
                belviLixParam.ChannelName = _channelName;
                belviLixParam.AppInfo = new BelviLixAnalysisParamModel.AppInfoModel()
                {
                    AppName = _appName,
                    AppVersionCode = _appVersion,
                    AppVersionName = _appVersion,
                    InstallSource = _channelName,
                    FirstActiveChannelName = _channelName,
                    IsGenuine = true,
                    SignMd5 = GetMD5WithString(_appName)
                };
                belviLixParam.UserInfo = new BelviLixAnalysisParamModel.UserInfoModel()
                {
                    UserIP = LocalInfoReader.Instance.IPAddress,
                    IsVip = _isVip,
                    Param = customerUserInfo.ToList()
                };

                // DeviceID and OAID both carry MACAddress, which may be the product UUID fallback
                // rather than a hardware address.
                belviLixParam.DeviceInfo = new BelviLixAnalysisParamModel.DeviceInfoModel()
                {
                    DeviceID = LocalInfoReader.Instance.MACAddress,
                    OAID = LocalInfoReader.Instance.MACAddress, //主要是IMEI或者MAC地址
					WMDeviceID = LocalInfoReader.Instance.Guid,
                    BIOSUUID = LocalInfoReader.Instance.Uuid,
                    MachineGUID = LocalInfoReader.Instance.MachineGUID,
                    CpuId = LocalInfoReader.Instance.CpuId,
                    Category = LocalInfoReader.Instance.Category,
                    OS = LocalInfoReader.Instance.OS,
                    OSVersion = LocalInfoReader.Instance.OSVersion,
                    Language = LocalInfoReader.Instance.Language,
                    DeviceBrand = LocalInfoReader.Instance.DeviceBrand,
                    DeviceModels = LocalInfoReader.Instance.DeviceModels,
                    PhysicalMemory = LocalInfoReader.Instance.PhysicalMemory,
                    ScreenHeight = LocalInfoReader.Instance.ScreenHeight,
                    ScreenWidth = LocalInfoReader.Instance.ScreenWidth,
                    ScreenResolution = LocalInfoReader.Instance.ScreenResolution,
                    FirstInstall = _firstInstall,
                    LastUpdate = _lastUpdate,
                };


                belviLixParam.GeoInfo = new BelviLixAnalysisParamModel.GeoInfoModel()
                {
                    Zone = LocalInfoReader.Instance.TimeZone,
                    Country = LocalInfoReader.Instance.Country,
                };
            }
            catch (Exception ex)
            {

            }
            return belviLixParam;
        }
        /// <summary>
        /// A launch record reports the install time as both FirstInstall and FirstLauch. Its own
        /// counter is keyed "wm_launch_event".
        /// </summary>
        public BelviLixAnalysisParamModel GetModelByLaunchEvent()
        {
            // DateTime.Now has local Kind, and DateTimeOffset keeps its local offset, so the Unix
            // seconds describe the true instant whatever the local time zone.
            var now = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();

            BelviLixAnalysisParamModel belviLixParam = GetStandardModel();

            belviLixParam.SessionID = session;
            belviLixParam.EventName = "wm_launch_event";
            belviLixParam.EventTime = now;
            belviLixParam.EventParam = new WMLaunchEventParamModel()
            {
                FirstInstall = _firstInstall,
                FirstLauch = _firstInstall,
                LastUpdate = _lastUpdate,
                SerialNo = DBHelper.GetUpdateSerialNo(belviLixParam.EventName, _dbFolder, _appVersion),
                Active_Tag = _isActiveTag ? "yes" : "no",
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount", _dbFolder, _appVersion)
            };
            return belviLixParam;
        }

        /// <summary>
        /// Unlike UserID in GetStandardModel, this ID also appends DeviceModels, so the two values
        /// differ for the same machine.
        /// </summary>
        public string GetUserId()
        {
            return Convert.ToBase64String((LocalInfoReader.Instance.MACAddress+_appName+LocalInfoReader.Instance.DeviceModels).Select(v => (byte)v).ToArray());
        }

        /// <summary>
        /// Wraps a free-text error message in a "WinExceptionEvent" record with its own counter.
        /// </summary>
        public BelviLixAnalysisParamModel GetModelByException(string exception)
        {
            BelviLixAnalysisParamModel belviLixParam = GetStandardModel();
            belviLixParam.SessionID = session;
            belviLixParam.EventName = "WinExceptionEvent";
            belviLixParam.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            belviLixParam.EventParam = new WinExceptionEventParamModel()
            {
                ErrorMsg = exception,
                SerialNo = DBHelper.GetUpdateSerialNo(belviLixParam.EventName, _dbFolder, _appVersion),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount", _dbFolder, _appVersion),
                Active_Tag = _isActiveTag ? "yes" : "no"
            };
            return belviLixParam;
        }

        /// <summary>
        /// Builds an "expt" record. Type is always "1", funcName goes into Position, the exception
        /// text goes into StackMsg, and code is passed through unchanged.
        /// </summary>
        public BelviLixAnalysisParamModel GetModelByFormalException(string exception, string className,string funcName,string code)
        {
            BelviLixAnalysisParamModel belviLixParam = GetStandardModel();
            belviLixParam.SessionID = session;
            belviLixParam.EventName = "expt";
            belviLixParam.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            belviLixParam.EventParam = new FormalExceptionEventParamModel()
            {
                ClassName= className,
                StackMsg= exception,
                Type= "1",
                Code=code, 
                Position = funcName,
                SerialNo = DBHelper.GetUpdateSerialNo(belviLixParam.EventName, _dbFolder, _appVersion),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount", _dbFolder, _appVersion),
                Active_Tag = _isActiveTag ? "yes" : "no"
            };
            return belviLixParam;
        }
        public BelviLixAnalysisParamModel GetModelByPageLoaded(string pageName)
        {
            BelviLixAnalysisParamModel belviLixParam = GetStandardModel();
            belviLixParam.SessionID = session;
            belviLixParam.EventName = "page_event";
            belviLixParam.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            belviLixParam.EventParam = new PageEventParamModel()
            {
                PageURL = pageName,
                SerialNo = DBHelper.GetUpdateSerialNo(belviLixParam.EventName, _dbFolder, _appVersion),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount", _dbFolder, _appVersion),
                Active_Tag = _isActiveTag ? "yes" : "no"
            };
            return belviLixParam;
        }

        /// <summary>
        /// The caller's event name is both the record name and the counter key, so each custom name
        /// counts its own sequence. PostClient.Send later merges paramPairs into the event
        /// parameter JSON object.
        /// </summary>
        public BelviLixAnalysisParamModel GetModelByCustomEvent(string eventName, List<KeyValuePair<string, object>> paramPairs)
        {
            BelviLixAnalysisParamModel belviLixParam = GetStandardModel();
            belviLixParam.SessionID = session;
            belviLixParam.EventName = eventName;
            belviLixParam.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            belviLixParam.EventParam = new CustomEventParamModel()
            {
                SerialNo = DBHelper.GetUpdateSerialNo(belviLixParam.EventName, _dbFolder, _appVersion),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount", _dbFolder, _appVersion),
                Param = paramPairs,
                Active_Tag = _isActiveTag ? "yes" : "no"
            };
            return belviLixParam;
        }
        /// <summary>
        /// The name "Health" is what PostClient.Post checks to treat a record as a heartbeat, whose
        /// outcome goes to SucHeart instead of being saved on failure.
        /// </summary>
        public BelviLixAnalysisParamModel GetModelByHeartBeat()
        {
            BelviLixAnalysisParamModel belviLixParam = GetStandardModel();
            belviLixParam.SessionID = session;
            belviLixParam.EventName = "Health";
            belviLixParam.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            belviLixParam.EventParam = new HeartBeatEventParamModel()
            {
                SerialNo = DBHelper.GetUpdateSerialNo(belviLixParam.EventName, _dbFolder, _appVersion),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount", _dbFolder, _appVersion),
                Active_Tag = _isActiveTag ? "yes" : "no"
            };
            return belviLixParam;
        }

        /// <summary>
        /// 获取购买事件模板
        /// </summary>
        /// <param name="category">购买类型</param>
        /// <param name="amount">购买数量</param>
        /// <param name="unit">单位</param>
        /// <param name="channel">购买渠道</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="suc">是否成功</param>
        /// <param name="purchaseSource">购买来源</param>
        public BelviLixAnalysisParamModel GetModelByPurchase(string category, int amount, string unit,
           string channel, string orderNo, bool suc,string purchaseSource)
        {
            // The record's IsVip is replaced by the purchase outcome, for this record only; _isVip
            // is left untouched. The try covers a null UserInfo when GetStandardModel failed part
            // way.
            BelviLixAnalysisParamModel belviLixParam = GetStandardModel();
            try
            {
                belviLixParam.UserInfo.IsVip = suc;
            }
            catch (Exception ev)
            {

            }

            belviLixParam.SessionID = session;
            belviLixParam.EventName = "purchase";
            belviLixParam.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            // PurchaseTime is always 1 and PurchaseType is always "normal". The category text goes
            // into PurchaseLength. suc selects "success" or "cancel".
            belviLixParam.EventParam = new PurchaseEventParamModel()
            {
                PurchaseAmount = amount,
                PurchaseUnit = unit,
                PurchaseMode = channel,
                PurchaseTime = 1,
                PurchaseSource= purchaseSource,
                PurchaseLength = category,
                PurchaseState = suc ? "success" : "cancel",
                PurchaseType = "normal",
                PurchaseOrder = orderNo,
                InstallTime = _firstInstall,
                LastUpdateTime = _lastUpdate,
                SerialNo = DBHelper.GetUpdateSerialNo(belviLixParam.EventName, _dbFolder, _appVersion),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount", _dbFolder, _appVersion),
                Active_Tag = _isActiveTag ? "yes" : "no"
            };

            return belviLixParam;
        }

        /// <summary>
        /// Only records built after this call see the new value; records already queued keep the
        /// old one.
        /// </summary>
        public void UpdateVipValue(bool isVip)
        {
            _isVip = isVip;
        }
    }

}
