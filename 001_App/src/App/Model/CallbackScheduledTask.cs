/*
 * Scheduled task whose period and per-frame callback both come from its constructor.
 */
using System;
using App.Views2;

namespace App.Model;

public class CallbackScheduledTask : ScheduledTask
{
	private TimeSpan period;

	private Action<FrameProgress> callback;

	public CallbackScheduledTask(TimeSpan d, Action<FrameProgress> e)
	{
		period = d;
		callback = e;
	}

	/// <summary>
	/// Only replaces the period and schedules nothing; FramePeriod changes at the next
	/// recalculation.
	/// </summary>
	public void SetPeriod(TimeSpan d)
	{
		period = d;
	}

	public override TimeSpan GetPeriod()
	{
		return period;
	}

	public override void OnFrame(FrameProgress d)
	{
		callback(d);
	}
}
