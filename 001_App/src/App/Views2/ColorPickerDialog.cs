/*
 * Wraps an Avalonia ColorView and two text boxes in a user control hosted inside a FloatingWindow,
 * which the constructor creates. Edits in the ColorView, clicks on the reset button and the
 * window's Closed event are each raised again as bubbling routed events, with this control as the
 * source. Listeners subscribe through the Add/Remove handler pairs. Callers construct the dialog,
 * may call SetColor, then ShowCentered, and read the result with GetColor when a listener is told.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Styling;
using App.Views2;
namespace App.Views2{
    public partial class ColorPickerDialog : 
        global::Avalonia.Controls.UserControl
    {
        /// <summary>
        /// Assigned once in the constructor and reused by ShowCentered and by the key handler, so
        /// showing the dialog again reuses the same window.
        /// </summary>
        public global::App.Views2.FloatingWindow Picker;
        
        /// <summary>
        /// Defines the event raised when the color changes.
        /// </summary>
        public static readonly global::Avalonia.Interactivity.RoutedEvent<global::Avalonia.Interactivity.RoutedEventArgs> ColorChangedEvent = global::Avalonia.Interactivity.RoutedEvent.Register<global::App.Views2.ColorPickerDialog2, global::Avalonia.Interactivity.RoutedEventArgs>("OkClick", global::Avalonia.Interactivity.RoutingStrategies.Bubble);
        
        /// <summary>
        /// Adds a handler that runs when the color changes.
        /// </summary>
        public void AddColorChangedHandler(global::System.EventHandler<global::Avalonia.Interactivity.RoutedEventArgs> value)
        {
            // The handler is attached to this control, where the event is raised; because the
            // routing is Bubble, ancestors of this control also see it.
            AddHandler(ColorChangedEvent, value);
        }
        
        /// <summary>
        /// Removes a handler that runs when the color changes.
        /// </summary>
        public void RemoveColorChangedHandler(global::System.EventHandler<global::Avalonia.Interactivity.RoutedEventArgs> value)
        {
            RemoveHandler(ColorChangedEvent, value);
        }
        
        /// <summary>
        /// Defines the event raised when the Reset button is clicked.
        /// </summary>
        public static readonly global::Avalonia.Interactivity.RoutedEvent<global::Avalonia.Interactivity.RoutedEventArgs> ColorSelectedEvent = global::Avalonia.Interactivity.RoutedEvent.Register<global::App.Views2.ColorPickerDialog2, global::Avalonia.Interactivity.RoutedEventArgs>("ResetClick", global::Avalonia.Interactivity.RoutingStrategies.Bubble);
        
        /// <summary>
        /// Adds a handler that runs when the Reset button is clicked.
        /// </summary>
        public void AddColorSelectedHandler(global::System.EventHandler<global::Avalonia.Interactivity.RoutedEventArgs> value)
        {
            AddHandler(ColorSelectedEvent, value);
        }
        
        /// <summary>
        /// Removes a handler that runs when the Reset button is clicked.
        /// </summary>
        public void RemoveColorSelectedHandler(global::System.EventHandler<global::Avalonia.Interactivity.RoutedEventArgs> value)
        {
            RemoveHandler(ColorSelectedEvent, value);
        }
        
        /// <summary>
        /// Defines the event raised when the window is closed.
        /// </summary>
        public static readonly global::Avalonia.Interactivity.RoutedEvent<global::Avalonia.Interactivity.RoutedEventArgs> WindowClosedEvent = global::Avalonia.Interactivity.RoutedEvent.Register<global::App.Views2.ColorPickerDialog2, global::Avalonia.Interactivity.RoutedEventArgs>("CancelClick", global::Avalonia.Interactivity.RoutingStrategies.Bubble);
        
        /// <summary>
        /// Adds a handler that runs when the window is closed.
        /// </summary>
        public void AddClosedHandler(global::System.EventHandler<global::Avalonia.Interactivity.RoutedEventArgs> value)
        {
            AddHandler(WindowClosedEvent, value);
        }
        
        /// <summary>
        /// Removes a handler that runs when the window is closed.
        /// </summary>
        public void RemoveClosedHandler(global::System.EventHandler<global::Avalonia.Interactivity.RoutedEventArgs> value)
        {
            RemoveHandler(WindowClosedEvent, value);
        }
        
        public ColorPickerDialog(global::System.String defaultText = "")
        {
            
            // Must run before any named element is touched: it loads the markup and fills
            // ColorEditor and HexInput, which the subscription below and ShowCentered rely on.
            InitializeComponent(true);
            
            // Created before the Closed and KeyDown subscriptions below, which need the window to
            // exist; defaultText is passed through unchanged.
            Picker = new global::App.Views2.FloatingWindow(this, defaultText, true, true);
            
            // Fires for user edits and also for SetColor calls that change the value, so listeners
            // cannot tell the two apart from the event alone.
            ColorEditor.ColorChanged += (sender, e) =>
            {
                RaiseEvent(new global::Avalonia.Interactivity.RoutedEventArgs(ColorChangedEvent, this));
            };
            
            Picker.Closed += (sender, e) =>
            {
                RaiseEvent(new global::Avalonia.Interactivity.RoutedEventArgs(WindowClosedEvent, this));
            };
            
            Picker.KeyDown += (sender, e) =>
            {
                // Enter and Escape both just close the window, and no earlier color is kept, so
                // Escape leaves the last picked color in place.
                if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Escape)
                {
                    Picker.Close();
                }
            };
        }
        
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        public void ShowCentered()
        {
            Picker.Display();
            Picker.PositionWindow(global::App.Views2.FloatingWindow.WindowPosition.Center);
            
            // After centering, focus moves to the hex box with the caret at the end of its text:
            // for "FF8800" the caret index becomes 6, and null text gives 0.
            HexInput.Focus();
            HexInput.CaretIndex = HexInput.Text == null ? 0 : HexInput.Text.Length;
        }
        
        /// <summary>
        /// Sets the color of the ColorView
        /// </summary>
        /// <param name="color">The color to set.</param>
        public void SetColor(Color color)
        {
            // When the value differs from the current one, ColorView raises ColorChanged, which
            // the constructor turns into ColorChangedEvent.
            ColorEditor.Color = color;
        }
        
        /// <summary>
        /// Returns the color from the ColorView
        /// </summary>
        public Color GetColor()
        {
            return ColorEditor.Color;
        }
        
        private void Reset_OnClick(object? sender, RoutedEventArgs e)
        {
            // The color is set first, which may raise ColorChangedEvent, and only then is
            // ColorSelectedEvent raised, so its listeners can already read the new color through
            // GetColor.
            SetColor(global::App.Views.ControlExtensions2.GetBrushResource(global::wa.ResourceKeys.aP()).Color);
            
            RaiseEvent(new global::Avalonia.Interactivity.RoutedEventArgs(ColorSelectedEvent, this));
        }
    }
}
