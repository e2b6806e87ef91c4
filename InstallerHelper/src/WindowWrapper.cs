/*
 * Wraps a raw window handle as a Windows Forms IWin32Window for APIs that take an owner window.
 */
using System;
using System.Windows.Forms;

namespace InstallerHelper
{
    public class WindowWrapper: IWin32Window
    {
        private readonly IntPtr hwnd;

        public IntPtr Handle 
        {
            get => hwnd;
        }

        public WindowWrapper(IntPtr handle)
        {
            hwnd = handle;
        }
    }
}
