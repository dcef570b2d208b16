/*
 * Launch payload carrying first-launch, first-install and last-update timestamps, which only this
 * assembly can set, plus the shared serial, counter, GUID and tag fields.
 */
using System;

using Newtonsoft.Json;

namespace DradaVio.MsgModels;

public class WMLaunchEventParamModel : IEventParamModel {

	/// <summary>
	///     首启时间戳
	/// </summary>
	[JsonProperty("first_launch")]
	public long FirstLauch { get; internal set; }

	/// <summary>
	///     首次安装时间戳
	/// </summary>
	[JsonProperty("first_install")]
	public long FirstInstall { get; internal set; }

	/// <summary>
	///     最后更新启动时间戳
	/// </summary>
	[JsonProperty("last_update")]
	public long LastUpdate { get; internal set; }

	/// <summary>
	/// The shared fields use camelCase keys while the timestamps above use snake_case, both within
	/// the same "ep" object.
	/// </summary>
	[JsonProperty("serialNo")]
	public long SerialNo { get; set; }

	[JsonProperty("totalCount")]
	public long TotalCount { get; set; }

	[JsonProperty("uuId")]
	public string UUID { get; set; } = Guid.NewGuid().ToString();

	/// <summary>
	///     预留参数
	/// </summary>
	[JsonProperty("active_tag")]
	public string Active_Tag { get; set; }

}
