/*
 * Four read-only strings describing an ad event; the class neither implements IEventParamModel nor
 * carries JSON key attributes.
 */
namespace DradaVio.MsgModels;

public class AdEventParamModel {

	/// <summary>
	///     投放平台
	/// </summary>
	public string ADPlatform { get; }

	/// <summary>
	///     广告类型
	/// </summary>
	public string ADType { get; }

	/// <summary>
	///     广告状态
	/// </summary>
	public string ADStatus { get; }

	/// <summary>
	///     广告来源
	/// </summary>
	public string ADSource { get; }

}
