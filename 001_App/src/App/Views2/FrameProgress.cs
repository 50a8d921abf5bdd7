/*
 * Snapshot of a task's frame counts, where Progress is elapsed over total, so 15 of 30 gives 0.5.
 */
namespace App.Views2;

public class FrameProgress
{
	public readonly int TotalFrames;

	public readonly int ElapsedFrames;

	public readonly double Progress;

	public FrameProgress(int d, int e)
	{
		TotalFrames = d;
		ElapsedFrames = e;
		Progress = (double)ElapsedFrames / (double)TotalFrames;
	}
}
