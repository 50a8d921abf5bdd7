/*
 * Base for frame-driven tasks: a subclass supplies a time period and a per-frame action, and
 * FramePeriod is that period in scheduler frames, rounded up.
 */
using System;

namespace App.Views2;

public abstract class ScheduledTask
{
	public int FramePeriod;

	public int ElapsedFrames;

	public abstract TimeSpan GetPeriod();

	public void Schedule(int d = 0)
	{
		FrameScheduler.Schedule(this, d);
	}

	public void ScheduleAfter(TimeSpan d)
	{
		// Starts partway through: half the period with a FramePeriod of 63 begins at frame 32.
		Schedule((int)Math.Round(d / GetPeriod() * FramePeriod));
	}

	public void Unschedule()
	{
		FrameScheduler.Unschedule(this);
	}

	public void SetElapsedFrames(int d)
	{
		ElapsedFrames = d;
	}

	public void RecalculateFramePeriod()
	{
		FramePeriod = (int)Math.Ceiling(GetPeriod().TotalMilliseconds / (double)FrameScheduler.FrameInterval);
	}

	public abstract void OnFrame(FrameProgress p0);
}
