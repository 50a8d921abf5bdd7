/*
 * Holds one metric value with its flags; int values become doubles at construction so QueueMetric
 * can add them, and a null value throws on GetType.
 */
using System;

namespace App.Views;

public struct MetricEntry
{
	private readonly string key;

	public object Value;

	public bool Accumulate;

	public bool Transient;

	public bool ForceSend;

	public MetricEntry(string itemName, object value, bool incrementalValue = false, bool transient = true, bool forceSend = false)
	{
		key = itemName;
		if (value.GetType().Equals(typeof(int)))
		{
			value = Convert.ToDouble(value);
		}
		Value = value;
		Accumulate = incrementalValue;
		Transient = transient;
		ForceSend = forceSend;
	}

	public readonly string GetKey()
	{
		return key;
	}
}
