/*
 * A file in the server files tree. It adds an id, a hash, a size, a share path that notifies the
 * view, and an edit-mode flag to ItemModel, and converts itself into the CloudFile type the
 * services use.
 */
using RalbeTec.Core.DTO;

namespace BelsaZo.Models
{
    public class FileModel : ItemModel
    {
        private string _sharePath;
        private bool _isInEditMode;

        public int Id { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }

        public string SharePath
        {
            get => _sharePath;
            set
            {
                _sharePath = value;
                RaisePropertyChanged(() => SharePath);
            }
        }

        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                _isInEditMode = value;
                RaisePropertyChanged(() => IsInEditMode);
            }
        }

        /// <summary>
        /// A copy for the services, which never get the view model.
        /// </summary>
        public Item ToCloudFile()
        {
            // Name, Path and Modified come from ItemModel. IsFolder, IsInEditMode and IsSelected
            // are view state and are left out of the copy.
            return new CloudFile { Id = Id, Name = Name, Path = Path, SharePath = SharePath, Hash = Hash, Modified = Modified, Size = Size };
        }
    }
}
