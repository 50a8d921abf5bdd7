using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace App.Views2;

public class ItemSelectorView : UserControl
{
    public static readonly RoutedEvent<RoutedEventArgs> SelectionChangedEvent   = RoutedEvent.Register<ItemSelectorView, RoutedEventArgs>("StartLoad", RoutingStrategies.Bubble);
    public static readonly RoutedEvent<RoutedEventArgs> SecondButtonClickEvent  = RoutedEvent.Register<ItemSelectorView, RoutedEventArgs>("Rescan", RoutingStrategies.Bubble);
    public static readonly RoutedEvent<RoutedEventArgs> FirstButtonClickEvent   = RoutedEvent.Register<ItemSelectorView, RoutedEventArgs>("FinishLoad", RoutingStrategies.Bubble);

    internal ComboBox ItemSelector;
    internal Button FirstButton;
    internal Button SecondButton;

    private string[] _Items = [ ];

    private volatile bool ignoreEvent;

    public void AddSelectionChangedHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(SelectionChangedEvent, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
    }

    public void RemoveSelectionChangedHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(SelectionChangedEvent, handler);
    }

    public void AddSecondButtonClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(SecondButtonClickEvent, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
    }

    public void RemoveSecondButtonClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(SecondButtonClickEvent, handler);
    }

    public void AddFirstButtonClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(FirstButtonClickEvent, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
    }

    public void RemoveFirstButtonClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(FirstButtonClickEvent, handler);
    }

    /// <summary>
    /// Contains all the different possible items that can be displayed
    /// </summary>
    public string[] GetItems()
    {
        return _Items;
    }

    /// <summary>
    /// Replaces all the different possible items that can be displayed
    /// </summary>
    public void SetItems(string[] value)
    {
        _Items = value;
        RenderItems();
    }

    /// <summary>
    /// Contains the selected index that the user sees
    /// </summary>
    public int GetSelectedIndex()
    {
        return ItemSelector.SelectedIndex;
    }

    /// <summary>
    /// Sets the selected index that the user sees
    /// </summary>
    public void SetSelectedIndex(int value)
    {
        ItemSelector.SelectedIndex = value;
    }

    /// <summary>
    /// The names the profile list calls: the index of an item, and selecting an index.
    /// </summary>
    public int A(string item) => IndexOf(item);

    public void A(int index) => SetSelectedIndex(index);

    public ItemSelectorView()
    {
        InitializeComponent();
        RenderItems();
    }

    /// <summary>
    /// Returns the selected item
    /// </summary>
    /// <returns>Selected item or null if no items are avalible</returns>
    public string? GetSelectedItem()
    {
        if (GetItems().Count() == 0) return null;
        return GetItems()[GetSelectedIndex()];
    }

    /// <summary>
    /// Given a string will return the index of said given item
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public int IndexOf(string input)
    {
        for (var x = 0; x < _Items.Length; x++)
            if (_Items[x] == input)
                return x;
        return 0;
    }

    /// <summary>
    /// Function that dynamically rebuilds all the items visible on the ComboBox
    /// </summary>
    private void RenderItems()
    {
        ignoreEvent = true;
        var oldSelect = ItemSelector.SelectedIndex;
        ItemSelector.Items.Clear();
        foreach (var item in GetItems())
            ItemSelector.Items.Add(new ComboBoxItem
            {
                Content = item
            });
        ItemSelector.SelectedIndex = Math.Min(GetItems().Count() - 1, oldSelect);

        if (oldSelect == -1 && GetItems().Count() > 0) ItemSelector.SelectedIndex = 0;

        Task.Factory.StartNew(Rescan);
    }

    private async Task Rescan()
    {
        // Wait 10ms for some GUi stuff to happen first to make the popup smooth
        await Task.Delay(10);
        ignoreEvent = false;

        Dispatcher.UIThread.Invoke(StartLoad);
    }

    /// <summary>
    /// Raises the selection changed event unless the items are being rebuilt
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (ignoreEvent) return;
        RaiseEvent(new RoutedEventArgs(SelectionChangedEvent));
    }

    /// <summary>
    /// Allows the mainwindow to hook into the events (Whenever the user clicks the first button)
    /// </summary>
    /// <param name="_">(Unused)</param>
    /// <param name="ex">(Unused)</param>
    private void OnResetClicked(object? _, RoutedEventArgs ex)
    {
        RaiseEvent(new RoutedEventArgs(FirstButtonClickEvent));
    }

    /// <summary>
    /// Allows the mainwindow to hook into the events (Whenever the user clicks the second button)
    /// </summary>
    /// <param name="_">(Unused)</param>
    /// <param name="ex">(Unused)</param>
    private void OnRescanClicked(object? _, RoutedEventArgs ex)
    {
        RaiseEvent(new RoutedEventArgs(SecondButtonClickEvent));
    }

    /// <summary>
    /// Allows the mainwindow to hook into the events (Whenever the items have been rebuilt)
    /// </summary>
    private void StartLoad()
    {
        RaiseEvent(new RoutedEventArgs(SelectionChangedEvent));
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
        ItemSelector = this.FindNameScope()?.Find<ComboBox>("ComboBox");
        FirstButton = this.FindNameScope()?.Find<Button>("ResetButton");
        SecondButton = this.FindNameScope()?.Find<Button>("RescanButton");
    }
}
