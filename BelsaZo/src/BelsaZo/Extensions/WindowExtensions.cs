using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BelsaZo.Extensions
{
    internal static class WindowExtensions
    {
        // from winuser.h
        private const int GWL_STYLE = -16;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        /// <summary>
        /// Set the Window style to no longer have a minimize button (and hence no minimize or restore buttons).
        /// </summary>
        /// <param name="window">Window to modify</param>
        internal static void HideMinimizeButton(this Window window)
        {
            // The handle is zero until the window has been shown or its source created, so call
            // this after that point.
            var hwnd = new WindowInteropHelper(window).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);

            // Clears only the minimize bit and keeps every other style flag.
            SetWindowLong(hwnd, GWL_STYLE, currentStyle & ~WS_MINIMIZEBOX);
        }
    }
}
