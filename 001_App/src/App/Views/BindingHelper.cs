/*
 * Ties the first-use tutorial to a mapping card. The tutorial runs on one card: the one whose
 * saved progress is unfinished, or, on first use, the only mapping while it is still empty and
 * was made after the load (a loaded step 0 is a dismissed or finished tutorial). Its
 * hint box is placed under that card once the card is built, and AdvanceStep hands the card's
 * changes on to it.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using App.Model;

namespace App.Views
{
    public static class BindingHelper
    {
        private static TutorialOverlay overlay;

        public static void Tutorial(Translation translation)
        {
            int step = translation.Settings.TutorialStep;
            bool firstUse = step == 0 && SettingsStore.isLoaded && Translation.All.Count == 1 && !translation.HasInput() && !translation.HasOutput();
            if (overlay != null || !(firstUse || (step > 0 && step < 7)))
            {
                return;
            }
            if (firstUse)
            {
                translation.Settings.TutorialStep = 1;
            }
            overlay = new TutorialOverlay();
            // The card is handed to the translation only after its constructor returns.
            Dispatcher.UIThread.Post(() =>
            {
                translation.InputHandler?.GetLogicalDescendants().OfType<StackPanel>().FirstOrDefault()?.Children.Add(overlay);
                overlay.Tutorial = translation;
            });
        }

        public static void AdvanceStep()
        {
            if (overlay?.Tutorial != null)
            {
                overlay.AdvanceStep();
            }
        }
    }
}
