/*
 * Payload for a Windows-side error, holding its source and message under plain keys alongside the
 * shared serial, counter, GUID and tag fields.
 */
using System;

using Newtonsoft.Json;

namespace DradaVio.MsgModels;

public class WinExceptionEventParamModel : IEventParamModel {

	/// <summary>
	///     错误来源
	/// </summary>
	[JsonProperty("source")]
	public string Source { get; set; }

	/// <summary>
	///     错误详情
	/// </summary>
	[JsonProperty("errorMsg")]
	public string ErrorMsg { get; set; }

	[JsonProperty("serialNo")]
	public long SerialNo { get; set; }

	[JsonProperty("totalCount")]
	public long TotalCount { get; set; }

	/// <summary>
	/// Set to a new random GUID per instance unless replaced.
	/// </summary>
	[JsonProperty("uuId")]
	public string UUID { get; set; } = Guid.NewGuid().ToString();

	/// <summary>
	///     程序集FullName
	/// </summary>
	[JsonProperty("active_tag")]
	public string Active_Tag { get; set; }

}
