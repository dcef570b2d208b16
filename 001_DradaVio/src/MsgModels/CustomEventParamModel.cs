/*
 * Payload for a custom event; Param holds key/value pairs that JSON output skips, and each
 * instance starts with its own random GUID in UUID.
 */
using System.Collections.Generic;
using System;

using Newtonsoft.Json;

namespace DradaVio.MsgModels;

public class CustomEventParamModel : IEventParamModel {
	[JsonProperty("serialNo")]
	public long SerialNo { get; set; }

	[JsonProperty("totalCount")]
	public long TotalCount { get; set; }

	[JsonProperty("uuId")]
	public string UUID { get; set; } = Guid.NewGuid().ToString();

	[JsonIgnore]
	public List<KeyValuePair<string, object>> Param { get; internal set; }

	[JsonProperty("active_tag")]
	public string Active_Tag { get; set; }

}
