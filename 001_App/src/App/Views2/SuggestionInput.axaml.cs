/*
 * Loads the control's markup and binds searchBox and searchButton to the named elements, so
 * InitializeComponent must run before either is used.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.Diagnostics.CodeAnalysis;

namespace App.Views2;
public partial class SuggestionInput : UserControl
{
    internal TextBox searchBox;
    internal Button searchButton;

    [MemberNotNull(nameof(searchBox))]
    [MemberNotNull(nameof(searchButton))]
    public void InitializeComponent([NotNull] bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        searchBox = this.FindNameScope()?.Find<TextBox>(nameof(searchBox))!;
        searchButton = this.FindNameScope()?.Find<Button>(nameof(searchButton))!;
    }
}
