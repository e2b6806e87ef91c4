/*
 * A service account with its login tokens, user, state flags and storage figures; the storage
 * setters raise change events through the inherited OnPropertyChanged, so bound views refresh.
 */
using Newtonsoft.Json;

namespace RalbeTec.Core.Model.Settings
{
    /// <summary>
    /// An account on the file-sharing web service.
    /// </summary>
    public class RalbeTecAccount : BaseAccount
    {
        private bool _isReAuthRequired;
        private long _quota;
        private long _usage;

        public RalbetecCredentials AccountCredentials { get; set; }
        public int AccountId { get; set; }
        public User User { get; set; }
        public bool IsSignedIn { get; set; }
        public bool IsActive { get; set; }
        public bool IsDisabled { get; set; }

        public bool IsReAuthRequired
        {
            get { return _isReAuthRequired; }
            set { _isReAuthRequired = value; OnPropertyChanged(nameof(IsReAuthRequired)); }
        }

        /// <summary>
        /// Bytes.
        /// </summary>
        public long Quota
        {
            get { return _quota; }
            // Also raises UsagePercent, because that value is computed from Quota and Usage and
            // has no setter of its own; Usage does the same.
            set { _quota = value; OnPropertyChanged(nameof(Quota)); OnPropertyChanged(nameof(UsagePercent)); }
        }

        /// <summary>
        /// Bytes.
        /// </summary>
        public long Usage
        {
            get { return _usage; }
            set { _usage = value; OnPropertyChanged(nameof(Usage)); OnPropertyChanged(nameof(UsagePercent)); }
        }

        [JsonIgnore]
        public double UsagePercent
        {
            // Example: Usage 250 and Quota 1000 give 25. A Quota of 0 or below gives 0 instead of
            // dividing. Not saved, because of JsonIgnore.
            get { return Quota > 0 ? (double)Usage / Quota * 100 : 0; }
        }
    }
}
