/*
 * Drives registered tasks from one System.Timers.Timer, calling each task's OnFrame on the UI
 * thread once per tick with its progress. A task is dropped once its count passes its frame
 * period, so a task starting at 0 gets FramePeriod + 1 frames. Start must run before
 * SetFramesPerSecond, which sets the timer's interval.
 */
using System;
using System.Collections.Generic;
using App.Views;
using Avalonia.Threading;
using Timer = System.Timers.Timer;

namespace App.Views2;

public class FrameScheduler
{
	private static Timer timer;

	public static int FramesPerSecond = 60;

	/// <summary>
	/// Integer division: 60 fps gives 16 ms, so ticks run slightly faster than the nominal rate.
	/// </summary>
	public static int FrameInterval = 1000 / FramesPerSecond;

	private static List<ScheduledTask> tasks = new List<ScheduledTask>();

	private static readonly object tasksLock = new object();

	public static void Start()
	{
		timer = new Timer(FrameInterval);
		timer.Elapsed += OnTimerElapsed;
		timer.Start();
	}

	public static void SetFramesPerSecond(int d)
	{
		FramesPerSecond = d;
		FrameInterval = 1000 / d;
		timer.Interval = FrameInterval;
		lock (tasksLock)
		{
			foreach (ScheduledTask item in tasks)
			{
				item.RecalculateFramePeriod();
			}
		}
	}

	private static void OnTimerElapsed(object d, EventArgs e)
	{
		if (MainWindow.IsShuttingDown)
		{
			return;
		}

		// Loops over a copy so finished tasks can be removed during the loop.
		List<ScheduledTask> snapshot;
		lock (tasksLock)
		{
			snapshot = new List<ScheduledTask>(tasks);
		}
		foreach (ScheduledTask item in snapshot)
		{
			lock (tasksLock)
			{
				if (item.ElapsedFrames > item.FramePeriod)
				{
					tasks.Remove(item);
					continue;
				}
			}
			Dispatcher.UIThread.Invoke(() =>
			{
				if (!MainWindow.IsShuttingDown)
				{
					item.OnFrame(new FrameProgress(item.FramePeriod, item.ElapsedFrames));
				}
			});
			lock (tasksLock)
			{
				item.ElapsedFrames++;
			}
		}
	}

	public static void Schedule(ScheduledTask d, int e = 0)
	{
		lock (tasksLock)
		{
			d.RecalculateFramePeriod();
			d.ElapsedFrames = e;
			if (!tasks.Contains(d))
			{
				tasks.Add(d);
			}
		}
	}

	public static void Unschedule(ScheduledTask d)
	{
		lock (tasksLock)
		{
			if (tasks.Contains(d))
			{
				tasks.Remove(d);
			}
		}
	}
}
