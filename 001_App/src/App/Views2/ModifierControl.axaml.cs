/*
 * Renders one processing step as a header row of reorder swatch, expand button, title, active
 * checkbox and delete button, with the step's own settings control placed below it. The view holds
 * its Modifier in Entry and reads and writes that entry's settings object directly, so expanded
 * state, active state, name, description and accent colour all live in the model rather than in
 * the view. The constructor registers the view with the modifier, builds the controls, then syncs
 * title, colours, tooltip and visibility from those settings. The header buttons appear on hover
 * and stay visible while the row is expanded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyviTra.UI;
using CyviTra.UI.Generic;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Brush = Avalonia.Media.Brush;
using Color = Avalonia.Media.Color;
using Thickness = Avalonia.Thickness;
using SolidColorBrush = Avalonia.Media.SolidColorBrush;
using Avalonia.Platform;
using Avalonia.Media.Imaging;
using Avalonia.Input.Platform;
using App.Model;
using App.Views;

namespace App.Views2
{
  public partial class ModifierEntryView : UserControl
  {
    public readonly Modifier Entry;

    private bool isObscured;
    
    public ModifierEntryView()
    {
      // The parameterless constructor exists only for the XAML designer; runtime code must pass a
      // Modifier.
      if ( !Design.IsDesignMode ) 
      {
        throw new InvalidOperationException( Constants.ModifierControlXamlParameterlessConstructor );
      }
      // In design mode a sample entry is created so the previewer has settings to read.
      Entry = new CcSwapSettingsHost( new CyviTra.Modifiers.Modifiers.CCSwapModifierSettings() );
      InitializeComponent( true );
    }

    public ModifierEntryView( Modifier m )
    {
      Entry = m;
      // The binding is set before the modifier is asked for its control. InitializeComponent must
      // run before SetContent and RefreshState, because they use named controls that exist only
      // after it.
      m.SetUiBinding( this );
      Control modifierSettingsControl = Entry.UiControl();
      InitializeComponent( true );
      SetContent( modifierSettingsControl );
      RefreshState();
      ApplyAccentColor();
      UpdateToolTipText();
      // A collapsed row starts with its header buttons hidden even if the pointer is over it, and
      // shows them on the next hover.
      if ( !m.Settings().IsExpanded )
      {
        SetControlsVisible( false );
      }
      DragDrop.SetAllowDrop( this, true );
      AddHandler( DragDrop.DropEvent, GenericDropAction );
      AddHandler( DragDrop.DragEnterEvent, GenericDragEnter );
      AddHandler( DragDrop.DragLeaveEvent, GenericDragLeave );
    }

    /// <summary>
    /// Builds the title tooltip from the name, the description and a themed usage hint. For name
    /// "Boost" and description "Raises", the result is "Boost", a blank line, "Raises", a blank
    /// line, then the hint. An empty description uses the no-description text with no blank line
    /// added.
    /// </summary>
    private void UpdateToolTipText()
    {
      string mainToolTip = string.IsNullOrWhiteSpace( Entry.Settings().Name ) ? Entry.GetName() :
          Entry.Settings().Name;

      string descriptionToolTip = ( string.IsNullOrWhiteSpace( Entry.Settings().Description ) ? Constants.NoDescriptionToolTip : Entry.Settings().Description ) + System.Environment.NewLine + System.Environment.NewLine;
      string whatToUseToolTip = ControlExtensions2.FindThemeResourceString( Constants.WhatToUseModifierToolTip );

      ControlExtensions2.SetTooltipText( TitleText, mainToolTip + System.Environment.NewLine + System.Environment.NewLine + descriptionToolTip + whatToUseToolTip );
    }

    public void RefreshState()
    {
      ActiveCheckBox.IsChecked = Entry.Settings().IsActive;
      SetExpanded( Entry.Settings().IsExpanded );

      TitleText.Text = string.IsNullOrWhiteSpace( Entry.Settings().Name ) ? Entry.GetName() : Entry.Settings().Name;
    }

    private void CollapseExpandButton_Click( Object sender, RoutedEventArgs e )
    {
      SetExpanded( !Entry.Settings().IsExpanded );
    }

    private void ActiveCheckBox_Click( Object Sender, RoutedEventArgs e )
    {
      // The new state is flipped from the model, not read from the checkbox, and the checkbox is
      // then set to match so the two cannot drift apart.
      Entry.Settings().IsActive = !Entry.Settings().IsActive;
      ActiveCheckBox.IsChecked = Entry.Settings().IsActive;
    }

    private void DeleteButton_Click( Object sender, RoutedEventArgs e )
    {
      MessageBoxWindow.Create( Constants.DeleteModifierConfirmation, Constants.DeleteModifierConfirmationTitle,
          [ MessageBoxResult.Yes, MessageBoxResult.No ], ( r ) =>
          {
            if ( r == MessageBoxResult.Yes )
            {
              // Only an explicit Yes removes the entry. No, or closing the box, leaves it
              // unchanged.
              Entry.Remove();
            }
          } );
    }

    private void OpenSettingsWindow_Click( Object sender, PointerReleasedEventArgs e )
    {
      // Every handler below writes straight into the entry's settings as the user edits, so
      // changes show in the row at once. Nothing is rolled back if the dialog is dismissed.
      ColorPickerDialog modifierSettingsWindow = new ColorPickerDialog( Constants.ModifierSettingsWindowTitle );

      var previousAccentColor = Entry.Settings().AccentColor;
      if ( previousAccentColor != null )
      {
        modifierSettingsWindow.SetColor( ( Color ) previousAccentColor );
      }
      modifierSettingsWindow.HexInput.Text = Entry.Settings().Name;
      modifierSettingsWindow.DescriptionInput.Text = Entry.Settings().Description;

      modifierSettingsWindow.AddColorChangedHandler( delegate ( Object colorSender, RoutedEventArgs colorArgs )
      {
        Entry.Settings().AccentColor = ( colorSender as ColorPickerDialog ).GetColor();
        ApplyAccentColor();
      } );

      modifierSettingsWindow.AddColorSelectedHandler( delegate ( Object colorSender, RoutedEventArgs colorArgs )
      {
        // This handler clears the stored colour, so ApplyAccentColor falls back to the theme
        // brushes.
        Entry.Settings().AccentColor = null;
        ApplyAccentColor();
      } );

      modifierSettingsWindow.HexInput.TextChanged += delegate ( Object textSender, TextChangedEventArgs textArgs )
      {
        Entry.Settings().Name = modifierSettingsWindow.HexInput.Text;
        // The title falls back to the GetName text while the name field is blank or whitespace.
        TitleText.Text = string.IsNullOrWhiteSpace( modifierSettingsWindow.HexInput.Text ) ? Entry.GetName() : modifierSettingsWindow.HexInput.Text;
        UpdateToolTipText();
      };

      modifierSettingsWindow.DescriptionInput.TextChanged += delegate ( Object textSender, TextChangedEventArgs textArgs )
      {
        Entry.Settings().Description = modifierSettingsWindow.DescriptionInput.Text;
        UpdateToolTipText();
      };

      modifierSettingsWindow.ShowCentered();
    }

    private void DisplayBlock_PointerEntered( Object Sender, PointerEventArgs e )
    {
      SetControlsVisible( true );
    }

    private void DisplayBlock_PointerExited( Object Sender, PointerEventArgs e )
    {
      // An expanded row keeps its buttons when the pointer leaves, so only collapsed rows hide
      // them.
      if ( !Entry.Settings().IsExpanded )
      {
        SetControlsVisible( false );
      }
    }

    private void GenericPointerPressed( Object Sender, PointerPressedEventArgs e )
    {
      // A drag starts only from a left press on the colour swatch. Presses on other parts of the
      // header do nothing here.
      if ( e.GetCurrentPoint( ( Sender as Control ) ).Properties.IsLeftButtonPressed
          && e.Source == ColorSwatch )
      {
        DataTransfer text = new DataTransfer();

        // The text item only marks the drag. The modifier itself travels through
        // DragContext.DraggedModifier, which is set before the drag begins. The async call is not
        // awaited.
        text.Add( DataTransferItem.CreateText( Constants.DragAndDropModifierText ) );

        DragContext.DraggedModifier = this.Entry;
        DragDrop.DoDragDropAsync( e, text, DragDropEffects.Link );
      }
    }

    private void GenericDropAction( Object Sender, DragEventArgs e )
    {
      return;
    }

    private void GenericDragEnter( Object Sender, DragEventArgs e )
    {
      return;
    }

    private void GenericDragLeave( Object Sender, DragEventArgs e )
    {
      return;
    }

    //This adds the modifier's own settings control to be displayed below the header.
    public void SetContent( Control c )
    {
      // Clearing first keeps exactly one settings control in the grid.
      ContentGrid.Children.Clear();
      ContentGrid.Children.Add( c );

      // The grid copies the child's Height. A child that leaves Height unset passes on NaN, which
      // Avalonia treats as automatic sizing.
      ContentGrid.Height = c.Height;
      TitleText.Text = Entry.Settings().Name == null ? Entry.GetName() : Entry.Settings().Name;
    }

    public void SetExpanded( Boolean showButtons )
    {
      // The expanded state is stored in the settings, so a rebuilt row reopens the same way.
      // UpdateBorderBrush runs last because it reads this value.
      Entry.Settings().IsExpanded = showButtons;

      if ( showButtons )
      {
        ExpandButton.OpacityMask = ControlExtensions2.LoadImageBrush( Constants.CompressIcon );
        ContentGrid.IsVisible = true;

        SetControlsVisible( true );
      }
      else
      {
        ExpandButton.OpacityMask = ControlExtensions2.LoadImageBrush( Constants.ExpandIcon );
        ContentGrid.IsVisible = false;

        //When collapsing, if the mouse isn't over the component, hide the buttons.
        if ( !IsPointerOver )
        {
          SetControlsVisible( false );
        }
      }

      UpdateBorderBrush();
    }

    public void UpdateBorderBrush()
    {
      // The obscured brush takes precedence over the expanded and collapsed styles.
      if ( isObscured )
      {
        ContentBorder.BorderBrush = ControlExtensions2.GetBrushResource( Constants.ObscuredByFillColor );
        return;
      }
      if ( Entry.Settings().IsExpanded )
      {
        ContentBorder.BorderBrush = ControlExtensions2.GetBrushResource( Constants.DefaultBorderColor );
      }
      else
      {
        ContentBorder.BorderBrush = new SolidColorBrush( Color.FromArgb( 0, 0, 0, 0 ), 1 ); // transparent border around the entire modifier.
      }
    }

    public void SetControlsVisible( Boolean showButtons )
    {
      ColorSwatch.IsVisible = showButtons;
      ExpandButton.IsVisible = showButtons;
      ActiveCheckBox.IsVisible = showButtons;
      DeleteButton.IsVisible = showButtons;
    }

    public void ApplyAccentColor( Color? colorToSet = null )
    {
      //No color to set.
      if ( colorToSet == null )
      {
        // A null argument means "use the stored colour". Passing null cannot force the default
        // while the settings hold a colour. Only a stored null, such as after the dialog's reset,
        // reaches the default branch.
        colorToSet = Entry.Settings().AccentColor;
      }

      if ( colorToSet != null )
      {
        SolidColorBrush brush = new SolidColorBrush( ( Color ) colorToSet, 1 );
        ColorSwatch.Fill = brush;
        AccentLineUpper.Stroke = brush;
        AccentLineLower.Stroke = brush;
      }
      else //Use Default
      {
        // Default brushes come from theme resources, so they follow the active theme.
        ColorSwatch.Fill = ControlExtensions2.GetBrushResource( Constants.MainTextColor );
        AccentLineUpper.Stroke = ControlExtensions2.GetBrushResource( Constants.ModifierLineColor );
        AccentLineLower.Stroke = ControlExtensions2.GetBrushResource( Constants.ModifierLineColor );
      }

      //Set the color of the actual modifier component - outside settings.
      Entry.SetAccentColor( colorToSet );
    }
  }
}
