using GalaSoft.MvvmLight.Messaging;

namespace BelsaZo.Helpers
{
    /// <summary>
    /// Sends through the default messenger on the add-in's dispatcher, since the receivers edit
    /// the compose window and the views; uploads send from a worker thread. A null token reaches
    /// only receivers registered without one, and a null message is sent as it is.
    /// </summary>
    public static class MessengerHelper
    {
        public static void BroadcastMessage<T>(T message, object token = null)
        {
            var dispatcher = Globals.ThisAddIn?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                Messenger.Default.Send(message, token);
            }
            else
            {
                dispatcher.Invoke(() => Messenger.Default.Send(message, token));
            }
        }
    }
}
