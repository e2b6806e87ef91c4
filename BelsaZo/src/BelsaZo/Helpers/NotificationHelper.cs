using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelsaZo.Services.Interfaces;
using BelsaZo.Views;
using GalaSoft.MvvmLight.Ioc;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Services.Interface;

namespace BelsaZo.Helpers
{
    /// <summary>
    /// Tells the user about the service links in Config.RalbetecLinks: downloads not told yet
    /// (Config.RalbetecDictionary keeps the last download time told per link), and links that
    /// expired, once per link in an Outlook session. Runs on the add-in's dispatcher.
    /// </summary>
    public class NotificationHelper
    {
        private static readonly HashSet<int> _alertedLinks = new HashSet<int>();

        public static Task CheckForNotification()
        {
            Logger.LogInfo("CheckForNotification");
            var configService = SimpleIoc.Default.GetInstance<IConfigService>();
            var config = configService.GetConfig();

            var downloaded = config.RalbetecLinks.Where(t => t.LastDownloaded != null &&
                (!config.RalbetecDictionary.ContainsKey(t.Id) || config.RalbetecDictionary[t.Id] != t.LastDownloaded)).ToList();
            if (downloaded.Count > 0)
            {
                downloaded.ForEach(t => config.RalbetecDictionary[t.Id] = t.LastDownloaded);
                configService.SaveConfig();
                SimpleIoc.Default.GetInstance<IMessageBoxService>().ShowMessage("These shared files were downloaded:\n" +
                    string.Join("\n", downloaded.Select(t => $"{t.Name} ({t.LastDownloaded:g})")), "RalbeTec", MessageBoxType.Information);
            }

            // Expired as in the links list: the expiry date is before today.
            var expired = config.RalbetecLinks.Where(t => t.Expiry.HasValue && t.Expiry.Value.Date < DateTime.Now.Date && _alertedLinks.Add(t.Id)).ToList();
            if (expired.Count > 0)
            {
                var alert = new AlertView(expired);
                alert.ShowDialog();
                if (alert.ShowManageLinks)
                {
                    Globals.ThisAddIn.OpenSettingView(true, false);
                }
            }
            return Task.CompletedTask;
        }
    }
}
