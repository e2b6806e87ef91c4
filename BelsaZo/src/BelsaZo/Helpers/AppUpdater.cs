/*
 * Asks the account service for the latest app version and, if Utilities.IsNewerVersion reports it
 * newer and the user agrees, opens a modal UpdatePanel on the add-in dispatcher, owned by
 * Outlook's active window. When that window closes, Update_Closed reads the config and starts the
 * downloaded file from the temp folder, but only if IsFileDownloaded is set. That config flag is
 * the only link between the panel and the launch step.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Services.Interface;
using BelsaZo.Views.HelperViews;
using System.Windows;
using System.Windows.Interop;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace BelsaZo.Helpers
{
    public class AppUpdater
    {
        public async Task CheckForUpdates()
        {
            Logger.LogInfo("CheckForUpdates");
            var appInfo = await SimpleIoc.Default.GetInstance<IRalbeTecAccountService>().GetAppUpdateInformationAsync();
            Logger.LogInfo($"App Update Information: {appInfo}");
            // When the server version is not newer, the method returns without any prompt.
            if (Utilities.IsNewerVersion(appInfo.Version))
            {
                if (MessageBox.Show("A newer version is available. Do you want to download it?", "RalbeTec", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The dialog is created and shown on the add-in dispatcher thread, because WPF
                    // windows must be used on the thread that owns them.
                    Globals.ThisAddIn.Dispatcher.Invoke(() =>
                    {
                        var updateWindow = new UpdatePanel(appInfo.Link);
                        // The handler is attached before ShowDialog, because ShowDialog blocks
                        // until the window has closed.
                        updateWindow.Closed += Update_Closed;


                        dynamic activeWindow = Globals.ThisAddIn.Application.ActiveWindow();
                        var windowHandle = new OfficeWin32Window(activeWindow).Handle; // wraps the handle
                        var interop = new WindowInteropHelper(updateWindow);
                        // Setting Outlook's active window as the owner keeps the dialog in front
                        // of it and modal to it.
                        interop.Owner = windowHandle;
                        updateWindow.ShowDialog();

                    });
                }
            }
        }

        private void Update_Closed(object sender, EventArgs e)
        {
            var configService = SimpleIoc.Default.GetInstance<IConfigService>();
            var config = configService.GetConfig();
            if (config.IsFileDownloaded)
            {
                var updateProcess = new Process();
                updateProcess.StartInfo.FileName = Utils.GetTempFilePath("ValmeMex.exe");
                try
                {
                    // A failed start, such as a missing file, is logged and swallowed, so closing
                    // the panel never throws from here.
                    updateProcess.Start();
                }
                catch (Exception exception)
                {
                    Logger.LogError(exception.Message, exception);
                }
            }
        }
    }

}
