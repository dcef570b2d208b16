/*
 * Page-view payload; PageURL has an internal setter, so only this assembly can assign it, while
 * the shared fields, including a fresh GUID per instance, stay public.
 */
using System;

using Newtonsoft.Json;

namespace DradaVio.MsgModels;

public class PageEventParamModel : IEventParamModel {

	/// <summary>
	///     页面地址
	/// </summary>
	[JsonProperty("pageUrl")]
	public string PageURL { get; internal set; }

	[JsonProperty("serialNo")]
	public long SerialNo { get; set; }

	[JsonProperty("totalCount")]
	public long TotalCount { get; set; }

	[JsonProperty("uuId")]
	public string UUID { get; set; } = Guid.NewGuid().ToString();

	/// <summary>
	///     页面标题
	/// </summary>
	[JsonProperty("active_tag")]
	public string Active_Tag { get; set; }

}
