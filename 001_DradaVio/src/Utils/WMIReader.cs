/*
 * Queries one WMI property, adding WHERE only when condition has text, and returns the first
 * non-null value, or default(T) if none.
 */
using System.Management;

namespace DradaVio.Utils;

public class WMIReader {
	public T ReadByWMI<T> (string wmiScope, string wmiObjName, string wmiObjProperty, string condition = null) {
		string querySql = string.IsNullOrWhiteSpace(condition) ? $"Select {wmiObjProperty} FROM {wmiObjName}" : $"Select {wmiObjProperty} FROM {wmiObjName} where {condition}";
		using ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiScope, querySql);
		using ManagementObjectCollection resultCollection = searcher.Get();
		// 这里集合仅指望返回一条值
		foreach (var result in resultCollection) {
			object wmiValue = result[wmiObjProperty];
			if (wmiValue != null) {
				// This is an unboxing cast, so T must match the boxed WMI type exactly; a UInt32
				// value read as long throws InvalidCastException.
				T readResult =(T)wmiValue;
				result.Dispose();
				return readResult;
			}
			result.Dispose();
		}
		return default;
	}
}
