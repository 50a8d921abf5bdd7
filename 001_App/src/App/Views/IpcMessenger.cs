/*
 * Window-message IPC between two runs of the program on Windows. A second run sends its joined
 * arguments with WM_COPYDATA to the first run's main window, found by its title; the first run's
 * window hook takes them, brings the window to the front and routes a link given first.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Avalonia.Controls;
using Avalonia.Threading;
using Views;
using wa;

namespace App.Views
{
    public static class IpcMessenger
    {
        public enum COYOTE_WM
        {
            WM_MESSAGE_RECEIVED_ARGS = 0x8001
        }

        private const uint WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [SupportedOSPlatform("windows")]
        public static void Send(COYOTE_WM message, string text)
        {
            IntPtr window = FindWindow(null, ResourceKeys.M());
            if (window == IntPtr.Zero)
            {
                return;
            }
            IntPtr data = Marshal.StringToHGlobalUni(text);
            try
            {
                COPYDATASTRUCT copyData = new COPYDATASTRUCT { dwData = (IntPtr)message, cbData = (text.Length + 1) * 2, lpData = data };
                SendMessage(window, WM_COPYDATA, IntPtr.Zero, ref copyData);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        /// <summary>
        /// Lets the window receive the messages that later runs send.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static void Listen(TopLevel window)
        {
            Win32Properties.AddWndProcHookCallback(window, OnWindowMessage);
        }

        private static IntPtr OnWindowMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_COPYDATA)
            {
                return IntPtr.Zero;
            }
            COPYDATASTRUCT copyData = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
            if (copyData.dwData != (IntPtr)COYOTE_WM.WM_MESSAGE_RECEIVED_ARGS)
            {
                return IntPtr.Zero;
            }
            handled = true;
            string[] args = Marshal.PtrToStringUni(copyData.lpData).Split(ResourceKeys.BH());
            Dispatcher.UIThread.Post(() =>
            {
                MainWindow.Instance.ShowAndActivate();
                if (Uri.TryCreate(args[0], UriKind.Absolute, out Uri uri))
                {
                    UriRouter.RouteUri(uri);
                }
            });
            return (IntPtr)1;
        }
    }
}
