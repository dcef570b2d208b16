/*
 * Defines the envelope sent for every analytics event and its nested user, device, app and
 * location models, all serialized by Newtonsoft.Json under short keys. The event-specific data
 * sits in EventParam, which is typed as the interface, so serialization writes the properties of
 * whatever concrete payload is assigned. Many setters are internal, so code outside this assembly
 * can read but not fill those values; because each has [JsonProperty], Newtonsoft.Json can still
 * set them when deserializing. Keys are scoped per object and reused across levels: "d" is the
 * device object at the top but DeviceID inside it.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace DradaVio.MsgModels;

/// <summary>
/// Records kept in the local store are written and read with PostClient.StoreSettings, whose
/// type-name handling lets "ep" be read back as its payload's type. Value-type members such as
/// "et" and "v" are always written, 0 or false when unset.
/// </summary>
[JsonObject]
public class BelviLixAnalysisParamModel {

	/// <summary>
	///     当前应用UUID
	/// </summary>
	[JsonProperty("id")]
	public string UserID { get; internal set; }

	/// <summary>
	///     UserInfo
	/// </summary>
	[JsonProperty("u")]
	public UserInfoModel UserInfo { get; set; }

	/// <summary>
	///     AppInfo
	/// </summary>
	[JsonProperty("a")]
	public AppInfoModel AppInfo { get; internal set; }

	/// <summary>
	///     当前发行渠道
	/// </summary>
	[JsonProperty("c")]
	public string ChannelName { get; set; }

	/// <summary>
	///     DeviceInfo
	///     DeviceUUID
	/// </summary>
	[JsonProperty("d")]
	public DeviceInfoModel DeviceInfo { get; internal set; }

	/// <summary>
	///     SessionId
	/// </summary>
	[JsonProperty("s")]
	public string SessionID { get; internal set; }

	/// <summary>
	///     事件名
	/// </summary>
	[JsonProperty("en")]
	public string EventName { get; internal set; }

	/// <summary>
	///     事件时间
	/// </summary>
	[JsonProperty("et")]
	public long EventTime { get; internal set; }

	/// <summary>
	///     ParamModel
	/// </summary>
	[JsonProperty("ep")]
	public IEventParamModel EventParam { get; set; }

	/// <summary>
	///     地址
	/// </summary>
	[JsonProperty("g")]
	public GeoInfoModel GeoInfo { get; internal set; }

	/// <summary>
	/// User details are written under key "u". IsVip is a bool, so "v" is always emitted, false
	/// when never set.
	/// </summary>
	public class UserInfoModel {

		/// <summary>
		///     当前登录ID
		/// </summary>
		[JsonProperty("id")]
		public string LoginID { get; set; }

		/// <summary>
		///     当前用户IP
		/// </summary>
		[JsonProperty("ip")]
		public string UserIP { get; set; }

		/// <summary>
		///     到期时间戳
		/// </summary>
		[JsonProperty("vd")]
		public string VIPDuration { get; set; }

		[JsonProperty("vf")]
		public string VIPFunctions { get; set; }

		/// <summary>
		///     是否VIP
		/// </summary>
		[JsonProperty("v")]
		public bool IsVip { get; set; }

		/// <summary>
		///     用户类型
		/// </summary>
		[JsonProperty("type")]
		public string Type { get; set; }

		/// <summary>
		/// Extra user key/value pairs kept for in-process use; [JsonIgnore] keeps them out of the
		/// "u" object, and the internal setter limits assignment to this assembly.
		/// </summary>
		[JsonIgnore]
		public List<KeyValuePair<string, object>> Param { get; internal set; }

	}

	/// <summary>
	///     设备和操作系统&硬件信息
	/// </summary>
	public class DeviceInfoModel {

		/// <summary>
		///     设备UUId<br />
		///     android -> androidId<br />
		///     ios -> UIIdentifierForVendor<br />
		///     wm -> biosUuid + cpuId<br />
		/// </summary>
		[JsonProperty("d")]
		public string DeviceID { get; internal set; }

		/// <summary>
		///     OAID
		///     wm -> macAddress
		/// </summary>
		[JsonProperty("o")]
		public string OAID { get; internal set; }

		/// <summary>
		///     wm<br />
		///     harddiskguid + userprofile
		/// </summary>
		[JsonProperty("w")]
		public string WMDeviceID { get; internal set; }

		/// <summary>
		///     设备类别
		/// </summary>
		[JsonProperty("c")]
		public string Category { get; internal set; }

		/// <summary>
		///     操作系统
		/// </summary>
		[JsonProperty("os")]
		public string OS { get; internal set; }

		/// <summary>
		///     操作系统版本
		/// </summary>
		[JsonProperty("ov")]
		public string OSVersion { get; internal set; }

		/// <summary>
		///     操作系统语言
		/// </summary>
		[JsonProperty("lg")]
		public string Language { get; internal set; }

		/// <summary>
		///     设备品牌
		/// </summary>
		[JsonProperty("db")]
		public string DeviceBrand { get; internal set; }

		/// <summary>
		///     设备型号
		/// </summary>
		[JsonProperty("dm")]
		public string DeviceModels { get; internal set; }

		/// <summary>
		///     运存（单位MB）
		/// </summary>
		[JsonProperty("pm")]
		public string PhysicalMemory { get; internal set; }

		/// <summary>
		///     屏幕长
		/// </summary>
		[JsonProperty("sh")]
		public int ScreenHeight { get; internal set; }

		/// <summary>
		///     屏幕宽
		/// </summary>
		[JsonProperty("sw")]
		public int ScreenWidth { get; internal set; }

		/// <summary>
		///     屏幕分辨率
		/// </summary>
		[JsonProperty("s")]
		public string ScreenResolution { get; internal set; }

		/// <summary>
		///     应用首装时间戳
		/// </summary>
		[JsonProperty("fi")]
		public long FirstInstall { get; internal set; }

		/// <summary>
		///     应用最后更新时间戳
		/// </summary>
		[JsonProperty("lu")]
		public long LastUpdate { get; internal set; }

		/// <summary>
		///     Windows
		///     生产商&主板型号&BIOS版本号
		/// </summary>
		[JsonProperty("biosUuid")]
		public string BIOSUUID { get; internal set; }

		/// <summary>
		///     Windows
		///     cpu序列号
		/// </summary>
		[JsonProperty("cpuId")]
		public string CpuId { get; internal set; }

		/// <summary>
		/// Unlike the short codes above, this and the two fields before it use camelCase keys
		/// (biosUuid, cpuId, machineGuid). In this object "c" is Category and "s" is
		/// ScreenResolution, not the envelope's channel and session.
		/// </summary>
		[JsonProperty("machineGuid")]
		public string MachineGUID { get; internal set; }

	}

	/// <summary>
	/// App details are written under key "a", and every setter is public. Here "g" is the IsGenuine
	/// bool, always written and false unless set, while at the top level "g" holds the location
	/// object.
	/// </summary>
	public class AppInfoModel {

		/// <summary>
		///     包名称
		/// </summary>
		[JsonProperty("ad")]
		public string AppName { get; set; }

		/// <summary>
		///     应用版本名
		/// </summary>
		[JsonProperty("av")]
		public string AppVersionName { get; set; }

		/// <summary>
		///     应用版本号
		/// </summary>
		[JsonProperty("vc")]
		public string AppVersionCode { get; set; }

		/// <summary>
		///     安装源
		/// </summary>
		[JsonProperty("ns")]
		public string InstallSource { get; set; }

		/// <summary>
		///     首次激活渠道
		/// </summary>
		[JsonProperty("fa")]
		public string FirstActiveChannelName { get; set; }

		/// <summary>
		///     是否是正版
		/// </summary>
		[JsonProperty("g")]
		public bool IsGenuine { get; set; }

		/// <summary>
		///     程序集签名Md5
		/// </summary>
		[JsonProperty("sm")]
		public string SignMd5 { get; set; }

	}

	/// <summary>
	/// Location under the envelope's "g" key; coordinates are kept as strings, so this model does
	/// no numeric parsing or formatting. Longitude is written as "lt" and Latitude as "lu", and
	/// "lu" also names LastUpdate in the device object.
	/// </summary>
	public class GeoInfoModel {

		/// <summary>
		///     分区 属于国家的一部分
		/// </summary>
		[JsonProperty("z")]
		public string Zone { get; internal set; }

		/// <summary>
		///     国家
		/// </summary>
		[JsonProperty("c")]
		public string Country { get; internal set; }

		/// <summary>
		///     省份
		/// </summary>
		[JsonProperty("p")]
		public string Provice { get; internal set; }

		/// <summary>
		///     城市
		/// </summary>
		[JsonProperty("cy")]
		public string City { get; internal set; }

		/// <summary>
		///     街道
		/// </summary>
		[JsonProperty("s")]
		public string Street { get; internal set; }

		/// <summary>
		///     经度
		/// </summary>
		[JsonProperty("lt")]
		public string Longitude { get; internal set; }

		/// <summary>
		///     纬度
		/// </summary>
		[JsonProperty("lu")]
		public string Latitude { get; internal set; }

	}

}
