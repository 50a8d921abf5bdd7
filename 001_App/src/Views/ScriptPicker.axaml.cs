/*
 * Wraps a text selector so that a script can be given either as a Script Hub display name or as a
 * plain file path. It re-raises the selector's change as a bubbling SelectionChanged routed event
 * from this control.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using App.Views2;
using CyviTra.Servers.Common.ScriptHub;

namespace Views
{
    /// <summary>
    /// An input that picks a script by its Script Hub name or its file path.
    /// </summary>
    public partial class ScriptPicker : UserControl
    {
        /// <summary>
        /// The event that is raised when the selected script changes.
        /// </summary>
        public static readonly RoutedEvent<RoutedEventArgs> SelectionChangedEvent =
            RoutedEvent.Register<ScriptPicker, RoutedEventArgs>(nameof(SelectionChanged), RoutingStrategies.Bubble);

        /// <summary>
        /// Raised when the selected script changes.
        /// </summary>
        public event EventHandler<RoutedEventArgs> SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        /// <summary>
        /// The path of the selected script. Script Hub scripts are shown by name
        /// and resolved to their file path.
        /// </summary>
        public string SelectedScriptPath
        {
            get
            {
                // Text matching a Script Hub display name resolves to that script's file path; any
                // other text is returned unchanged as a path.
                ScriptHubScriptData script = ScriptHub2.FindScriptByPrettyName(scriptSelector.Text);
                if (script != null)
                {
                    return ScriptHub2.GetScriptFilePath(script);
                }

                return scriptSelector.Text;
            }
            set
            {
                // Mirrors the getter: a path belonging to a Script Hub script is shown as its
                // display name, and any other value is shown as given.
                ScriptHubScriptData script = ScriptHub2.FindScriptByPath(value);
                if (script != null)
                {
                    value = ScriptHub2.GetPrettyName(script);
                }

                scriptSelector.Text = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptPicker"/> class.
        /// </summary>
        public ScriptPicker()
        {
            InitializeComponent();
        }

        private void OnSelectorChanged(object sender, RoutedEventArgs e)
        {
            // The new event's source is this picker, so listeners further up the tree see the
            // picker rather than the inner selector.
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }
    }
}
