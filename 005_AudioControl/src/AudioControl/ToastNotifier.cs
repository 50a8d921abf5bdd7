/*
 * Shows two kinds of action-button toasts and routes clicks back to the caller. Every toast and
 * button carries one value under the key Text30, and the activation handler reads that value:
 * Text31 calls primaryAction, Text38 calls secondaryAction, and any other value does nothing.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using Localization;

namespace AudioControl
{
	public class ToastNotifier
	{
		/// <summary>
		/// Each call adds one more handler to the static activation event, so calling it twice runs
		/// each callback twice per click.
		/// </summary>
		public static void SubscribeActivated(System.Action primaryAction, System.Action secondaryAction)
		{
			ToastNotificationManagerCompat.OnActivated += delegate(ToastNotificationActivatedEventArgsCompat args)
			{
				string text = ToastArguments.Parse(args.Argument).Get(StringTable.Text30());
				if (!(text == StringTable.Text31()))
				{
					if (!(text == StringTable.Text38()))
					{
						return;
					}
				}
				else
				{
					primaryAction();
					return;
				}
				secondaryAction();
			};
		}

		/// <summary>
		/// For example, value 5 with flag true gives "5" followed by Text29. The body and the first
		/// button both carry Text31, so either one routes to primaryAction.
		/// </summary>
		public static void ShowToast(int value, bool flag)
		{
			string item = value.ToString() + (flag ? StringTable.Text29() : StringTable.Text28());
			new ToastContentBuilder().AddArgument(StringTable.Text30(), StringTable.Text31()).AddText(StringTable.Text32(), null, null, null, null, null, null).AddText(StringTable.Text33() + item + StringTable.Text34(), null, null, null, null, null, null)
				.AddButton(new ToastButton().SetContent(StringTable.Text35()).AddArgument(StringTable.Text30(), StringTable.Text31()).SetBackgroundActivation())
				.AddButton(new ToastButton().SetContent(StringTable.Text36()).AddArgument(StringTable.Text30(), StringTable.Text37()).SetBackgroundActivation())
				.Show();
		}

		/// <summary>
		/// The body and the first button carry Text38, which the handler routes to secondaryAction.
		/// </summary>
		public static void ShowWelcomeToast()
		{
			new ToastContentBuilder().AddArgument(StringTable.Text30(), StringTable.Text38()).AddText(StringTable.Text39(), null, null, null, null, null, null).AddText(StringTable.Text40(), null, null, null, null, null, null)
				.AddButton(new ToastButton().SetContent(StringTable.Text41()).AddArgument(StringTable.Text30(), StringTable.Text38()).SetBackgroundActivation())
				.AddButton(new ToastButton().SetContent(StringTable.Text36()).AddArgument(StringTable.Text30(), StringTable.Text37()).SetBackgroundActivation())
				.Show();
		}
	}
}
