using System.Collections.ObjectModel;

namespace BelsaZo.Models
{
    public class FolderModel : ItemModel
    {
        private bool _isExpanded;

        public ObservableCollection<ItemModel> Files { get; set; }

        /// <summary>
        /// Notifies, since the search filter expands and collapses folders.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }
    }
}
