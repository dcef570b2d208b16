/*
 * Payload for an exception in a released build, serialized with short expt_ keys alongside the
 * shared serial, count, GUID and tag fields.
 */
using System;

using Newtonsoft.Json;

namespace DradaVio.MsgModels;

/// <summary>
///     正式版代码异常
/// </summary>
public class FormalExceptionEventParamModel : IEventParamModel {
	[JsonProperty("serialNo")]
	public long SerialNo { get; set; }

	[JsonProperty("totalCount")]
	public long TotalCount { get; set; }

	/// <summary>
	/// Each new instance gets a fresh GUID string, so two reports of the same exception still
	/// differ in uuId unless it is overwritten.
	/// </summary>
	[JsonProperty("uuId")]
	public string UUID { get; set; } = Guid.NewGuid().ToString();

	/// <summary>
	///     页面地址
	/// </summary>
	[JsonProperty("active_tag")]
	public string Active_Tag { get; set; }

	/// <summary>
	///     异常类名
	/// </summary>
	[JsonProperty("expt_nm")]
	public string ClassName { get; set; }

	/// <summary>
	///     堆栈异常信息
	/// </summary>
	[JsonProperty("expt_sta")]
	public string StackMsg { get; set; }

	/// <summary>
	///     异常类型
	/// </summary>
	[JsonProperty("expt_tp")]
	public string Type { get; set; }

	/// <summary>
	///     异常代码或ID
	/// </summary>
	[JsonProperty("expt_cd")]
	public string Code { get; set; }

	/// <summary>
	///     异常位置
	/// </summary>
	[JsonProperty("expt_pos")]
	public string Position { get; set; }

}
