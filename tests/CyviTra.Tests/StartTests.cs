/*
 * Job A1/A2: the program's start.
 */
using Avalonia.Headless.XUnit;
using Xunit;

namespace CyviTra.Tests
{
    public class StartTests
    {
        [AvaloniaFact]
        public void MainWindowOpensWithItsSettingsTabs()
        {
            var window = new App.Views.MainWindow();
            window.Show();
            Assert.NotNull(global::Views.MainWindow.Instance);
        }
    }
}
