/*
 * MIDI troubleshooter banner that the main window shows: it names the first device problem found
 * (no device, none selected, a device error, or no input arriving). A click on it takes it away.
 */
using Avalonia.Controls;
using Avalonia.Layout;

namespace App.Views
{
    public class TroubleShooterNotice : UserControl
    {
        public enum MidiTroubleShooterIssue
        {
            NoDeviceDetected,
            NoDeviceSelected,
            DeviceError,
            NoInputDetected
        }

        private readonly TextBlock issueText = new TextBlock { Margin = new Avalonia.Thickness(10), HorizontalAlignment = HorizontalAlignment.Center };
        private MidiTroubleShooterIssue issue;

        public MidiTroubleShooterIssue Issue
        {
            get => issue;
            set
            {
                issue = value;
                issueText.Text = value.ToString();
            }
        }

        public TroubleShooterNotice()
        {
            Content = new Border { Child = issueText };
            Issue = issue;
            PointerReleased += (sender, e) => (Parent as Panel)?.Children.Remove(this);
        }
    }
}
