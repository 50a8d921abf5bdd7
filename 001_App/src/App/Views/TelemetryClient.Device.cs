/*
 * The other half of TelemetryClient: the anonymous client ID sent with every upload and crash
 * report, and the other names code queues metrics under, all handed to QueueMetric.
 */
using DeviceId;

namespace App.Views;

public partial class TelemetryClient
{
	/// <summary>
	/// A hash of the machine name, user name and wired network addresses: the same machine always
	/// gives the same ID, and none of them can be read back from it.
	/// </summary>
	public static string GetDeviceId()
	{
		return new DeviceIdBuilder().AddMachineName().AddUserName().AddMacAddress(true, true).ToString();
	}

	public void A(MetricEntry d) => QueueMetric(d);

	public void Record(MetricEntry d) => QueueMetric(d);

	public void AddEvent(MetricEntry d) => QueueMetric(d);

	public void RecordMetric(MetricEntry d) => QueueMetric(d);
}
