/*
 * Routes custom-scheme links and provides a strip that accepts dropped list items. UriRouter
 * registers the scheme at startup and routes a link given as the first argument. On macOS it also
 * takes links from activation events. DropTargetControl marks an insertion point and moves a
 * dropped item there, at root level.
 */
using wa;
using System;
using System.Collections.Generic;
using App.Model;
using App.Views;
using A;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Platform;
using CyviTra;

namespace Views;

public static class UriRouter
{
    public const string CyviTraScheme = "cyvitra";
    public static EventHandler ScriptRequested;
    public const string InternalScheme = "cm-internal";
    public const string ScriptScheme = "coyotescript";
    
    /// <summary>
    /// Each key is the shared host prefix followed by the name given to RegisterUriHandler;
    /// Dictionary.Add throws if the same name is registered twice.
    /// </summary>
    private static readonly Dictionary<string, Action<Uri>> handlers = [];
    
    public static void HandleStartupArgs()
    {
        RegisterProtocol();
        // Only the first argument is read, and it is ignored unless it parses as an absolute URI.
        if (Program.Args.Length != 0)
        {
            string url = Program.Args[0];
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri? uri))
            {
                RouteUri(uri);
            }
        }
    }
    
    public static void RegisterUriHandler(string d, System.Action<Uri> e)
    {
        string key = ResourceKeys.UriHandlerHostPrefix() + d;
        handlers.Add(key, e);
    }
    
    public static void RouteUri(Uri d)
    {
        // An exact host match is tried before the script prefix; links that match neither are only
        // logged.
        if (handlers.ContainsKey(d.Host))
        {
            Logger.Log(DebugCategory.UriScheme, ResourceKeys.UriHandledMessage(), new System.ValueTuple<string, object>(ResourceKeys.UriLogKey(), (object)d.AbsoluteUri));
            handlers[d.Host].Invoke(d);
        }
        else if (d.Host.StartsWith(ResourceKeys.ScriptHostPrefix()))
        {
            Logger.Log(DebugCategory.UriScheme, ResourceKeys.ScriptRequestedMessage(), new System.ValueTuple<string, object>(ResourceKeys.UriLogKey(), (object)d.AbsoluteUri));
            ScriptRequested?.Invoke(d, EventArgs.Empty);
        }
        else
        {
            Logger.Log(DebugCategory.UriScheme, ResourceKeys.UriUnhandledMessage(), new System.ValueTuple<string, object>(ResourceKeys.UriLogKey(), (object)d.AbsoluteUri));
        }
    }
    
    private static void RegisterProtocol()
    {
        // On other platforms nothing is registered, and only startup arguments are routed.
        if (OperatingSystem.IsWindows())
        {
            UriSchemeRegistrar.Register(ResourceKeys.UriSchemeName(), MainApp.ExecutablePath);
        }
        else if (OperatingSystem.IsMacOS())
        {
            IActivatableLifetime? lifetime = Avalonia.Application.Current.TryGetFeature<IActivatableLifetime>();
            if (lifetime != null)
            {
                lifetime.Activated += (object? s, ActivatedEventArgs e) =>
                {
                    if (e is ProtocolActivatedEventArgs { Kind: ActivationKind.OpenUri, Uri: var url })
                    {
                        RouteUri(url);
                    }
                };
            }
        }
    }
}

public partial class DropTargetControl : UserControl
{
    public object DropContext;

    public DropTargetControl()
    {
        // This constructor serves only the design-time previewer and throws inside the running
        // application.
        if (!Design.IsDesignMode)
            throw new InvalidOperationException(ResourceKeys.DesignTimeOnlyMessage());
        DropContext = new Translation().InputHandler;
        InitializeComponent(true);
        DropIndicator.Fill = this.FindResource(ResourceKeys.DropIndicatorBrushKey()) as IBrush;
    }
    public int DropIndex = -1;
    
    public DropTargetControl(object d)
    {
        DropContext = d;

        // With no context the drop point is one past the last item, for example 5 when that item
        // is at index 4; otherwise it is the context's own index, so the dropped item lands in
        // front of it.
        DropIndex = d == null ? PanelManager.GetPanelIndex(ItemListView.LastItem) + 1 : PanelManager.GetPanelIndex(d);

        DragDrop.SetAllowDrop(this, true);
        // Direct and bubbling routes let drops on the child rectangle reach this handler as well.
        AddHandler<DragEventArgs>(
            DragDrop.DropEvent,
            (_, e) =>
            {
                SetHighlighted(false);
                object o = DragContext.DraggedItem;
                // Only root-level contexts move the item: none, a folder, or a translation outside
                // any folder. For other contexts nothing moves, though the list is still
                // refreshed.
                switch (DropContext)
                {
                    case null or Folder:
                        {
                            PanelManager.SetFolder(o, null);
                            PanelManager.MovePanel(o, this.DropIndex);
                            break;
                        }
                    case Translation { Folder: null }:
                        {
                            PanelManager.SetFolder(o, null);
                            PanelManager.MovePanel(o, DropIndex);
                            break;
                        }
                }
                ItemListView.Current.RefreshItems();
            },
            RoutingStrategies.Direct | RoutingStrategies.Bubble
        );
        AddHandler<DragEventArgs>(
            DragDrop.DragEnterEvent,
            (_, _) => SetHighlighted(true),
            RoutingStrategies.Direct | RoutingStrategies.Bubble
        );
        AddHandler<DragEventArgs>(
            DragDrop.DragLeaveEvent,
            (_, _) => SetHighlighted(false),
            RoutingStrategies.Direct | RoutingStrategies.Bubble
        );

        InitializeComponent(true);
        // The brush can only be set after InitializeComponent has created DropIndicator.
        DropIndicator.Fill = this.FindResource(ResourceKeys.DropIndicatorBrushKey()) as IBrush;
    }

    private void SetHighlighted(bool d)
    {
        // The indicator starts invisible and shows at 0.8 opacity while a drag is over the
        // control.
        DropIndicator.Opacity = d ? 0.8 : 0d;
    }
}
