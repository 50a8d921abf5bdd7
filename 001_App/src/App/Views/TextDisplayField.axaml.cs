/*
 * Keeps a list of distinct integers, each shown as a NumberItemView row, with entries mapping
 * every number to its row. Every change reads the current keys, edits them as a list and rebuilds
 * the whole panel through RebuildItems. NumberAddedEvent is then raised after both additions and
 * removals.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using App.Views2;
using CyviTra.UI.Generic;

namespace App.Views;

/// <summary>
/// 複数のテキスト表示フィールドとユーザー入力フィールドを提供するUserControl。
/// 各テキスト表示フィールドには、整数値が表示される。
/// ユーザーが入力フィールドに値を入力し、Enterキーを押すと、入力値に応じたテキスト表示フィールドが追加される（既存の値はエラーメッセージを表示して無視する）。
/// テキスト表示フィールドの右側には、テキスト表示フィールドを削除するためのボタンが配置される。
/// 削除ボタンを押すと、対応するテキスト表示フィールドが削除される。
/// テキスト表示フィールドを追加、削除した時には、UserControlのEventハンドラ (<see cref="NumberAddedEvent"/>)を発火する。
/// </summary>
public partial class NumberListView : UserControl
{
    /// <summary>
    /// Bubbling routed event raised after each add or remove; listeners can read the new values
    /// with GetNumbers.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> NumberAddedEvent
        = RoutedEvent.Register<ToggleListPanel, RoutedEventArgs>(
            "ListUpdated",
            RoutingStrategies.Bubble);

    public void AddNumberAddedHandler(EventHandler<RoutedEventArgs> handler)
        => AddHandler(NumberAddedEvent, handler);

    public void RemoveNumberAddedHandler(EventHandler<RoutedEventArgs> handler)
        => RemoveHandler(NumberAddedEvent, handler);

    /// <summary>
    /// Keys are the shown numbers and each value is its row, so keys stay distinct.
    /// </summary>
    public Dictionary<int, NumberItemView> entries = new Dictionary<int, NumberItemView>();

    public NumberListView()
    {
        InitializeComponent();
    }
    public string GetSummaryText() => summaryText.Text;

    public void SetSummaryText(string title) => summaryText.Text = title;
    /// <summary>
    /// Returns a new list, so callers can edit it without changing the panel.
    /// </summary>
    public List<int> GetNumbers() => System.Linq.Enumerable.ToList(entries.Keys);

    public void SetNumbers(List<int> tags) => RebuildItems(tags);

    /// <summary>
    /// Clears every row and rebuilds from tags; a repeated value in tags makes Dictionary.Add
    /// throw, so tags must be distinct.
    /// </summary>
    private void RebuildItems(List<int> tags)
    {
        entries.Clear();
        itemsPanel.Children.Clear();
        // Add Textbox one by one
        foreach (var tag in tags)
        {
            NumberItemView c = new NumberItemView();
            c.valueText.Text = tag.ToString();
            // The lambda captures tag, so removing 7 from [3, 7] rebuilds from [3] and then
            // notifies listeners.
            c.removeButton.Click += (s, a) =>
            {
                var remaining = GetNumbers();
                remaining.Remove(tag);
                SetNumbers(remaining);
                
                var args2 = new RoutedEventArgs(NumberAddedEvent, this);
                RaiseEvent(args2);
            };
            itemsPanel.Children.Add(c);
            entries.Add(tag, c);
        }
    }

    /// <summary>
    /// Blank input is ignored. Text that int.TryParse rejects, such as "1.5" or a value outside the
    /// int range, shows an error, as does a number already listed. Otherwise, entering "12" while
    /// [5] is shown rebuilds the list as [5, 12].
    /// </summary>
    private void OnEnterButtonClicked(object? sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(inputBox.Text))
        {
            return;
        }
        if (!int.TryParse(inputBox.Text, out var CC))
        {
            MessageBoxWindow.Create(Strings.InvalidNumberError,Strings.Error,[MessageBoxResult.Ok],null);
            return;
        }
        // If CC exists, stop
        if (entries.ContainsKey(CC))
        {
            MessageBoxWindow.Create(Strings.AlreadyExistsError,Strings.Error,[MessageBoxResult.Ok],null);
            return;
        }
        var list = GetNumbers();
        list.Add(CC);
        SetNumbers(list);

        var args = new RoutedEventArgs(NumberAddedEvent, this);
        RaiseEvent(args);

        inputBox.Text = string.Empty;
        // The new number is appended last, so scrolling to the end brings its row into view.
        listScroller.ScrollToEnd();
    }

    private void OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        placeholderText.IsVisible = string.IsNullOrEmpty(inputBox.Text);
    }

    private void OnPreviewKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        if (e.Key == Avalonia.Input.Key.Enter)
        {
            // The handler never reads its event args, so null is passed.
            OnEnterButtonClicked(this, null!);
        }
    }
}
public partial class NumberItemView : UserControl
{
    public NumberItemView()
    {
        InitializeComponent();
    }

    private void OnPointerEntered(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        // The row starts with the MouseOverColor brush from its markup; the exit handler restores
        // it.
        Background = ControlExtensions2.GetBrushResource("AccentColor");
    }

    private void OnPointerExited(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        Background = ControlExtensions2.GetBrushResource("MouseOverColor");
    }
}
