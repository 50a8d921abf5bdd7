using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Views;

public partial class OscOutputView : UserControl
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal Avalonia.Controls.TextBox addressBox;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal Avalonia.Controls.TextBox argumentsBox;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
        var nameScope = this.FindNameScope();
        addressBox = nameScope?.Find<Avalonia.Controls.TextBox>("OscAddressBox");
        argumentsBox = nameScope?.Find<Avalonia.Controls.TextBox>("OscArgumentsBox");
    }
}
