/*
 * Heartbeat payload carrying only the shared serial number, counter, per-instance random GUID and
 * tag fields.
 */
using System;

using Newtonsoft.Json;

namespace DradaVio.MsgModels;

public class HeartBeatEventParamModel : IEventParamModel {
	[JsonProperty("serialNo")]
	public long SerialNo { get; set; }

	[JsonProperty("totalCount")]
	public long TotalCount { get; set; }

	[JsonProperty("uuId")]
	public string UUID { get; set; } = Guid.NewGuid().ToString();

	[JsonProperty("active_tag")]
	public string Active_Tag { get; set; }

}
