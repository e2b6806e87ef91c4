using RalbeTec.Core.Model.Settings;

namespace RalbeTec.Core.DTO
{
    /// <summary>
    /// An FTP host or recipient as the service stores it for the sync.
    /// </summary>
    public class FtpAccount
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public string Server { get; set; }
        public string Protocol { get; set; }
        /// <summary>
        /// Id of the host account; set only for recipients.
        /// </summary>
        public int? SenderAccountId { get; set; }

        public Ftp ToFtp()
        {
            return new Ftp() { Id = Id, Name = Title, Email = Email, Password = Password, Port = Port, Server = Server, Protocol = Protocol };
        }
    }
}
