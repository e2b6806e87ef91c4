/*
 * Three switches for the header, link list and footer of one insert position, each raising
 * PropertyChanged so bound views update.
 */
using System.ComponentModel;

namespace RalbeTec.Core.Model
{
    /// <summary>
    /// Which parts of the link block are written at one insert position.
    /// </summary>
    public class LinkOption : INotifyPropertyChanged
    {
        private bool _isHeader;
        private bool _isLinks;
        private bool _isFooter;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsHeader
        {
            get { return _isHeader; }
            // Raises PropertyChanged on every set, even when the value is unchanged; the same
            // holds for the two setters below.
            set { _isHeader = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsHeader))); }
        }

        public bool IsLinks
        {
            get { return _isLinks; }
            set { _isLinks = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLinks))); }
        }

        public bool IsFooter
        {
            get { return _isFooter; }
            set { _isFooter = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFooter))); }
        }
    }
}
