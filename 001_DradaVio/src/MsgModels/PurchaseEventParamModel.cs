/*
 * Purchase payload with snake_case keys for price, duration, unit, discount, count, state, source,
 * mode, type and order ids, plus install and update timestamps and the shared serial, counter,
 * GUID and tag fields. All setters are public, and value-type fields default to 0, so an unset
 * amount or discount is still written as 0.
 */
using System;

using Newtonsoft.Json;

namespace DradaVio.MsgModels;

public class PurchaseEventParamModel : IEventParamModel {

	/// <summary>
	///     购买价格
	/// </summary>
	[JsonProperty("purchase_amount")]
	public int PurchaseAmount { get; set; }

	/// <summary>
	///     购买时长
	/// </summary>
	[JsonProperty("purchase_length")]
	public string PurchaseLength { get; set; }

	/// <summary>
	///     购买单位
	/// </summary>
	[JsonProperty("purchase_unit")]
	public string PurchaseUnit { get; set; }

	/// <summary>
	///     折扣
	/// </summary>
	[JsonProperty("purchase_discount")]
	public double PurchaseDiscount { get; set; }

	/// <summary>
	///     购买次数
	/// </summary>
	[JsonProperty("purchase_times")]
	public int PurchaseTime { get; set; }

	/// <summary>
	///     购买状态
	/// </summary>
	[JsonProperty("purchase_state")]
	public string PurchaseState { get; set; }

	/// <summary>
	///     购买来源渠道
	/// </summary>
	[JsonProperty("purchase_source")]
	public string PurchaseSource { get; set; }

	/// <summary>
	///     买断续费
	/// </summary>
	[JsonProperty("purchase_mode")]
	public string PurchaseMode { get; set; }

	/// <summary>
	///     购买类型
	/// </summary>
	[JsonProperty("purchase_type")]
	public string PurchaseType { get; set; }

	/// <summary>
	///     购买订单
	/// </summary>
	[JsonProperty("purchase_order")]
	public string PurchaseOrder { get; set; }

	/// <summary>
	///     当前订单为续订之前的订单<br />
	///     - 可为空
	/// </summary>
	[JsonProperty("purchase_origin_order")]
	public string PurchaseOriginOrder { get; set; }

	/// <summary>
	///     首装时间戳
	///     - 防止CleanMaster等清理卸载工具通过间接获取
	/// </summary>
	[JsonProperty("install_time")]
	public long InstallTime { get; set; }

	/// <summary>
	///     更新时间戳
	///     - 防止CleanMaster等清理卸载工具通过间接获取
	/// </summary>
	[JsonProperty("last_update_time")]
	public long LastUpdateTime { get; set; }

	[JsonProperty("serialNo")]
	public long SerialNo { get; set; }

	[JsonProperty("totalCount")]
	public long TotalCount { get; set; }

	[JsonProperty("uuId")]
	public string UUID { get; set; } = Guid.NewGuid().ToString();

	/// <summary>
	///     当前购买的商品
	/// </summary>
	[JsonProperty("active_tag")]
	public string Active_Tag { get; set; }

	/// <summary>
	/// Encodes purchase duration as numbers: day-based members are negative day counts (three_day =
	/// -3), and month and year members are positive month counts (two_year = 24). one_week = 7 and
	/// permanent = 13 fall outside that scheme, and unknow = 0 is the default for an unset field of
	/// this enum.
	/// </summary>
	public enum PurchaseCategory {
		one_day = -1,
		three_day = -3,
		seven_day = -7,
		fifteen_day = -15,
		one_week = 7,
		one_month = 1,
		two_month = 2,
		three_month = 3,
		four_month = 4,
		six_month = 6,
		one_year = 12,
		two_year = 24,
		three_year = 36,
		four_year = 48,
		five_year = 60,
		permanent = 13,
		unknow = 0
	}

}
