/*
 * Describes one item picked for upload: its path, name, byte size and kind, plus the upload flags
 * and percent that views watch through PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace RalbeTec.Core.Model
{
    /// <summary>
    /// One local file or folder chosen for upload, with its upload state.
    /// </summary>
    public class UploadMetadata : INotifyPropertyChanged
    {
        private bool _isUploading;
        private bool _isUploadCompleted;
        private double _uploadProgress;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Path { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Bytes.
        /// </summary>
        public long Size { get; set; }
        public bool IsDirectory { get; set; }
        /// <summary>
        /// Computed from Path on each read. Path.GetExtension gives the dot and extension, so
        /// "a.txt" gives ".txt", a name with no extension gives "", and a null Path gives null.
        /// </summary>
        public string Ext => System.IO.Path.GetExtension(Path);
        public ShareInfo ShareInfo { get; set; }
        public string UploadPath { get; set; }
        /// <summary>
        /// Set to local time when the object is made; loading stored data can overwrite it.
        /// </summary>
        public DateTime Created { get; set; } = DateTime.Now;

        public bool IsUploading
        {
            get { return _isUploading; }
            set { _isUploading = value; OnPropertyChanged(nameof(IsUploading)); }
        }

        public bool IsUploadCompleted
        {
            get { return _isUploadCompleted; }
            set { _isUploadCompleted = value; OnPropertyChanged(nameof(IsUploadCompleted)); }
        }

        /// <summary>
        /// Percent, 0 to 100.
        /// </summary>
        public double UploadProgress
        {
            get { return _uploadProgress; }
            set { _uploadProgress = value; OnPropertyChanged(nameof(UploadProgress)); }
        }

        /// <summary>
        /// Only IsUploading, IsUploadCompleted and UploadProgress call this. Path, Name and the
        /// other plain properties raise nothing when changed.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
