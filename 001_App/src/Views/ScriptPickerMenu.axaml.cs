/*
 * Builds a two-column script browser. The left column holds one card per script, each followed by
 * a separator, and the right column holds a detail view for the one highlighted script.
 * SetScriptNames rebuilds the card list and then re-applies the previous selection. SelectScript
 * highlights matching cards and swaps the detail view, ScrollToScript moves the scroller to a card
 * by summing laid-out heights, and FilterScripts hides non-matching cards together with their
 * separators. Online scripts carry ScriptData and are matched by ID, while local scripts carry
 * only a ScriptName and are matched by that name. The selection callback must be set before a
 * script is selected, because each detail view receives the delegate held at the moment it is
 * built.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using App.Views;
using CyviTra.Servers.Common.ScriptHub;
using static App.Views.ControlExtensions2;

namespace Views
{
    public partial class ScriptListView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptListView"/> class.
        /// </summary>
        public ScriptListView()
        {
            InitializeComponent();
            // The no-match placeholder shares the list's grid cell, so it starts hidden and is
            // shown only once a filter leaves nothing visible.
            this.noMatchText.IsVisible = false;
        }

        /// <summary>
        /// The selected script.
        /// </summary>
        public ScriptSource selectedScript;
        
        /// <summary>
        /// An event that is called when a new script is selected.
        /// </summary>
        public Action<ScriptSource> scriptSelected;

        /// <summary>
        /// Shows a list of scripts.
        /// </summary>
        /// <param name="newAllScripts">All scripts to display.</param>
        public void SetScriptNames(List<ScriptSource> newAllScripts)
        {
            // Hides the loading spinner and its text; once any list has been shown, nothing in
            // this class shows them again.
            this.headerPanel.IsVisible = false;
            this.noMatchText.IsVisible = false;
            // Old cards are discarded along with their PointerPressed handlers, so highlighting
            // starts from scratch.
            this.listItemsPanel.Children.Clear();
            
            foreach (ScriptSource script in newAllScripts)
            {
                // A script with ScriptData is an online entry, otherwise one with a ScriptName is
                // a local file, and a script with neither gets no card.
                if (script.ScriptData != null)
                {
                    ScriptHubItemView scriptControl = new ScriptHubItemView(script);
                    // The lambda captures this iteration's script, so each card selects its own
                    // entry when pressed.
                    scriptControl.PointerPressed += (s, e) => this.SelectScript(script);

                    this.listItemsPanel.Children.Add(scriptControl);
                }
                else if (script.ScriptName != null)
                {
                    ScriptFileCard scriptControl = new ScriptFileCard(script);
                    scriptControl.PointerPressed += (s, e) => this.SelectScript(script);

                    this.listItemsPanel.Children.Add(scriptControl);
                }

                // A separator follows every script, even one that got no card; FilterScripts
                // relies on each card being directly followed by its separator at index i + 1.
                this.listItemsPanel.Children.Add(new Separator());
            }

            // Re-applies the earlier selection to the new cards; if that script is no longer
            // listed, SelectScript clears selectedScript and the detail pane.
            SelectScript(this.selectedScript);
        }

        /// <summary>
        /// A wrapper that converts <see cref="ScriptHubScriptData"/>s to <see cref="ScriptSource"/>.
        /// </summary>
        /// <inheritdoc cref="SetScriptNames(List{ScriptSource})"/>
        public void SetScriptNames(List<ScriptHubScriptData> scripts)
        {
            List<ScriptSource> convertScripts = new List<ScriptSource>();
            foreach (ScriptHubScriptData script in scripts)
            {
                convertScripts.Add(new ScriptSource(script));
            }

            SetScriptNames(convertScripts);
        }

        /// <summary>
        /// A wrapper that converts <see cref="string"/>s to <see cref="ScriptSource"/>.
        /// </summary>
        /// <inheritdoc cref="SetScriptNames(List{ScriptSource})"/>
        public void SetScriptNames(List<string> scripts)
        {
            List<ScriptSource> convertScripts = new List<ScriptSource>();
            foreach (var script in scripts)
            {
                convertScripts.Add(new ScriptSource(script));
            }

            SetScriptNames(convertScripts);
        }
        
        /// <summary>
        /// Selects a new script to display, if any have been selected.
        /// </summary>
        /// <param name="script">The script to show in detail.</param>
        public void SelectScript(ScriptSource script)
        {
            // Stays false unless a card matches, which decides below whether a detail view is
            // shown or the selection is cleared.
            bool found = false;

            // For each control, change the highlight & selectedScript.
            foreach (Control child in this.listItemsPanel.Children)
            {
                if (child is ScriptHubItemView scriptHubControl)
                {
                    // Online cards match on ID; the null-conditional chain lets a null script or a
                    // local-only script reach this comparison without throwing.
                    if (scriptHubControl.Script.ID == script?.ScriptData?.ID)
                    {
                        scriptHubControl.FrameBorder.Background = GetBrushResource("HighlightBrush");
                        selectedScript = script;
                        found = true;
                    }
                    else
                    {
                        // Otherwise, churn out the colour since we don't need highlighting anymore.
                        scriptHubControl.FrameBorder.Background = Brushes.Transparent;
                    }
                }
                else
                {
                    // Local cards match on script name, the same value SetScriptNames required to
                    // be non-null before building the card.
                    if (child is ScriptFileCard fileCard)
                        if (fileCard.File.ScriptName == script?.ScriptName)
                        {
                            fileCard.HeaderBorder.Background = GetBrushResource("HighlightBrush");
                            selectedScript = script;
                            found = true;
                        }
                        else
                        {
                            // Otherwise, churn out the colour since we don't need highlighting anymore.
                            fileCard.HeaderBorder.Background = Brushes.Transparent;
                        }
                }
            }

            // Clear details.
            this.detailHost.Children.Clear();

            // If a selectedScript has been selected, show deets.
            if (found && script != null)
            {
                // A script without ScriptData is a local file and gets the file view, while online
                // scripts get the details view; both receive the scriptSelected delegate as it is
                // now.
                if (script.ScriptData == null)
                    this.detailHost.Children.Add(new ScriptFileView(script, scriptSelected));
                else
                    this.detailHost.Children.Add(new ScriptDetailsView(script, scriptSelected));
            }
            else
            {
                // Nothing matched, so the stored selection is dropped rather than left pointing at
                // a script that is no longer listed.
                selectedScript = null;
            }

            // The placeholder text is shown exactly when the detail host was left empty.
            this.emptyDetailText.IsVisible = !(found && script != null);
        }

        /// <summary>
        /// Highlights a script and moves the viewer there.
        /// </summary>
        /// <param name="s">The script to move to.</param>
        public void ScrollToScript(ScriptSource s)
        {
            // -1 marks "not found"; if no card matches, the scroller is given this value.
            double posY = -1;
            // Running top edge of the current child, summing the heights and vertical margins of
            // every child above it, separators included; e.g. with 60-pixel cards, 2-pixel
            // separators and no margins, the second card sits at 62.
            double totalOffset = 0;
            
            // For each control, find the position of the script.
            foreach (Control child in this.listItemsPanel.Children)
            {
                if (child is ScriptHubItemView scriptHubControl)
                {
                    if (scriptHubControl.Script.ID == s?.ScriptData?.ID)
                    {
                        // Only online matches are highlighted and stored as the selection here; a
                        // local match just records its position and stops the scan.
                        SelectScript(s);
                        posY = totalOffset;
                    }
                }
                else if (child is ScriptFileCard fileCard)
                {
                    if (fileCard.File.ScriptName == s?.ScriptName)
                    {
                        posY = totalOffset;
                        break;
                    }
                }

                // Uses Bounds from the last layout pass, so the offsets are only right once the
                // list has been measured and arranged.
                totalOffset += child.Bounds.Height + child.Margin.Top + child.Margin.Bottom;
            }

            // Only the vertical offset is targeted; the horizontal position is reset to 0.
            this.listScroller.Offset = new Vector(0, posY);
        }

        /// <summary>
        /// Filters the current list by a specified query.
        /// </summary>
        /// <param name="query">The text to search by.</param>
        public void FilterScripts(string query)
        {
            bool noMatches;

            // Show every control again.
            foreach (Control child in this.listItemsPanel.Children)
            {
                // Every call starts from a fully visible list, so filters don't accumulate and
                // each query is applied to all scripts afresh.
                child.IsVisible = true;
            }

            this.noMatchText.IsVisible = false;

            // A null, empty or whitespace query leaves the whole list shown with no placeholder.
            if (string.IsNullOrWhiteSpace(query))
            {
                return;
            }

            // Set to false by any child still visible after the checks below.
            noMatches = true;

            // Hide each script that doesn't contain the query, along with its separator.
            for (int i = 0; i < this.listItemsPanel.Children.Count; i++)
            {
                Control child = this.listItemsPanel.Children[i];

                if (child is ScriptHubItemView scriptHubControl)
                {
                    if (!ScriptContainsQuery(scriptHubControl, query))
                    {
                        scriptHubControl.IsVisible = false;
                        // Index i + 1 is this card's separator, given the order SetScriptNames
                        // builds, and hiding it keeps separators from stacking up between visible
                        // cards.
                        this.listItemsPanel.Children[i + 1].IsVisible = false;
                    }
                }
                else if (child is ScriptFileCard fileCard && !ScriptContainsQuery(fileCard, query))
                {
                    fileCard.IsVisible = false;
                    this.listItemsPanel.Children[i + 1].IsVisible = false;
                }

                // A separator hidden above is reached later in the loop and counts as not visible,
                // while a matching card keeps its separator visible.
                if (child.IsVisible)
                {
                    noMatches = false;
                }
            }

            // We show the "no match" placeholder
            // only when none of the scripts are shown.
            this.noMatchText.IsVisible = noMatches;
        }

        /// <summary>
        /// Checks if a given control has information that matches the search query.
        /// </summary>
        /// <param name="control">The script control to check.</param>
        /// <param name="query">The search query.</param>
        /// <returns>Whether the script control has information that matches the search query.</returns>
        private bool ScriptContainsQuery(ScriptHubItemView control, string query)
        {
            // Convert the search query to all lowercase
            query = query.ToLower();

            // Return whether the title, ID or author contain the query.
            return
                control.Script.Title.ToLower().Contains(query) ||
                control.Script.ID.Contains(query) ||
                control.Script.Author.ToLower().Contains(query);
        }
        /// <summary>
        /// File cards are searched by script name alone, lowered on both sides so the match ignores
        /// case; hub cards lower their title and author the same way but compare the ID as stored.
        /// </summary>
        private bool ScriptContainsQuery(ScriptFileCard control, string query)
        {
            // Convert the search query to all lowercase.
            query = query.ToLower();

            // Return whether the script name contains the query.
            return
                control.File.ScriptName.ToLower().Contains(query);
        }

        /// <summary>
        /// Sets the action that is called when a new script is selected.
        /// </summary>
        /// <param name="handler">The action to call.</param>
        public void SetSelectionHandler(Action<ScriptSource> handler)
        {
            // Affects only detail views built after this call, since SelectScript hands each view
            // the delegate value it holds at that moment.
            scriptSelected = handler;
        }
    }
}
