/*
 * Runs a cursor-following overlay fed by two background loops. ProcessLoop samples the foreground
 * process name and the pixel colour under the cursor into shared fields. CoordinateLoop hands
 * UpdateDisplay to the UI thread, which moves the window and renders those fields with the cursor
 * position. Both loops poll isRunning, so StopOverlay, also hooked to MainWindow.ShuttingDown,
 * ends them at their next check.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace App.Views2
{
    public partial class InfoPanel : UserControl
    {
        private FloatingWindow? overlayWindow;
        public volatile bool isRunning = false;
        public volatile string? processName;
        public Avalonia.Media.Color pixelColor = Avalonia.Media.Color.FromArgb(0, 0, 0, 0);
        private readonly object colorLock = new object();

        public InfoPanel()
        {
            InitializeComponent();
            ApplyResourceTexts();
            global::App.Views.MainWindow.ShuttingDown += (s, d) => this.StopOverlay();
            overlayWindow = new FloatingWindow(this, ResourceKeys.a(), false, false) { Topmost = true, ShowInTaskbar = false };
            // Set before the loops start, otherwise both while-conditions would be false on their
            // first check and the loops would exit at once.
            isRunning = true;
            overlayWindow.Display();
            StartLoops();
        }

        private void ApplyResourceTexts()
        {
            coordinatesText.Text = ResourceKeys.qc();
            colorText.Text = ResourceKeys.qD();
            processText.Text = ResourceKeys.M();
            profileText.Text = ResourceKeys.qd();
            profileText.Foreground = this.FindResource(ResourceKeys.ah()) as IBrush;
        }

        public void StopOverlay()
        {
            isRunning = false;
            overlayWindow.Close();
        }

        private void StartLoops()
        {
            Task.Factory.StartNew(CoordinateLoop);
            Task.Factory.StartNew(ProcessLoop);
        }

        private async Task CoordinateLoop()
        {
            while (isRunning)
            {
                // Invoke blocks until UpdateDisplay finishes, so each 10 ms delay begins only
                // after the UI has been updated.
                Avalonia.Threading.Dispatcher.UIThread.Invoke(UpdateDisplay);
                await Task.Delay(10);
            }
        }

        private void UpdateDisplay()
        {
            if (global::App.Views.MainWindow.IsShuttingDown) return;
            CyviTra.MouseCoordinates mp = global::App.Views.MouseInput.PlatformScreenBounds();
            // Offsets the window by 10 pixels right and down, so a cursor at (500, 300) asks for
            // the window at (510, 310).
            overlayWindow.SetClampedPosition(new Point(mp.X + 10, mp.Y + 10), false);
            coordinatesText.Text = ResourceKeys.Qy() + mp.X.ToString() + ResourceKeys.fK() + mp.Y.ToString();
            Avalonia.Media.Color color;
            lock (colorLock) color = pixelColor;
            colorText.Text = ResourceKeys.QZ() + color.R.ToString() + ResourceKeys.Qz() + color.G.ToString() + ResourceKeys.qA() + color.B.ToString();
            processText.Text = ResourceKeys.qa() + processName;
            // Falls back to the ResourceKeys.Lw() text when no SharedKeyHook is set.
            string strTest = global::Views.SettingsView.SharedKeyHook?.M() ?? ResourceKeys.Lw();
            profileText.Text = ResourceKeys.qB() + strTest + ResourceKeys.qb();
        }

        private async Task ProcessLoop()
        {
            // Unlike CoordinateLoop, this loop also stops as soon as shutdown begins, even while
            // isRunning is still true.
            while (isRunning && !global::App.Views.MainWindow.IsShuttingDown)
            {
                try
                {
                    processName = global::App.Views.ProcessHelper.GetCurrentPlatformProcess().ProcessName;
                    CyviTra.MouseCoordinates mp = global::App.Views.MouseInput.PlatformScreenBounds();
                    Avalonia.Media.Color sampled = global::Views.ScreenSampler.SampleScreenColor(new Point(mp.X, mp.Y));
                    lock (colorLock) pixelColor = sampled;
                }
                catch (Exception)
                {
                    // Skip this sample; the next iteration tries again.
                }

                await Task.Delay(10);
            }
        }
    }
}
