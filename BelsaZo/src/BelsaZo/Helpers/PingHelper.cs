using System;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using BelsaZo.UIMessages;

namespace BelsaZo.Helpers
{
    /// <summary>
    /// While the settings window is open, reports every few seconds whether the network is up, on
    /// the window's token. StartPing again replaces the token.
    /// </summary>
    public class PingHelper
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        private object _token;

        public PingHelper()
        {
            _timer.Tick += (s, e) => Ping();
        }

        public void StartPing(object token)
        {
            _token = token;
            Ping();
            _timer.Start();
        }

        public void EndPing()
        {
            _timer.Stop();
        }

        private void Ping()
        {
            MessengerHelper.BroadcastMessage(new PingMessage { IsPingSucceed = NetworkInterface.GetIsNetworkAvailable() }, _token);
        }
    }
}
