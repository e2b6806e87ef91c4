// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (the Windows API Code Pack's shell file dialog). It reports
// the platform as unsupported, so callers take their Windows Forms dialog instead.
using System;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None = 0, Ok = 1, Cancel = 2 }

    public abstract class CommonFileDialog : IDisposable
    {
        public static bool IsPlatformSupported => false;

        public string DefaultDirectory { get; set; }

        public string FileName { get; }

        public CommonFileDialogResult ShowDialog() => throw new PlatformNotSupportedException("The shell file dialog is not available.");

        public void Dispose() { }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
    }
}
