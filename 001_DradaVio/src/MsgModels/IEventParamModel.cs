/*
 * Contract for every payload placed in the envelope's "ep" slot: serial number, counter, event id
 * and tag.
 */
namespace DradaVio.MsgModels;

public interface IEventParamModel {

	/// <summary>
	///     当前序列号
	/// </summary>
	long SerialNo { get; set; }

	/// <summary>
	///     事件发生记数器
	/// </summary>
	long TotalCount { get; set; }

	/// <summary>
	///     内部事件发生Id
	/// </summary>
	string UUID { get; set; }

	string Active_Tag { get; set; }

}
