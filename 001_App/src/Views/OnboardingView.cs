/*
 * The tutorial hint box for the first translation, shown as a notice above the pages; with no
 * translation it stays hidden.
 */
using System.Linq;
using App.Model;
using App.Views;

namespace Views
{
    public class OnboardingView : TutorialOverlay
    {
        public OnboardingView()
        {
            IsVisible = false;
            Translation first = Translation.All.FirstOrDefault();
            if (first != null)
            {
                Tutorial = first;
            }
        }
    }
}
