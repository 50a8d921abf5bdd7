/*
 * Turns typing in a text box into a pop-up menu of matching entries from Items, and reports every
 * change through a bubbling routed event. Both the TextChanged handler and the button call
 * ShowSuggestions, which builds a new ContextMenu each time. Picking an entry writes Text back,
 * and the isProgrammaticChange flag stops that write from reopening the menu. isComboBoxOpen stays
 * set briefly after the menu closes, so a button click that dismissed the menu does not reopen it.
 */
using App.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using wa;

namespace App.Views2;

public partial class SuggestionInput : UserControl
{
    /// <summary>
    /// 文字列変更イベント
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> SuggestionsChangedEvent =
        RoutedEvent.Register<SuggestionInput, RoutedEventArgs>("TextChanged", RoutingStrategies.Bubble);

    /// <summary>
    /// 文字列変更イベント
    /// </summary>
    public event EventHandler<RoutedEventArgs> SuggestionsChanged
    {
        add => AddHandler(SuggestionsChangedEvent, value);
        remove => RemoveHandler(SuggestionsChangedEvent, value);
    }

    /// <summary>
    /// 検索サジェストに使う項目
    /// </summary>
    public List<string> Items { get; set; } = [];

    /// <summary>
    /// 候補を絞り込むかどうか
    /// </summary>
    public bool FilterEnabled { get; set; } = true;

    /// <summary>
    /// テキストアクセサ
    /// </summary>
    public string Text
    {
        get => searchBox.Text;
        set
        {
            // The flag is cleared only by a delayed callback, so the TextChanged raised by this
            // assignment still sees it set and does not open suggestions.
            isProgrammaticChange = true;
            searchBox.Text = value;
            ControlExtensions2.RunAfterDelay(50, () => isProgrammaticChange = false);
        }
    }

    /// <summary>
    /// プログラム設定フラグ
    /// </summary>
    private bool isProgrammaticChange = false;

    /// <summary>
    /// 候補メニューが開いているかのフラグ
    /// </summary>
    private bool isComboBoxOpen = false;

    public SuggestionInput()
    {
        InitializeComponent();
    }

    /// <summary>
    /// テキストボックスが変更された時
    /// </summary>
    private void SearchBox_TextChanged(object? s, TextChangedEventArgs e)
    {
        // Suggestions open only for user typing once the main window is loaded, but the event
        // below is raised for every change, including programmatic ones.
        if (!isProgrammaticChange && MainWindow.Instance.IsLoaded)
        {
            ShowSuggestions(FilterEnabled);
        }
        RaiseEvent(new RoutedEventArgs(SuggestionsChangedEvent, this));
    }

    /// <summary>
    /// ボタンが押された時
    /// </summary>
    private void SearchButton_Click(object? sender, RoutedEventArgs e)
    {
        // Reading the flag here makes a click that closed the menu in the last 100 ms do nothing,
        // instead of reopening the full list.
        if (!isComboBoxOpen)
        {
            ShowSuggestions(false);
        }
    }

    /// <summary>
    /// 文字列入り候補リストのポップアップ表示とか状態管理
    /// </summary>
    private void ShowSuggestions(bool isStartsWith)
    {
        // If a menu is already open, a request for the full list keeps it, while a typing request
        // closes it so it can be rebuilt for the new text.
        if (searchBox.ContextMenu?.IsOpen == true)
        {
            if (!isStartsWith)
            {
                return;
            }
            searchBox.ContextMenu.Close();
        }
        var filteredItems = isStartsWith ? GetFilteredItems() : Items;
        if (filteredItems.Count == 0)
        {
            return;
        }
        ContextMenu menu = new ContextMenu();
        menu.KeyBindings.Clear(); // ホットキー削除
        foreach (string item in filteredItems)
        {
            var menuItem = ControlExtensions2.AddMenuItem(menu, item.Replace(ResourceKeys.Cb(), ResourceKeys.RB()), () =>
            {
                Text = item;
                RaiseEvent(new RoutedEventArgs(SuggestionsChangedEvent, this));
            });
            menuItem.Foreground = MainWindow.Instance.Foreground;
        }
        menu.MaxHeight = 400;
        menu.Closed += Menu_Closed;
        searchBox.ContextMenu = menu;
        searchBox.ContextMenu.Placement = PlacementMode.BottomEdgeAlignedLeft;
        isComboBoxOpen = true;
        try
        {
            searchBox.ContextMenu.Open();
        }
        catch { }
        searchBox.Focus();
    }

    /// <summary>
    /// 候補メニューが閉じられた時
    /// </summary>
    private void Menu_Closed(object? s, RoutedEventArgs e)
    {
        ControlExtensions2.RunAfterDelay(100, () => isComboBoxOpen = false);
    }

    /// <summary>
    /// 文字列入り候補リストを返す
    /// </summary>
    /// <returns>文字列入り候補リスト</returns>
    private List<string> GetFilteredItems()
    {
        string us = Text.ToLower();
        List<string> values = new List<string>(Items);
        if (FilterEnabled && !string.IsNullOrEmpty(us))
        {
            // Matching ignores case, and entries that start with the text sort first, shorter ones
            // ahead. For example, "ap" over grape, apple, app and map gives app, apple, map,
            // grape.
            values.RemoveAll(item => !item.ToLower().Contains(us));

            values.Sort((a, b) =>
            {
                if (a.ToLower().StartsWith(us))
                {
                    if (b.ToLower().StartsWith(us))
                    {
                        return a.Length >= b.Length ? 1 : -1;
                    }
                    return -1;
                }
                if (b.ToLower().StartsWith(us))
                {
                    return 1;
                }
                return a.Length >= b.Length ? 1 : -1;
            });
        }
        return values;
    }
}
