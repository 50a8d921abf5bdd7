#pragma warning disable

namespace App.Views2 {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Markup.Xaml;
    using Avalonia.Media;
    using Avalonia.Media.Imaging;
    using Avalonia.Styling;
    using Avalonia.Markup.Xaml.Converters;
    using Avalonia.Media.Immutable;
    using System.Diagnostics.CodeAnalysis;
    
    /// <summary>
    /// EntryListControl
    /// </summary>
    public partial class EntryListControl : UserControl {
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal ScrollViewer scroller;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal StackPanel entryContainer;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal StackPanel entryRowTemplate;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal TextBlock labelTemplate;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal Button buttonTemplate;
        
        /// <summary>
        /// Initializes the component.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        [ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true) {
            if (loadXaml) {
                AvaloniaXamlLoader.Load(this);
            }
            INameScope nameScope = NameScopeExtensions.FindNameScope(this);
            this.scroller = nameScope?.Find<ScrollViewer>("sv1");
            this.entryContainer = nameScope?.Find<StackPanel>("topLevelPanel");
            this.entryRowTemplate = nameScope?.Find<StackPanel>("menuItemPanelPrototype");
            this.labelTemplate = nameScope?.Find<TextBlock>("textBlockPrototype");
            this.buttonTemplate = nameScope?.Find<Button>("saveMenuItemPrototype");
        }
    }
}
