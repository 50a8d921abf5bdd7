/*
 * Simulated mouse clicks and scrolling through the hook's event simulator, plus the pointer
 * position and the text form of click positions. A position is written "XxY" in screen pixels;
 * empty text means "where the pointer is" (a zero offset on both axes). PlatformScreenBounds asks
 * the windowing system for the pointer: Windows GetCursorPos, macOS CGEventGetLocation, X11
 * XQueryPointer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CyviTra;
using SharpHook;
using HookButton = SharpHook.Data.MouseButton;

namespace App.Views
{
    public static class MouseInput
    {
        private static readonly EventSimulator simulator = new();

        /// <summary>
        /// Moves to the position unless it is a zero offset or stayInPlace is set, then presses and
        /// releases as the action says. restorePosition moves the pointer back afterwards.
        /// </summary>
        public static async Task ClickAsync(MouseButton button, MouseCoordinates at, ClickAction action, bool doubleClick, bool restorePosition, Func<bool> stopCondition, bool stayInPlace)
        {
            MouseCoordinates start = PlatformScreenBounds();
            bool move = !stayInPlace && (at.AbsoluteX || at.AbsoluteY || at.X != 0 || at.Y != 0);
            if (move)
            {
                MouseCoordinates target = at.MakeAbsolute(start);
                simulator.SimulateMouseMovement((short)target.X, (short)target.Y);
            }
            HookButton hookButton = button switch
            {
                MouseButton.RIGHT => HookButton.Button2,
                MouseButton.MIDDLE => HookButton.Button3,
                _ => HookButton.Button1
            };
            switch (action)
            {
                case ClickAction.CLICK:
                    for (int i = 0; i < (doubleClick ? 2 : 1); i++)
                    {
                        simulator.SimulateMousePress(hookButton);
                        await Task.Delay(20);
                        simulator.SimulateMouseRelease(hookButton);
                        await Task.Delay(20);
                    }
                    break;
                case ClickAction.PRESS:
                case ClickAction.HOLD:
                    simulator.SimulateMousePress(hookButton);
                    break;
                case ClickAction.RELEASE:
                    simulator.SimulateMouseRelease(hookButton);
                    break;
            }
            if (move && restorePosition)
            {
                simulator.SimulateMouseMovement((short)start.X, (short)start.Y);
            }
        }

        public static void ScrollWheel(int delta)
        {
            simulator.SimulateMouseWheel((short)delta);
        }

        public static string DescribeCoordinates(MouseCoordinates c)
        {
            if (!c.AbsoluteX && !c.AbsoluteY && c.X == 0 && c.Y == 0)
            {
                return string.Empty;
            }
            return c.X.ToString(CultureInfo.InvariantCulture) + "x" + c.Y.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads "XxY" from the first part; blank text gives a zero offset.
        /// </summary>
        public static MouseCoordinates ParseCoordinates(List<string> parts)
        {
            string[] axes = (parts.Count > 0 ? parts[0] : string.Empty).Split('x');
            if (axes.Length == 2 && double.TryParse(axes[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x) && double.TryParse(axes[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
            {
                return new MouseCoordinates((int)x, (int)y, true, true);
            }
            return new MouseCoordinates(0, 0, false, false);
        }

        public static string DescribeClick(MouseButton button, ClickAction action, MouseCoordinates at, bool doubleClick)
        {
            return $"{button} {action}{(doubleClick ? " x2" : string.Empty)} {DescribeCoordinates(at)}".Trim();
        }

        public static MouseCoordinates PlatformScreenBounds()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    GetCursorPos(out Point p);
                    return new MouseCoordinates(p.X, p.Y, true, true);
                }
                if (OperatingSystem.IsMacOS())
                {
                    IntPtr e = CGEventCreate(IntPtr.Zero);
                    CGPoint p = CGEventGetLocation(e);
                    CFRelease(e);
                    return new MouseCoordinates((int)p.X, (int)p.Y, true, true);
                }
                lock (simulator)
                {
                    if (display == IntPtr.Zero)
                    {
                        display = XOpenDisplay(null);
                    }
                    if (display != IntPtr.Zero && XQueryPointer(display, XDefaultRootWindow(display), out _, out _, out int rootX, out int rootY, out _, out _, out _))
                    {
                        return new MouseCoordinates(rootX, rootY, true, true);
                    }
                }
            }
            catch (Exception) { }
            return new MouseCoordinates(0, 0, true, true);
        }

        private static IntPtr display;

        private struct Point { public int X, Y; }
        private struct CGPoint { public double X, Y; }

        [DllImport("user32.dll")] private static extern bool GetCursorPos(out Point point);
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")] private static extern IntPtr CGEventCreate(IntPtr source);
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")] private static extern CGPoint CGEventGetLocation(IntPtr e);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")] private static extern void CFRelease(IntPtr cf);
        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] private static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child, out int rootX, out int rootY, out int winX, out int winY, out uint mask);
    }
}
