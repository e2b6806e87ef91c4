namespace BelsaZo.Helpers
{
    /// <summary>
    /// The background work of a signed-in session: the download notifier, which reads the last
    /// download time of every shared link. Created on the add-in's dispatcher thread at sign-in
    /// and stopped at sign-out; it can be started again after a stop.
    /// </summary>
    public class Scheduler
    {
        private readonly DownloadNotifier _notifier = new DownloadNotifier();

        public void Start()
        {
            _notifier.Start();
        }

        public void Stop()
        {
            _notifier.Stop();
        }
    }
}
