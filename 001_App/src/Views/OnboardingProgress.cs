/*
 * The first-use progress: how far each translation has come through the tutorial. Reset starts
 * the tutorial over on every translation.
 */
using App.Model;

namespace Views
{
    public class OnboardingProgress
    {
        public void Reset()
        {
            foreach (Translation translation in Translation.All)
            {
                translation.Settings.TutorialStep = 1;
                translation.Settings.OpenedLabelSettings = false;
                translation.Settings.OpenedAdvancedSettings = false;
            }
        }
    }
}
