/*
 * Invokes Completed at most once, either on a direct Fire call or after a delay on a pool thread;
 * any later fire does nothing.
 */
using System;
using System.Threading.Tasks;

namespace App.Views2;

public class DelayedOneShot
{
	public Action Completed;

	private bool armed = true;

	private readonly object gate = new object();

	public bool IsArmed()
	{
		return armed;
	}

	public void FireAfter(TimeSpan d)
	{
		Task.Factory.StartNew(async delegate
		{
			await Task.Delay((int)Math.Round(d.TotalMilliseconds));
			Fire();
		});
	}

	public void Fire()
	{
		bool fire;
		lock (gate)
		{
			fire = armed;
			armed = false;
		}
		if (fire)
		{
			Completed?.Invoke();
		}
	}
}
