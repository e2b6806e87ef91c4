/*
 * Holds the display entries for a list of expired uploads. RefreshCollection empties Links and
 * refills the same List instance from the given UploadedFileInfo items.
 */
using BelsaZo.Extensions;
using BelsaZo.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Helpers;
using System.Collections.Generic;

namespace ValmeMex.ViewModel
{
    public class AlertViewModel : ConfigModelBase
    {
        public List<UploadedFileInfoModel> Links { get; set; }

        public AlertViewModel()
        {
            Links = new List<UploadedFileInfoModel>();
        }

        public void RefreshCollection(List<UploadedFileInfo> expiredLinks)
        {
            // Links is a plain List and no property change is raised here, so a bound view sees
            // the new items only if it reads the list again.
            Links.Clear();

            Links.AddRange(expiredLinks.ToUploadFileInfoModelCollection());
        }
    }
}
