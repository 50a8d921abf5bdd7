/*
 * Names of usage events recorded as metrics. The names are placeholders, each its own name.
 */
namespace App.Views;

public static class EventType
{
	public const string ProfileAdded = nameof(ProfileAdded);
}
