/*
 * Shows an icon with a small colored dot over a larger black dot. Both dots start hidden at
 * runtime and appear only once a brush is applied, and SetColor or ApplyBrush shows or hides them
 * together.
 */
using System;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Metadata;
using Avalonia.Platform;

namespace App.Views2;

public partial class ColorSwatch : UserControl
{
    public ColorSwatch()
    {
        InitializeComponent();
        using (var iconStream = AssetLoader.Open(new Uri(ResourceKeys.Ds(), UriKind.RelativeOrAbsolute), new Uri(ResourceKeys.pS())))
        {
            Icon.Source = new Bitmap(iconStream);
        }
        ColorDot.Fill = Application.Current?.FindResource(ResourceKeys.aJ()) as IBrush;
        // The designer previewer keeps the dots visible with the resource brush, so a sample color
        // shows at design time.
        if (!Design.IsDesignMode)
        {
            ColorDot.IsVisible = false;
            ShadowDot.IsVisible = false;
        }
    }

    public void SetColor(Color? d)
    {
        this.ApplyBrush(!d.HasValue ? null : new SolidColorBrush(d.Value));
    }

    public void ApplyBrush(SolidColorBrush d)
    {
        ColorDot.Fill = d;
        ColorDot.IsVisible = d != null;
        ShadowDot.IsVisible = d != null;
    }
}
