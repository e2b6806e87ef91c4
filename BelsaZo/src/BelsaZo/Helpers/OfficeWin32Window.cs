using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BelsaZo.Helpers
{
    /// <summary>
    /// The window handle of an Outlook explorer or inspector, found by its caption, to own the
    /// add-in's windows.
    /// </summary>
    public class OfficeWin32Window : IWin32Window
    {
        [DllImport("user32")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public IntPtr Handle { get; }

        public OfficeWin32Window(object windowObject)
        {
            var caption = windowObject?.GetType().InvokeMember("Caption", BindingFlags.GetProperty, null, windowObject, null) as string;
            Handle = caption == null ? IntPtr.Zero : FindWindow("rctrl_renwnd32", caption);
        }

        public void BringToFront()
        {
            SetForegroundWindow(Handle);
        }
    }
}
