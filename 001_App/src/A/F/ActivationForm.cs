/*
 * The licence indicator of the licence views: a 200-pixel disc in the application's licensed
 * colour (resource aC) or its unlicensed brush (resource aL).
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using wa;

namespace A.F
{
    public partial class ActivationForm : UserControl
    {
        private readonly Border indicator = new Border { Width = 200, Height = 200, CornerRadius = new CornerRadius(100) };

        public ActivationForm()
        {
            Content = indicator;
            A(false);
        }

        public void A(bool licensed)
        {
            object resource = Application.Current?.FindResource(licensed ? ResourceKeys.aC() : ResourceKeys.aL());
            indicator.Background = resource as IBrush ?? (resource is Color color ? new SolidColorBrush(color) : null);
        }

        public void SetCID(bool licensed) => A(licensed);
    }
}
