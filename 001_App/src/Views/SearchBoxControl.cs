/*
 * A user control that keeps a text value in a field, exposes the SearchPart box as its query and
 * raises a bubbling Submit routed event when its button handler runs; outside code subscribes
 * through AddSubmitHandler and RemoveSubmitHandler.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using wa;
using App.Views2;

namespace Views
{
    public partial class SearchBoxControl : UserControl
    {
        /// <summary>
        /// Bubble routing lets ancestors of this control handle Submit without holding a reference
        /// to it.
        /// </summary>
        public static readonly RoutedEvent<RoutedEventArgs> SubmitEvent =
            RoutedEvent.Register<SearchBoxControl, RoutedEventArgs>(ResourceKeys.JA(), RoutingStrategies.Bubble);

        private string _num;
        public void AddSubmitHandler(EventHandler<RoutedEventArgs> value)
        {
            AddHandler(SubmitEvent, value);
        }
        public void RemoveSubmitHandler(EventHandler<RoutedEventArgs> value)
        {
            RemoveHandler(SubmitEvent, value);
        }
        public string GetText()
        {
            return _num;
        }
        public void SetText(string value)
        {
            _num = value; UpdateNumber();
        }
        public string GetQuery()
        {
            // Reads the named SearchPart element, so it only works after InitializeComponent has
            // run in the constructor.
            return SearchPart.Text;
        }
        public void SetQuery(string value)
        {
            SearchPart.Text = value;
        }
        public SearchBoxControl()
        {
            InitializeComponent();
            UpdateNumber();
        }
        private void UpdateNumber()
        {

        }
        private void _ok_Click(object? sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(SubmitEvent, this));
        }
    }
}
