using Newtonsoft.Json;
using System.ComponentModel;

namespace RalbeTec.Core.Model.Settings
{
    /// <summary>
    /// Common part of the FTP hosts, FTP recipients and file-sharing service accounts. Two
    /// accounts are equal when type, name, server and email match, so copies loaded from
    /// config.json match the accounts they were saved from.
    /// </summary>
    public class BaseAccount : INotifyPropertyChanged
    {
        private bool _isDefault;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The login or user name.
        /// </summary>
        public string Email { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }

        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; OnPropertyChanged(nameof(IsDefault)); }
        }

        [JsonIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override bool Equals(object obj)
        {
            var other = obj as BaseAccount;
            return other != null && other.GetType() == GetType() && other.Name == Name && other.Server == Server && other.Email == Email;
        }

        public override int GetHashCode()
        {
            return (GetType().Name + "|" + Name + "|" + Server + "|" + Email).GetHashCode();
        }
    }
}
