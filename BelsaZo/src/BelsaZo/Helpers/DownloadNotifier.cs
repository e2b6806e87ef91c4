/*
 * Polls through a DispatcherTimer every five seconds for the time each still-valid RalbeTec-hosted
 * link in the config was last downloaded. Changed times are written onto the config entries, and
 * the config is saved once per pass if anything changed. After a save, the download notification
 * runs when NotifyOnDownload is on. Start and Stop only toggle the timer, which the constructor
 * creates and wires.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Services.Interface;

namespace BelsaZo.Helpers
{
    public class DownloadNotifier
    {
        private DispatcherTimer _timer;

        public DownloadNotifier()
        {
            Logger.LogInfo("Ctor: DownloadNotifier()");
            _timer = new DispatcherTimer();
            Logger.LogInfo("Setting notifier thread interval of 5sec.");
            _timer.Interval = TimeSpan.FromSeconds(5);
            _timer.Tick += OnTimerTick;
        }

        private async void OnTimerTick(object sender, EventArgs e)
        {
            // The handler is detached while the async pass runs, so later ticks cannot start an
            // overlapping pass. It is reattached after the pass ends, even when the pass failed.
            _timer.Tick -= OnTimerTick;
            try
            {
                await UpdateFilesLastDownloadDateTime();
            }
            catch (Exception exception)
            {
                Logger.LogError("Error in getting last download time",exception);
            }
            _timer.Tick += OnTimerTick;
        }

        private async Task UpdateFilesLastDownloadDateTime()
        {
            var configService = SimpleIoc.Default.GetInstance<IConfigService>();
            var config = configService.GetConfig();
            var ralbeTecClientService = SimpleIoc.Default.GetInstance<IRalbeTecAccountService>();
            bool isConfigChanged = false;
    
            foreach (var fileInfo in config.RalbetecLinks)
            {
                if (fileInfo.Host != HostType.RalbeTec) continue;
                // Links whose expiry date is before today are skipped. A link expiring today is
                // still checked, and a link with no expiry is always checked.
                if (fileInfo.Expiry != null && DateTime.Compare(fileInfo.Expiry.Value, DateTime.Now.Date) < 0) continue;

                try
                {
                    var dateTime = await ralbeTecClientService.GetDownloadedFileDateTimeAsync(fileInfo.Id, config.RalbeTecAccount.AccountCredentials);
                    if (dateTime != null)
                    {
                        if (fileInfo.LastDownloaded != dateTime)
                        {
                            Logger.LogInfo($"The file {fileInfo.Name} is downloaded at {dateTime}");

                            isConfigChanged = true;
                            // Each changed link waits ten seconds before its new time is stored,
                            // so a pass with three changes takes at least thirty seconds.
                            await Task.Delay(10000);
                            fileInfo.LastDownloaded = dateTime;
                        }
                    }
                           
                }
                catch (Exception exception)
                {
                    // A failure for one link is logged, and the loop moves on to the next link.
                    Logger.LogError("UpdateFilesLastDownloadDateTime FAILED", exception);
                }
            }
            if (isConfigChanged)
            {
                configService.SaveConfig();
                if (config.NotifyOnDownload)
                {
                    await NotificationHelper.CheckForNotification();
                }
            }
        }
        public void Start()
        {
            Logger.LogInfo("DownloadNotifier Start");
            _timer.Start();
        }

        public void Stop()
        {
            Logger.LogInfo("DownloadNotifier Stop");
            _timer.Stop();
        }



    }
}
