/*
 * Draws the tray icon and builds its menu. ApplyIconColor filters out repeated or too-frequent
 * colour requests. RenderIcon then paints an optional outlined dot on a fresh copy of the base
 * icon on a worker thread, and SetTrayIcon installs the result on the UI thread. The mute entries
 * share muteStartedAt with MuteFor, ResetTimedMute and EnableInstrument, so only the most recent
 * timed mute can turn the instrument back on.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using App.Model;
using App.Views;
using App.Views2;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using SkiaSharp;
using wa;

namespace Views;

public class TrayIconManager
{
    /// <summary>
    /// Non-forced requests that arrive within this interval of the last accepted non-null one are
    /// dropped; at 50 ms, a request 30 ms after the previous one is ignored.
    /// </summary>
    public static TimeSpan ThrottleInterval = TimeSpan.FromMilliseconds(50);
    
    public static DateTime LastClickTime = DateTime.MinValue;
    /// <summary>
    /// Holds the colour last sent for rendering, with null meaning no dot, so that an unchanged
    /// colour does not cause a redraw.
    /// </summary>
    public static Color? LastColor = null;

    /// <summary>
    /// Holds the start stamp of the latest timed mute; each pending unmute timer compares its own
    /// start time against it.
    /// </summary>
    private static DateTime muteStartedAt;
    
    /// <summary>
    /// Passing e as true forces a redraw and skips both checks. A null brush clears the dot, is
    /// never throttled and leaves LastClickTime unchanged.
    /// </summary>
    public static void ApplyIconColor(SolidColorBrush d, bool e=false)
    {
        if (d != null)
        {
            if (!e)
            {
                DateTime f = DateTime.Now;
                if (f.Subtract(LastClickTime) < ThrottleInterval)
                    return;
            }
            LastClickTime = DateTime.Now;
        }
        var g = d?.Color;
        if (!e)
        {
            if (g == LastColor)
                return;
        }
        LastColor = g;
        _ = Task.Factory.StartNew(() => RenderIcon(g));
    }

    private static void RenderIcon(Color? color)
    {
        // The base icon is decoded again on every call, so each dot is drawn on a clean image
        // rather than over the previous one.
        SKBitmap bitmap = SKBitmap.Decode(Avalonia.Platform.AssetLoader.Open(new System.Uri(ResourceKeys.TrayIconAssetPath())));
        if (color.HasValue)
        {
            using (SKCanvas canvas = new SKCanvas(bitmap))
            {
                // The larger black circle shows as an outline behind the dot near the lower-right
                // corner; for a 100-pixel icon the dot has radius 20 at (80,80) and the outline
                // has radius 28 at (76,76).
                float radius = bitmap.Width * 0.2f;
                float outlineRadius = radius * 1.4f;
                float center = bitmap.Width * 0.9f - radius / 2f;
                float outlineCenter = bitmap.Width * 0.9f - outlineRadius / 2f;
                canvas.DrawCircle(outlineCenter, outlineCenter, outlineRadius, new SKPaint { Color = new SKColor(0, 0, 0) });
                canvas.DrawCircle(center, center, radius, new SKPaint { Color = new SKColor(color.Value.R, color.Value.G, color.Value.B) });
            }
        }
        Stream iconStream = bitmap.Encode(SKEncodedImageFormat.Png, 100).AsStream();
        bitmap.Dispose();
        Avalonia.Threading.Dispatcher.UIThread.Invoke(() => SetTrayIcon(iconStream));
    }

    public static void SetTrayIcon(System.IO.Stream d)
    {
        WindowIcon windowIcon = new WindowIcon(d);
        // The first call creates the single tray icon together with its menu; later calls only
        // replace the picture on that icon.
        if (TrayIcon.GetIcons(Avalonia.Application.Current) == null)
        {
            TrayIcons icons = new TrayIcons { CreateTrayIcon(windowIcon) };
            TrayIcon.SetIcons(Avalonia.Application.Current, icons);
        }
        else
        {
            WindowIcon windowIcon2 = TrayIcon.GetIcons(Avalonia.Application.Current).ElementAt(0).Icon;
            TrayIcon.GetIcons(Avalonia.Application.Current).ElementAt(0).Icon = windowIcon;
            // Releases the image held by the replaced icon, reaching it through a non-public
            // property found once by reflection.
            if (iconImplProperty.GetValue(windowIcon2) is IDisposable disposable)
                disposable.Dispose();
        }
        // The caller hands over the stream, and it is disposed once the icon has been built from
        // it.
        d.Dispose();
    }

    private static readonly PropertyInfo iconImplProperty = typeof(WindowIcon).GetProperty(ResourceKeys.WindowIconImplPropertyName(), BindingFlags.NonPublic | BindingFlags.Instance)!;
    
    private static TrayIcon CreateTrayIcon(WindowIcon d)
    {
        TrayIcon tray2 = new TrayIcon()
        {
            Icon = d,
            Menu = CreateMenu()
        };
        tray2.Clicked += (object s, EventArgs e) =>
        {
            MainWindow.Instance.ShowAndActivate();
        };
        return tray2;
    }
    
    private static NativeMenu CreateMenu()
    {
        NativeMenu menu = new NativeMenu();

        {
            NativeMenuItem p = new NativeMenuItem(ResourceKeys.TrayShowLabel());
            menu.Add(p);
            p.Click += (object o, EventArgs d) =>
            {
                MainWindow.Instance.ShowAndActivate();
            };

            NativeMenuItem recordingMenuEntry = new NativeMenuItem(ResourceKeys.TrayFirstTabLabel());
            menu.Add(recordingMenuEntry);
            recordingMenuEntry.Click += (object o, EventArgs d) =>
            {
                MainWindow.Instance.ShowAndActivate();
                (MainWindow.Instance.MainTabs as Avalonia.Controls.Primitives.SelectingItemsControl).SelectedIndex = 0;
            };

            NativeMenuItem p2 = new NativeMenuItem(ResourceKeys.TrayDevicesLabel());
            menu.Add(p2);
            p2.Click += (object o, EventArgs d) =>
            {
                MidiDeviceManager.RefreshDevices();
            };

            NativeMenuItem p3 = new NativeMenuItem(ResourceKeys.TrayRestoreLabel());
            menu.Add(p3);
            p3.Click += (object o, EventArgs d) =>
            {
                MainWindow.Instance.WindowState = WindowState.Normal;
                MainWindow.Instance.ResetWindowSize();
            };

            NativeMenuItem recordingItem = new NativeMenuItem(ResourceKeys.TrayRecordingLabel());
            menu.Add(recordingItem);
            // The check is an image, not a native check mark, so it is reloaded after each toggle
            // to match the setting.
            recordingItem.Icon = LoadCheckIcon(SettingsManager.CurrentSettings.MidiRecordingEnabled);
            recordingItem.Click += (object o, EventArgs d) =>
            {
                Recorder.SetRecordingEnabled(!SettingsManager.CurrentSettings.MidiRecordingEnabled);
                recordingItem.Icon = TrayIconManager.LoadCheckIcon(SettingsManager.CurrentSettings.MidiRecordingEnabled);
            };

            NativeMenuItem pauseMenuEntry = new NativeMenuItem(ResourceKeys.TrayMuteLabel());
            pauseMenuEntry.Menu = new NativeMenu();
            menu.Add(pauseMenuEntry);

            NativeMenuItem playInstrumentItem = new NativeMenuItem(ResourceKeys.TrayPlayInstrumentLabel());
            pauseMenuEntry.Menu.Items.Add(playInstrumentItem);
            // Inverted: this entry shows as checked while the instrument is muted, that is while
            // PlayInstrument is false.
            playInstrumentItem.Icon = LoadCheckIcon(!SettingsManager.CurrentSettings.PlayInstrument);
            playInstrumentItem.Click += (object sender, EventArgs e) =>
            {
                // A manual toggle cancels any pending timed unmute, so that timer cannot later
                // flip the setting back.
                ResetTimedMute();
                bool oe = SettingsManager.CurrentSettings.PlayInstrument;
                SettingsManager.CurrentSettings.PlayInstrument = !oe;
                playInstrumentItem.Icon = TrayIconManager.LoadCheckIcon(!SettingsManager.CurrentSettings.PlayInstrument);
            };

            NativeMenuItem p5 = new NativeMenuItem(ResourceKeys.TrayMuteOneHourLabel());
            pauseMenuEntry.Menu.Items.Add(p5);
            p5.Click += (object o, EventArgs d) =>
            {
                MuteFor(TimeSpan.FromHours(1), playInstrumentItem);
            };

            NativeMenuItem p2_1 = new NativeMenuItem(ResourceKeys.TrayMuteSixHoursLabel());
            pauseMenuEntry.Menu.Items.Add(p2_1);
            p2_1.Click += (object o, EventArgs d) =>
            {
                MuteFor(TimeSpan.FromHours(6), playInstrumentItem);
            };

            NativeMenuItem p3_1 = new NativeMenuItem(ResourceKeys.TraySettingsLabel());
            menu.Add(p3_1);
            p3_1.Click += (object o, EventArgs d) =>
            {
                MainApp.OpenSettings(false);
            };

            NativeMenuItem p4 = new NativeMenuItem(ResourceKeys.TrayAboutLabel());
            menu.Add(p4);
            p4.Click += (object o, EventArgs d) =>
            {
                MainApp.OpenMainView();
            };

            return (menu);
        }
    }
    
    private static Avalonia.Media.Imaging.Bitmap LoadCheckIcon(bool d)
    {
        return new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new System.Uri(ResourceKeys.CheckIconPath() + (d ? ResourceKeys.CheckedIconName() : ResourceKeys.UncheckedIconName()))));
    }
    
    private static bool timedMuteActive = false;
    
    /// <summary>
    /// Each call replaces the stamp, so only the latest timer still matches it; muting for six
    /// hours and then, five minutes later, for one hour unmutes at sixty-five minutes, and the
    /// six-hour timer later does nothing.
    /// </summary>
    private static void MuteFor(TimeSpan d, NativeMenuItem? e = null)
    {
        timedMuteActive = true;
        DateTime o = DateTime.Now;
        muteStartedAt = o;
        SettingsManager.CurrentSettings.PlayInstrument = false;
        e.Icon = LoadCheckIcon(true);
        _ = Task.Factory.StartNew(() =>
        {
            System.Threading.Thread.Sleep(d);
            if (o == muteStartedAt)
                EnableInstrument(e);
        });
        MidiRecordingView.Instance.RefreshSettings();
    }
    
    /// <summary>
    /// No pending timer's captured start time equals the Unix epoch, so none of them will unmute.
    /// </summary>
    public static void ResetTimedMute()
    {
        muteStartedAt = DateTime.UnixEpoch;
        timedMuteActive = false;
    }
    
    /// <summary>
    /// The setting, the check image and the recording view all change on the UI thread.
    /// </summary>
    public static void EnableInstrument(NativeMenuItem? d = null)
    {
        Avalonia.Threading.Dispatcher.UIThread.Invoke(new System.Action(() =>
        {
            TrayIconManager.timedMuteActive = false;
            SettingsManager.CurrentSettings.PlayInstrument = true;
            if (d != null)
            {
                d.Icon = LoadCheckIcon(false);
            }
            MidiRecordingView.Instance.RefreshSettings();
        }));
    }
}
