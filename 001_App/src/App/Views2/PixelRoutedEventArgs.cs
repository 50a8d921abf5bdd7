/*
 * Routed event arguments that carry a pixel position, which is (0, 0) unless set.
 */
using Avalonia;
using Avalonia.Interactivity;

namespace App.Views2;

public class PixelRoutedEventArgs : RoutedEventArgs
{
	public PixelPoint Position = new PixelPoint(0, 0);

	public PixelRoutedEventArgs(RoutedEvent<RoutedEventArgs> d, object e) : base(d, e)
	{
	}
}
