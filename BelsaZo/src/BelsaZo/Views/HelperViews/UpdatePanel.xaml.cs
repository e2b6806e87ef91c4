/*
 * Downloads an update from the URL passed to the constructor into a temporary file as soon as the
 * window is shown, and shows the percentage while it runs. When the download finishes,
 * IsFileDownloaded is set on the shared Config, and the window then closes itself. The Cancel
 * button and closing the window both cancel the transfer. A cancelled download sets the flag to
 * false.
 */
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Services.Interface;
using System;
using System.Net;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;

namespace BelsaZo.Views.HelperViews
{
    /// <summary>
    /// Interaction logic for UpdatePanel.xaml
    /// </summary>
    public partial class UpdatePanel : Window
    {
        private string _downloadUrl;
        private WebClient webClient;
        private Config _config;

        public UpdatePanel(string url)
        {
            Logger.LogInfo("Ctor: UpdatePanel");
            InitializeComponent();
            _downloadUrl = url;
            Loaded += UpdatePanel_Loaded;
            Closed += UpdatePanel_Closed;

            // Config comes from the service container. The download result is written into this
            // same object.
            var srv = SimpleIoc.Default.GetInstance<IConfigService>();
            _config = srv.GetConfig();
        }

        private void UpdatePanel_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("UpdatePanel_Loaded");

            try
            {
                // The download starts on Loaded, so the progress controls already exist when
                // progress events arrive. If new Uri or the start call throws, the error is only
                // logged, and no completion event follows.
                webClient = new WebClient();
                webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
                webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;
                webClient.DownloadFileAsync(new Uri(_downloadUrl), Utils.GetTempFilePath("ValmeMex.exe"));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message, ex);
            }
        }

        // A download still running when the window goes is cancelled, and the client is released.
        private void UpdatePanel_Closed(object sender, EventArgs e)
        {
            webClient?.CancelAsync();
            webClient?.Dispose();
        }

        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Logger.LogInfo("webClient_DownloadFileCompleted");

            // Success sets the flag to true. An error is logged and sets it to false, and a
            // cancellation with no error also sets it to false.
            if (!e.Cancelled && e.Error == null)
            {
                _config.IsFileDownloaded = true;
            }
            else if (e.Error != null)
            {
                Logger.LogError(e.Error.Message, e.Error);
                _config.IsFileDownloaded = false;
            }
            else
            {
                _config.IsFileDownloaded = false;
            }

            // Closing the window raises Closed, whose handler cancels the finished client, which
            // does nothing, and then disposes it.
            this.Close();
        }

        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100 and feeds both the bar and its text.
            progress.Value = e.ProgressPercentage;
            progressPercent.Text = string.Format("{0}%", e.ProgressPercentage);
            
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("cancel_Click");

            if (webClient != null)
            {
                // Cancelling does not close the window directly. The completion handler runs with
                // Cancelled set, writes false and then closes the window.
                webClient.CancelAsync();
            }
        }
    }
}
