/*
 * Builds, in code, a labelled text box for one script parameter and passes every edit of its text
 * to a callback supplied by the caller. The constructor runs InitializeComponent. That method
 * builds the grid, label and box, registers them in a name scope and then finds them again to fill
 * the three fields. Create needs those fields set before it fills in the label, starting text,
 * width, edit callback and mirrored alignments.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CyviTra.Scripting.ScriptParameters.Parameters;
using System;
using System.Diagnostics.CodeAnalysis;

namespace App.Views;

public class ParameterTextBoxView : UserControl
{
    /// <summary>
    /// InitializeComponent fills these by name-scope lookup and leaves them null when no name scope
    /// is found.
    /// </summary>
    internal Grid LayoutGrid;
    internal TextBlock LabelText;
    internal TextBox InputBox;

    public ParameterTextBoxView()
    {
        InitializeComponent();
    }

    public static ParameterTextBoxView Create(TextBoxParameter textBoxParameter, string? nullableString, Action<string> action, HorizontalAlignment labelAlignment = HorizontalAlignment.Right)
    {
        // A null stored value falls back to the parameter's default.
        string text = nullableString ?? textBoxParameter.DefaultValue;
        ParameterTextBoxView generatedComponentTextBox = new ParameterTextBoxView();

        generatedComponentTextBox.LabelText.Text = wa.ResourceKeys.CX() + textBoxParameter.Name;
        generatedComponentTextBox.InputBox.Text = text;

        // The box width is the grid's width scaled by TextBoxwidth, so a grid 200 wide with a
        // factor of 0.5 gives a box 100 wide.
        generatedComponentTextBox.InputBox.Width = generatedComponentTextBox.LayoutGrid.Width * textBoxParameter.TextBoxwidth;
        // Passes the whole current text after every change, not only the edited characters.
        generatedComponentTextBox.InputBox.TextChanged += (s, e) => action(generatedComponentTextBox.InputBox.Text);

        generatedComponentTextBox.LabelText.HorizontalAlignment = labelAlignment;
        // The box mirrors the label: Right puts the box on the left, and any other alignment,
        // Center included, puts it on the right.
        generatedComponentTextBox.InputBox.HorizontalAlignment = labelAlignment == HorizontalAlignment.Right ? HorizontalAlignment.Left : HorizontalAlignment.Right;

        return generatedComponentTextBox;
    }

    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool validateViaComponent2Loader = true)
    {
        if (validateViaComponent2Loader)
        {
            BuildLayout();
        }

        var nameScope = this.FindNameScope();
        LayoutGrid = nameScope?.Find<Grid>(wa.ResourceKeys.eq());
        LabelText = nameScope?.Find<TextBlock>(wa.ResourceKeys.eo());
        InputBox = nameScope?.Find<TextBox>(wa.ResourceKeys.et());
    }

    private void BuildLayout()
    {
        var nameScope = new NameScope();

        var grid = new Grid
        {
            Name = wa.ResourceKeys.eq(),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        nameScope.Register(wa.ResourceKeys.eq(), grid);
        grid.Bind(Layoutable.MarginProperty, FromResource(wa.ResourceKeys.O()));
        grid.Bind(Layoutable.HeightProperty, FromResource(wa.ResourceKeys.N()));
        grid.Bind(Layoutable.WidthProperty, FromResource(wa.ResourceKeys.n()));
        Content = grid;

        var label = new TextBlock
        {
            Name = wa.ResourceKeys.eo(),
            Text = wa.ResourceKeys.eQ(),
            TextAlignment = TextAlignment.Right,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        nameScope.Register(wa.ResourceKeys.eo(), label);
        // The label and box share the grid's single cell, so only their alignments keep them
        // apart.
        grid.Children.Add(label);

        var input = new TextBox
        {
            Name = wa.ResourceKeys.et(),
            Width = 80d,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        nameScope.Register(wa.ResourceKeys.et(), input);
        grid.Children.Add(input);

        // The scope is attached and completed only after every name is registered, so the Find
        // calls in InitializeComponent can resolve them.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    private static CompiledBindingExtension FromResource(object key)
    {
        // With no running application the binding source is null.
        return new CompiledBindingExtension { Source = Application.Current?.FindResource(key) };
    }
}
