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
		if (armed)
		{
			armed = false;
			Completed?.Invoke();
		}
	}
}
