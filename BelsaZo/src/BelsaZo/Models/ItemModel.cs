/*
 * The base for entries in the server files tree. Name and Path tell the view when they change,
 * while IsFolder and Modified are plain values. The selection flag both notifies the view and
 * raises OnSelectionChanged, so the owner of a list can react to checks.
 */
using System;
using GalaSoft.MvvmLight;

namespace BelsaZo.Models
{
    /// <summary>
    /// A file or folder in the server files tree. Setting IsSelected always raises
    /// OnSelectionChanged, as UploadedFileInfoModel does.
    /// </summary>
    public abstract class ItemModel : ViewModelBase
    {
        private string _name;
        private string _path;
        private bool _isSelected;

        public event EventHandler OnSelectionChanged;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                RaisePropertyChanged(() => Path);
            }
        }

        public bool IsFolder { get; set; }
        public DateTime Modified { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The event fires on every assignment, even when the value does not change, so a
                // handler can run twice for one state.
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                OnSelectionChanged?.Invoke(this, new EventArgs());
            }
        }
    }
}
