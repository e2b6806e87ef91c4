/*
 * Lists the share links stored in the config (FTP links first, then Ralbetec links), filters them
 * by expiry state and by sent date, and runs the commands that act on the selected rows. The
 * displayed rows are UploadedFileInfoModel objects in Links, and each one mirrors an
 * UploadedFileInfo record in Config.FtpLinks (matched by Path) or Config.RalbetecLinks (matched by
 * Id). The commands call the FTP client service or the Ralbetec account service, then write the
 * result into both copies, save the config and refresh LinksViewSource so the filter runs again.
 * Two Messenger messages drive the class from outside: ExpiryDateMessage applies a bulk expiry
 * chosen in the expiry dialog, and UpdateSendlixMessage reloads the list. SetContext supplies the
 * context id used to address the Share and Remove broadcasts, and the recipient list that sharing
 * compares against and extends.
 */
using BelsaZo.Extensions;
using BelsaZo.Filters;
using BelsaZo.Helpers;
using BelsaZo.Models;
using BelsaZo.Services.Interfaces;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services;
using RalbeTec.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace ValmeMex.ViewModel.Settings
{
    public class LinksViewModel : ConfigModelBase
    {
        private readonly IFtpClientService _ftpClientService;
        private readonly IRalbeTecAccountService _ralbeTecClientService;
        private readonly IMessageBoxService _messageService;
        private readonly IShowViewService _linksExpiryViewService;
        /// <summary>
        /// Set by SetContext; passed to every ShareLinkMessage broadcast so that it reaches the
        /// matching context.
        /// </summary>
        private string _contextId;
        /// <summary>
        /// Owned by this instance: SetContext copies into it, and ExecuteShareCommand appends newly
        /// accepted recipients without duplicates.
        /// </summary>
        private List<string> _emails;
        private ExpiryStatus _expiryStatusFilter;
        private SentStatus _sentStatusFilter;
        private bool _isCustomRange;
        private DateTime? _from;
        private DateTime? _to;
        /// <summary>
        /// Set to true only at the end of ExecuteShareCommand; every other command resets it to
        /// false when it starts.
        /// </summary>
        private bool _showStatus;

        /// <summary>
        /// Filled by RefreshLinksCollection and shrunk by ExecuteRemoveCommand; the view reads it
        /// only through LinksViewSource, which applies LinksViewSource_Filter.
        /// </summary>
        public ObservableCollection<UploadedFileInfoModel> Links { get; set; }
        /// <summary>
        /// The setter calls LinksViewSource.View.Refresh(), so LinksViewSource must already exist
        /// whenever this property is assigned.
        /// </summary>
        public ExpiryStatus ExpiryStatusFilter
        {
            get => _expiryStatusFilter;
            set
            {
                _expiryStatusFilter = value;
                LinksViewSource.View.Refresh();
                RaisePropertyChanged(() => ExpiryStatusFilter);
            }
        }
        /// <summary>
        /// Choosing Custom turns on the custom range and clears both dates. CheckSentStatusFilter
        /// rejects every row in Custom mode until both From and To are set, so the list stays empty
        /// until the user enters a range and applies it.
        /// </summary>
        public SentStatus SentStatusFilter
        {
            get => _sentStatusFilter;
            set
            {
                _sentStatusFilter = value;
                if (_sentStatusFilter == SentStatus.Custom)
                {
                    IsCustomRange = true;
                    From = null;
                    To = null;
                }
                else
                {
                    IsCustomRange = false;
                }
                LinksViewSource.View.Refresh();
                RaisePropertyChanged(() => SentStatusFilter);
            }
        }
        public ICollectionView SourceCollection => LinksViewSource.View;
        public bool IsCustomRange
        {
            get => _isCustomRange;
            set
            {
                _isCustomRange = value;
                RaisePropertyChanged(() => IsCustomRange);
            }
        }
        /// <summary>
        /// Changing the date does not refilter the list; the filter runs again only when
        /// ApplyCommand executes. Update warns about a From later than To but keeps the value.
        /// </summary>
        public DateTime? From
        {
            get => _from;
            set
            {
                _from = value;
                Update();
                ApplyCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(() => From);
            }
        }
        /// <summary>
        /// Same flow as From: warn through Update, re-evaluate ApplyCommand, and leave the
        /// refiltering to Apply.
        /// </summary>
        public DateTime? To
        {
            get => _to;
            set
            {
                _to = value;
                Update();
                ApplyCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(() => To);
            }
        }
        public bool ShowStatus
        {
            get => _showStatus;
            set
            {
                _showStatus = value;
                RaisePropertyChanged(() => ShowStatus);
            }
        }
        public CollectionViewSource LinksViewSource { get; set; }


        /// <summary>
        /// Both collections and the view source are created before the Messenger registrations and
        /// before the filter is first assigned. A message handler or the ExpiryStatusFilter setter
        /// needs them, and would otherwise hit a null reference.
        /// </summary>
        public LinksViewModel(IFtpClientService clientService, IRalbeTecAccountService ralbetecService, IConfigService configService, IMessageBoxService messageService, IShowViewService linksExpiryViewService)
        {
            _ftpClientService = clientService;
            _ralbeTecClientService = ralbetecService;
            _messageService = messageService;
            _linksExpiryViewService = linksExpiryViewService;
            ConfigService = configService;
            Config = ConfigService.GetConfig();
            Links = new ObservableCollection<UploadedFileInfoModel>();
            _emails = new List<string>();
            LinksViewSource = new CollectionViewSource { Source = Links };
            LinksViewSource.Filter += LinksViewSource_Filter;
            EditExpiryCommand = new RelayCommand<object>(ExecuteEditExpiryCommand);
            RemoveExpiryCommand = new RelayCommand<object>(ExecuteRemoveExpiryCommand);
            ChangeLinkCommand = new RelayCommand<object>(ExecuteChangeLinkCommand);
            // ChangeLinks and LinksExpiry require more than one selected row and Remove and Share
            // require at least one. The per-row commands (edit, remove expiry, change link) have
            // no CanExecute and take their row as the parameter.
            ChangeLinksCommand = new RelayCommand(ExecuteChangeLinksCommand, CanExecuteOnMultipleSelect);
            LinksExpiryCommand = new RelayCommand(ExecuteLinksExpiryCommand, CanExecuteOnMultipleSelect);
            RemoveCommand = new RelayCommand(ExecuteRemoveCommand, CanExecute);
            ShareCommand = new RelayCommand(ExecuteShareCommand, CanExecute);
            ApplyCommand = new RelayCommand(ExecuteApplyCommand, CanExecuteApply);
            Messenger.Default.Register<ExpiryDateMessage>(this, OnExpiryDateMessageReceived);
            // Sent after a send or an upload, so the list shows the new links.
            Messenger.Default.Register<UpdateSendlixMessage>(this, t => RefreshLinksCollection());
            ExpiryStatusFilter = ExpiryStatus.All;
        }

        /// <summary>
        /// Closes the expiry dialog and then applies the chosen date to every selected row. A
        /// message without an Expiry only closes the dialog. The server is updated first in one
        /// bulk call; only if that call returns true are the config records and the rows changed
        /// and the config saved. A false result changes nothing and shows no message, and an
        /// exception is reported and logged. In every case the busy state is cleared at the end.
        /// </summary>
        private async void OnExpiryDateMessageReceived(ExpiryDateMessage obj)
        {
            Logger.LogInfo("OnExpiryDateMessageReceived");
            _linksExpiryViewService.CloseDialog();
            // Taken as a snapshot before the await, so selection changes during the server call do
            // not affect which rows get the new date.
            List<UploadedFileInfoModel> items = Links.Where(t => t.IsSelected).ToList();
            if (obj.Expiry.HasValue)
            {
                IsActive = true;
                ShowStatus = false;
                Message = "Updating links expiry";

                try
                {
                    // The ids of all selected rows are sent, whether they are FTP or Ralbetec
                    // rows.
                    if (await UpdateBulkExpiry(items, obj.Expiry))
                    {
                        DateTime? expiry = obj.Expiry;
                        foreach (var item in items)
                        {
                            UploadedFileInfo uploadedFileInfo = null;
                            if (item.Host == HostType.FTP)
                            {
                                // FTP entries are matched by path and Ralbetec entries by id, the same
                                // keys used elsewhere in this class.
                                uploadedFileInfo = Config.FtpLinks.Where(t => t.Path == item.Path).FirstOrDefault();
                            }
                            else if (item.Host == HostType.RalbeTec)
                            {
                                uploadedFileInfo = Config.RalbetecLinks.Where(t => t.Id == item.Id).FirstOrDefault();
                            }
                            if (!expiry.HasValue)
                            {
                                uploadedFileInfo.Expiry = null;
                                item.Expiry = null;
                            }
                            else
                            {
                                uploadedFileInfo.Expiry = expiry;
                                item.Expiry = expiry;
                            }
                            // Cleared after an expiry change, just as UpdateExpiry does for a
                            // single row.
                            uploadedFileInfo.IsPathChanged = false;
                        }

                        ConfigService.SaveConfig();
                        LinksViewSource.View.Refresh();
                        Message = "";
                        IsActive = false;
                        _messageService.ShowMessage("Links expiry updated successfully!", "Ralbetec", MessageBoxType.Information);
                    }
                }
                catch (Exception ex)
                {
                    _messageService.ShowMessage("ERROR in updating links expiry: " + ex.Message, "Ralbetec", MessageBoxType.Error);
                    Logger.LogError("Update links expiry FAILED", ex);
                }
                Message = "";
                IsActive = false;
            }
        }
        /// <summary>
        /// Copies the emails into the existing list instead of keeping the caller's reference, so
        /// the appends in ExecuteShareCommand do not change the caller's list. A null emails list
        /// makes AddRange throw.
        /// </summary>
        internal void SetContext(string contextId, List<string> emails)
        {
            _contextId = contextId;
            _emails.Clear();   
            _emails.AddRange(emails);
        }
        /// <summary>
        /// FTP links are listed before Ralbetec links. Each model gets SelectionChangeHandler so
        /// that selection changes re-evaluate the command states.
        /// </summary>
        internal void RefreshLinksCollection()
        {
            // Rebuilds the list from Config only and does not contact any server.
            // SelectionChangeHandler is passed to the conversion so that each row can report
            // selection changes back to the commands.
            ShowStatus = false;
            Links.Clear();
            List<UploadedFileInfoModel> ftpItems = Config.FtpLinks.ToUploadFileInfoModelCollection(SelectionChangeHandler);
            List<UploadedFileInfoModel> ralbetecItems = Config.RalbetecLinks.ToUploadFileInfoModelCollection(SelectionChangeHandler);
            foreach (UploadedFileInfoModel item in ftpItems)
            {
                Links.Add(item);
            }
            foreach (UploadedFileInfoModel item in ralbetecItems)
            {
                Links.Add(item);
            }
        }

        /// <summary>
        /// FilterEventArgs.Accepted starts as true, and each branch either rejects the row or hands
        /// it to CheckSentStatusFilter. Expiry comparisons use whole dates, so a link that expires
        /// today is neither Expired nor NotExpired. For example, with today the 10th, an expiry on
        /// the 10th gives Compare 0 and is rejected by both filters, while it is accepted by
        /// ExpirySet.
        /// </summary>
        private void LinksViewSource_Filter(object sender, FilterEventArgs e)
        {
            UploadedFileInfoModel model = e.Item as UploadedFileInfoModel;
            // Expired needs an expiry date strictly before today; a row with no expiry is
            // rejected.
            if (ExpiryStatusFilter == ExpiryStatus.Expired)
            {
                if (!model.Expiry.HasValue)
                {
                    e.Accepted = false;
                    return;
                }
                if (DateTime.Compare(model.Expiry.Value.Date, DateTime.Now.Date) < 0)
                {
                    CheckSentStatusFilter(e, model);
                }
                else
                {
                    e.Accepted = false;
                }  
            }
            else if (ExpiryStatusFilter == ExpiryStatus.NotExpired)
            {
                if (!model.Expiry.HasValue)
                {
                    e.Accepted = false;
                    return;
                }
                if (DateTime.Compare(model.Expiry.Value.Date, DateTime.Now.Date) > 0)
                {
                    CheckSentStatusFilter(e, model);
                }
                else
                {
                    e.Accepted = false;
                }
            }
            else if (ExpiryStatusFilter == ExpiryStatus.ExpirySet)
            {
                if (!model.Expiry.HasValue)
                {
                    e.Accepted = false;
                    return;
                }
                CheckSentStatusFilter(e, model);
            }
            else if (ExpiryStatusFilter == ExpiryStatus.NoExpirySet)
            {
                if (model.Expiry.HasValue)
                {
                    e.Accepted = false;
                    return;
                }
                CheckSentStatusFilter(e, model);
            }
            else
            {
                CheckSentStatusFilter(e, model);
            }
        }

        /// <summary>
        /// Checks the EmailSent date against the selected window. The window is inclusive at both
        /// ends and always ends today, so a sent date in the future is rejected. The default case
        /// leaves Accepted unchanged, which means accepted unless the caller has already rejected
        /// the row.
        /// </summary>
        private void CheckSentStatusFilter(FilterEventArgs e, UploadedFileInfoModel model)
        {
            switch (SentStatusFilter)
            {
                // For example, with today on 31 March the window for Last30Days runs from 1 March
                // to 31 March inclusive.
                case SentStatus.Last30Days:
                    if (model.EmailSent.Date <= DateTime.Now.Date && model.EmailSent.Date >= DateTime.Now.AddDays(-30).Date)
                        e.Accepted = true;
                    else
                        e.Accepted = false;
                    break;
                // AddMonths clamps to the last day of the month. On 31 May this window therefore
                // starts on 28 February in a non-leap year.
                case SentStatus.Last3Months:
                    if (model.EmailSent.Date <= DateTime.Now.Date && model.EmailSent.Date >= DateTime.Now.AddMonths(-3).Date)
                        e.Accepted = true;
                    else
                        e.Accepted = false;
                    break;
                case SentStatus.Last6Months:
                    if (model.EmailSent.Date <= DateTime.Now.Date && model.EmailSent.Date >= DateTime.Now.AddMonths(-6).Date)
                        e.Accepted = true;
                    else
                        e.Accepted = false;
                    break;
                // Both custom bounds are inclusive dates. If From is later than To, no row can
                // match.
                case SentStatus.Custom:
                    if (To != null && From != null)
                    {
                        if (model.EmailSent.Date <= To.Value.Date && model.EmailSent.Date >= From.Value.Date)
                            e.Accepted = true;
                        else
                            e.Accepted = false;
                    }
                    else
                        e.Accepted = false;
                    break;
                default:
                    break;
            }
        }

        #region EditExpiryCommand
        public RelayCommand<object> EditExpiryCommand { get; private set; }
        /// <summary>
        /// Only switches the row into edit mode. Nothing is sent to a server and the config is not
        /// changed here.
        /// </summary>
        public void ExecuteEditExpiryCommand(object fileInfo)
        {
            ShowStatus = false;
            var model = fileInfo as UploadedFileInfoModel;
            model.IsInEditMode = true;
        }
        #endregion

        public RelayCommand<object> RemoveExpiryCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation, then calls UpdateExpiry with a null date and clearExpiry true.
        /// That flag selects the "Removing" and "removed" message texts, and the null date clears
        /// the expiry locally and, for Ralbetec rows, on the server.
        /// </summary>
        public async void ExecuteRemoveExpiryCommand(object fileInfo)
        {
            ShowStatus = false;
            var model = fileInfo as UploadedFileInfoModel;
            var result = _messageService.ShowMessage("Are you sure you want to delete the expiry Date/Time?", "RalbeTec", MessageBoxType.Question);
            if (result.HasValue && result.Value)
            {           
                await UpdateExpiry(model, null, true);
            }
        }

        #region ChangeLinkCommand

        public RelayCommand<object> ChangeLinkCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation only when the row has been changed before, and shows the last
        /// change time in the question. The busy state covers the whole ChangeLink call.
        /// </summary>
        public async void ExecuteChangeLinkCommand(object fileInfo)
        {
            ShowStatus = false;
            var model = fileInfo as UploadedFileInfoModel;
            if (model.LastUpdated.HasValue)
            {
                var result = _messageService.ShowMessage("Last Updated: " + model.LastUpdated.Value.ToString("MM/dd/yyyy hh:mm tt") + ".  Are you sure you want to Change the link?", "Ralbetec", MessageBoxType.Question);
                // Only an explicit No stops the change; a null result from the message box lets it
                // proceed.
                if (result.HasValue && !result.Value)
                {
                    return;
                }
            }

            IsActive = true;
            Message = "Changing link...";
            await ChangeLink(model);
            Message = "";

            IsActive = false;
        }
        #endregion

        #region ChangeLinksCommand

        public RelayCommand ChangeLinksCommand { get; private set; }
        /// <summary>
        /// Ralbetec links are changed together in one server call. Each FTP link is then moved on
        /// its own, because each move needs its own connection.
        /// </summary>
        public async void ExecuteChangeLinksCommand()
        {
            Logger.LogInfo("ExecuteChangeLinksCommand");
            IsActive = true;
            Message = "Updating links...";
            ShowStatus = false;
            int counter = 1;
            // Selection is read once, before the awaits, so the rows worked on are fixed even if
            // the user changes the selection while the command runs.
            List<UploadedFileInfoModel> items = Links.Where(t => t.IsSelected).ToList();
            Logger.LogInfo("Changing links....");
            var ralbetecItems = items.Where(t => t.Host == HostType.RalbeTec).ToList();
            try
            {
                // Called even when no Ralbetec row is selected, in which case the service gets an
                // empty id list. Each returned entry is matched back by Id to both the stored
                // record and the row.
                var ralbeTecLinks = await ChangeLinks(ralbetecItems);
                if (ralbeTecLinks.Count > 0)
                {
                    // One timestamp is shared by every link changed in this call.
                    DateTime now = DateTime.Now;
                    foreach (var info in ralbeTecLinks)
                    {
                        var storedLink = Config.RalbetecLinks.Where(t => t.Id == info.Id).FirstOrDefault();
                        if (storedLink != null)
                        {
                            storedLink.Path = info.Path;
                            storedLink.Hash = info.Hash;
                            storedLink.LastUpdated = now;
                            storedLink.IsPathChanged = true;
                        }

                        var link = Links.Where(t => t.Id == info.Id).FirstOrDefault();
                        if (link != null)
                        {
                            link.Path = info.Path;
                            link.Hash = info.Hash;
                            link.LastUpdated = now;
                        }
                    }
                }

                // Ralbetec items are removed from the list here, so the progress counter below counts
                // FTP items only. For example, with two Ralbetec and three FTP items selected, it
                // shows 1/3 to 3/3.
                items.RemoveAll(t => t.Host == HostType.RalbeTec);

                foreach (UploadedFileInfoModel item in items)
                {
                    Logger.LogInfo("Changing link: " + item.Path);
                    Message = $"Changing links...: ({counter}/{items.Count})";
                    // isBulkUpdate suppresses the per-link success message. ChangeLink catches its
                    // own FTP errors and reports them, so one failed move does not stop the loop.
                    await ChangeLink(item, true);
                    Logger.LogInfo("Link changed to: " + item.Path);
                    counter++;
                }
                Message = "";
                IsActive = false;
                _messageService.ShowMessage("Links changed successfully!", "Ralbetec", MessageBoxType.Information);
            }
            catch (Exception ex)
            {
                Message = "";
                IsActive = false;
                _messageService.ShowMessage("ERROR in changing links: " + ex.Message, "Ralbetec", MessageBoxType.Error);
                Logger.LogError("Change links FAILED", ex);
            }
        }
        #endregion

        #region ShareCommand
        public RelayCommand RemoveCommand { get; private set; }
        /// <summary>
        /// Enabled when at least one row is selected. A null or empty Links returns false.
        /// </summary>
        public bool CanExecute()
        {
            if (Links?.Count > 0)
            {
                return Links.Any(t => t.IsSelected);
            }
            return false;
        }
        /// <summary>
        /// Enabled only with two or more selected rows; a single row is handled by the per-row
        /// commands.
        /// </summary>
        public bool CanExecuteOnMultipleSelect()
        {
            if (Links?.Count > 0)
            {
                return (Links.Count(t => t.IsSelected)) > 1;
            }
            return false;
        }
        /// <summary>
        /// Deletes the selected FTP files one at a time, walking the list from last to first, and
        /// then deletes all selected Ralbetec links in one server call. Each deleted link is
        /// removed from Links and from Config. Afterwards a Remove message listing the deleted
        /// links is broadcast, and the config is saved if anything was removed.
        /// </summary>
        public async void ExecuteRemoveCommand()
        {
            ShowStatus = false;
            var items = Links.Where(t => t.IsSelected).ToList();
            var result = _messageService.ShowMessage("This will delete link(s) permanently from Ralbetec?", "RalbeTec", MessageBoxType.Question);
            if (result.HasValue && result.Value)
            {
                IsActive = true;
                Message = "Deleting links...";
                BaseAccount previousAccount = null;
                var connect = false;
                bool isConfigChanged = false;
                var ftpItems = items.Where(t => t.Host == HostType.FTP).ToList();
                var ralbetecItems = items.Where(t => t.Host == HostType.RalbeTec).ToList();
                // The FTP connection is reused while consecutive items share an account, judged by
                // Equals. For example, accounts A, A, B in that order connect twice: once for A
                // and once for B.
                for (var i = ftpItems.Count - 1; i >= 0; i--)
                {
                    var item = ftpItems[i];
                    try
                    {
                        //Ftp
                        if (previousAccount == null)
                        {
                            previousAccount = item.Account;
                            connect = await _ftpClientService.ConnectAsync(item.Account);
                        }

                        if (previousAccount != null && !previousAccount.Equals(item.Account))
                        {
                            previousAccount = item.Account;
                            connect = await _ftpClientService.ConnectAsync(item.Account);
                        }

                        // After a failed connect, later items with the same account do not retry,
                        // because previousAccount is unchanged and connect stays false. Each of
                        // those items shows its own error and is skipped.
                        if (!connect)
                        {
                            Logger.LogError("FAILED to connect to server: " + item.Account.Server, new Exception("FAILED to connect to server"));
                            _messageService.ShowMessage("FAILED to connect to server: " + item.Account.Server, "Ralbetec", MessageBoxType.Error);
                            continue;
                        }

                        var res = false;
                        if (item.Host == HostType.FTP)
                        {
                            res = await _ftpClientService.DeleteFileAsync(item.Path);
                        }

                        // A false result from DeleteFileAsync leaves the row and the config record
                        // in place and only logs.
                        if (res)
                        {
                            var link = Links.Where(t => t.Path == item.Path).FirstOrDefault();
                            if (link != null)
                            {
                                Links.Remove(item);
                                var info = Config.FtpLinks.Where(t => t.Path == item.Path).FirstOrDefault();
                                if (info != null)
                                {
                                    Config.FtpLinks.Remove(info);
                                    isConfigChanged = true;
                                }
                            }

                            Logger.LogInfo("link deleted: " + item.ShareInfo.Text);
                            continue;
                        }
                        Logger.LogInfo("link not deleted: " + item.ShareInfo.Text);
                    }
                    catch (Exception ex)
                    {
                        IsActive = false;
                        _messageService.ShowMessage("ERORR in deleting link: " + item.Name, "Ralbetec", MessageBoxType.Error);
                        Logger.LogError("ERORR in deleting link: " + item.Name, ex);
                    }
                }
                // Ralbetec
                if (ralbetecItems.Count > 0)
                {
                    try
                    {                
                        var ids = ralbetecItems.Select(t => t.Id).ToList();
                        // Ralbetec links are deleted in one call. On success every id is removed
                        // from the list, from RalbetecLinks and from RalbetecDictionary.
                        var isDeleted = await _ralbeTecClientService.DeleteLinksAsync(ids, Config.RalbeTecAccount.AccountCredentials);
                        if (isDeleted)
                        {
                            isConfigChanged = true;
                            foreach (var id in ids)
                            {
                                var link = Links.Where(t => t.Id == id).FirstOrDefault();
                                if (link != null)
                                {
                                    Links.Remove(link);                                   
                                }
                                var info = Config.RalbetecLinks.Where(t => t.Id == id).FirstOrDefault();
                                if (info != null)
                                {
                                    Config.RalbetecLinks.Remove(info);
                                }

                                if (Config.RalbetecDictionary.ContainsKey(id))                             
                                {
                                    Config.RalbetecDictionary.Remove(id);
                                }
                            }
                        }
                        else
                        {
                            IsActive = false;
                            _messageService.ShowMessage("FAILED to connect to server: " + ralbetecItems[0].Account.Server, "Ralbetec", MessageBoxType.Error);
                            Logger.LogError("FAILED to connect to server: " + ralbetecItems[0].Account.Server, new Exception("FAILED to connect to server"));
                        }
                    }
                    catch (Exception ex)
                    {
                        IsActive = false;
                        _messageService.ShowMessage("ERORR in deleting links", "Ralbetec", MessageBoxType.Error);
                        Logger.LogError("ERORR in deleting links", ex);
                    }
                }

                // The Remove broadcast carries only the selected items that were deleted, i.e. are
                // no longer listed.
                MessengerHelper.BroadcastMessage(new ShareLinkMessage()
                {
                    Links = items.Where(t => !Links.Contains(t)).Select(t => t.ToUploadedFileInfo()).ToList(),
                    Action = ShareLinkAction.Remove
                }, _contextId);
                // The config is saved only when isConfigChanged is set, i.e. a link was deleted.
                if (isConfigChanged)
                {
                    ConfigService.SaveConfig();
                }
            }
            // Reached whether the user confirmed or declined, so the busy state is always cleared.
            IsActive = false;
            Message = "";
        }

        public RelayCommand ShareCommand { get; private set; }
        /// <summary>
        /// Fetches fresh data for the selected links from Ralbetec and updates the stored Ralbetec
        /// records with it. It then broadcasts an Add message with the links and, when the user
        /// agrees, marks the message so that the recipients can be reused. A failed fetch is only
        /// logged, and the links are then built from the local rows.
        /// </summary>
        public async void ExecuteShareCommand()
        {
            ShowStatus = false;
            IsActive = true;
            Message = "Sharing links...";
            List<UploadedFileInfoModel> items = Links.Where(t => t.IsSelected).ToList();
            List<UploadedFileInfo> updatedLinks = null;
            try
            {
                Logger.LogInfo("Updating selected links from server");
                updatedLinks = await GetUpdatedLinks(items);
            }
            catch (Exception ex)
            {

                Logger.LogError(ex.Message, ex);
            }
            IsActive = false;
            Message = "";

            // Each fetched record replaces the stored record with the same Id, but keeps the
            // stored record's Account. Fetched ids with no stored record are ignored here but are
            // still shared.
            foreach (var item in updatedLinks ?? new List<UploadedFileInfo>())
            {
                var info = Config.RalbetecLinks.Where(t => t.Id == item.Id).FirstOrDefault();
                if (info != null)
                {
                    item.Account = info.Account;
                    Config.RalbetecLinks.Remove(info);
                    Config.RalbetecLinks.Add(item);
                }
            }
            ShareLinkMessage msg = new ShareLinkMessage()
            {
                Links = updatedLinks?.Count > 0 ? updatedLinks.Concat(items.Where(t => t.Host != HostType.RalbeTec).ToList().ToLinks()).ToList() : items.ToLinks(),               
                Action = ShareLinkAction.Add
            };

            // Asks only when the helper reports that the recipients are not already present. On
            // Yes, each selected row's emails are merged into _emails, skipping any already there.
            if (!Utilities.IsRecipientAlreadyExistInMailItem(items, _emails))
            {
                var result = _messageService.ShowMessage("Do you wish to use the same recipient(s)?", "RalbeTec", MessageBoxType.Question);
                if (result.HasValue && result.Value)
                {
                    msg.CanUseRecipients = true;
                    foreach (UploadedFileInfoModel info in items)
                    {
                        foreach (var email in info.Emails)
                        {
                            if (!_emails.Contains(email))
                                _emails.Add(email);
                        }
                    }

                }
            }

            MessengerHelper.BroadcastMessage(msg, _contextId);
            ShowStatus = true;
        }

        /// <summary>
        /// The ids of all selected rows are sent, FTP rows included, in a single call.
        /// </summary>
        private async Task<List<UploadedFileInfo>> GetUpdatedLinks(List<UploadedFileInfoModel> items)
        {
            return await _ralbeTecClientService.GetMultipleLinksAsync(items.Select(t=>t.Id).ToList(), Config.RalbeTecAccount.AccountCredentials);
        }
        #endregion

        #region LinksExpiryCommand
        public RelayCommand LinksExpiryCommand { get; private set; }

        /// <summary>
        /// Only opens the dialog. The chosen date comes back as an ExpiryDateMessage handled by
        /// OnExpiryDateMessageReceived, which also closes the dialog.
        /// </summary>
        public void ExecuteLinksExpiryCommand()
        {
            Logger.LogInfo("ExecuteSelectExpiryCommand");
            ShowStatus = false;
            _linksExpiryViewService.ShowDialog();
        }
        #endregion

        #region ApplyCommand
        public RelayCommand ApplyCommand { get; private set; }
        /// <summary>
        /// Requires both dates. A From later than To does not disable Apply; it only triggers the
        /// warning in Update.
        /// </summary>
        public bool CanExecuteApply()
        {
            if (From != null && To != null)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Re-runs the filter so that the current From and To take effect in Custom mode.
        /// </summary>
        public void ExecuteApplyCommand()
        {
            ShowStatus = false;
            LinksViewSource.View.Refresh();
        }
        /// <summary>
        /// Only warns. Both dates are kept as entered, and filtering with From later than To then
        /// matches no rows.
        /// </summary>
        private void Update()
        {
            if (From != null && To != null)
            {
                if (From > To)
                {
                    _messageService.ShowMessage("You cannot have a From date later than a To date", "Ralbetec", MessageBoxType.Error);
                }
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Attached to each row by RefreshLinksCollection. It re-evaluates the four commands whose
        /// CanExecute depends on how many rows are selected.
        /// </summary>
        private void SelectionChangeHandler(object sender, EventArgs e)
        {
            RemoveCommand.RaiseCanExecuteChanged();
            ShareCommand.RaiseCanExecuteChanged();
            ChangeLinksCommand.RaiseCanExecuteChanged();
            LinksExpiryCommand.RaiseCanExecuteChanged();
        }     

        /// <summary>
        /// Sends the ids of all given rows in one call. Exceptions are not caught here;
        /// OnExpiryDateMessageReceived catches them.
        /// </summary>
        internal async Task<bool> UpdateBulkExpiry(List<UploadedFileInfoModel> infos, DateTime? newExpiry)
        {
            Logger.LogInfo("UpdateBulkUpdateExpiry");
            return await _ralbeTecClientService.UpdateBulkExpiryAsync(infos.Select(t=>t.Id).ToList(), newExpiry, Config.RalbeTecAccount.AccountCredentials);
        }

        /// <summary>
        /// FTP links have no server-side expiry, so only the local record changes for them. For
        /// Ralbetec links the server is updated first, and the method returns without local changes
        /// if that call fails.
        /// </summary>
        internal async Task UpdateExpiry(UploadedFileInfoModel info, DateTime? newExpiry, bool clearExpiry = false)
        {
            Logger.LogInfo("UpdateExpiry");
            UploadedFileInfo uploadedFileInfo;
            if (info.Host == HostType.FTP)
            {
                uploadedFileInfo = Config.FtpLinks.Where(t => t.Path == info.Path).FirstOrDefault();
            }
            else
            {
                uploadedFileInfo = Config.RalbetecLinks.Where(t => t.Id == info.Id).FirstOrDefault();
            }
           
            // If no stored record matches, nothing changes and no message is shown.
            if (uploadedFileInfo != null)
            {
                if (uploadedFileInfo.Host == HostType.RalbeTec)
                {
                    IsActive = true;
                    if (clearExpiry)
                    {
                        Message = "Removing expiry";
                    }
                    else
                    {
                        Message = "Updating expiry";
                    }

                    // The server error, if any, was already shown inside UpdateExpiryAsync, so a
                    // false result simply returns here and leaves both copies unchanged.
                    bool updated = await UpdateExpiryAsync(info, newExpiry, uploadedFileInfo);
                    Message = "";
                    IsActive = false;
                    if (!updated)
                    {
                        return;
                    }
                }
                if (!newExpiry.HasValue)
                {
                    uploadedFileInfo.Expiry = null;
                    info.Expiry = null;
                }
                else
                {
                    uploadedFileInfo.Expiry = newExpiry;
                    info.Expiry = newExpiry;
                }

                if (clearExpiry)
                {
                    _messageService.ShowMessage("Expiry removed successfully!", "Ralbetec", MessageBoxType.Information);
                }
                else
                {
                    _messageService.ShowMessage("Expiry updated successfully!", "Ralbetec", MessageBoxType.Information);
                }
                // The change is saved and the view is refreshed, so the expiry filters apply to
                // the new date straight away.
                uploadedFileInfo.IsPathChanged = false;                
                ConfigService.SaveConfig();
                LinksViewSource.View.Refresh();
            }
        }

        /// <summary>
        /// Uses the Id and TransferId of the stored record. An exception is shown, logged and
        /// turned into false, so the caller never sees it.
        /// </summary>
        private async Task<bool> UpdateExpiryAsync(UploadedFileInfoModel info, DateTime? newExpiry, UploadedFileInfo link)
        {
            Logger.LogInfo("UpdateExpiryAsync");
            try
            {
                if (newExpiry.HasValue)
                {
                    Logger.LogInfo($"Updating expiry of {link.TransferId} to {newExpiry.Value}");
                }
                return await _ralbeTecClientService.UpdateBulkExpiryAsync(new List<int>() { link.Id }, newExpiry, Config.RalbeTecAccount.AccountCredentials);
            }
            catch (Exception ex)
            {
                IsActive = false;
                _messageService.ShowMessage($"ERROR in updating expiry: {ex.Message} for File: {link.TransferId}", "Ralbetec", MessageBoxType.Error);
                Logger.LogError($"Change link FAILED, Transfer Id: {link.TransferId}", ex);
                return false;
            }
        }

        /// <summary>
        /// One server call for all the given ids; the result is matched back by Id in
        /// ExecuteChangeLinksCommand.
        /// </summary>
        private async Task<List<UploadedFileInfo>> ChangeLinks(List<UploadedFileInfoModel> info)
        {
            Logger.LogInfo("ChangeLinks");
            return await _ralbeTecClientService.ChangeBulkLinksAsync(info.Select(t => t.Id).ToList(), Config.RalbeTecAccount.AccountCredentials);

        }

        /// <summary>
        /// For FTP it moves the file into a new folder, replacing the name of the immediate parent
        /// folder with a new GUID, so the old link no longer resolves. For Ralbetec it asks the
        /// server for a new path and hash. Errors are shown and logged here and are not rethrown.
        /// On success the stored record and the row get the new path and a timestamp, and the
        /// config is saved.
        /// </summary>
        private async Task ChangeLink(UploadedFileInfoModel info, bool isBulkUpdate = false)
        {
            if (info.Host == HostType.FTP)
            {
                string oldPath = info.Path;
                // Example: for "/files/abc123/report.pdf" the parent name is "abc123". LastIndexOf
                // finds "/abc123/" at 6, so dirIndex is 7, and the new path becomes
                // "/files/<guid>/report.pdf". LastIndexOf makes sure that the nearest parent is
                // replaced even if an outer folder has the same name.
                string dirToSwap = Directory.GetParent(info.Path).Name;
                int dirIndex = info.Path.LastIndexOf("/" + dirToSwap + "/", StringComparison.Ordinal) + 1;
                string newPath = info.Path.Remove(dirIndex, dirToSwap.Length).Insert(dirIndex, Guid.NewGuid().ToString());
                // Path.GetDirectoryName returns backslashes on Windows, so both directories are
                // turned back into FTP-style forward slashes, for example "/files/abc123" and
                // "/files/<guid>".
                string sourceDirectory = Path.GetDirectoryName(oldPath);
                sourceDirectory = sourceDirectory.Replace("\\", "/");
                string destinationDirectory = Path.GetDirectoryName(newPath);
                destinationDirectory = destinationDirectory.Replace("\\", "/");
                try
                {
                    var connected = await _ftpClientService.ConnectAsync(info.Account);
                    if (connected)
                    {
                        await _ftpClientService.MoveDirectoryAsync(oldPath, newPath, sourceDirectory, destinationDirectory);
                        var dateTime = DateTime.Now;
                        // The stored record is looked up by the old path, so this must run before
                        // info.Path is overwritten below.
                        var ftpItem = Config.FtpLinks.Where(t => t.Path == info.Path).FirstOrDefault();
                        if (ftpItem != null)
                        {
                            ftpItem.Path = newPath;
                            ftpItem.LastUpdated = dateTime;
                            ftpItem.IsPathChanged = true;
                            ConfigService.SaveConfig();
                        }
                        info.Path = newPath;
                        info.LastUpdated = dateTime;
                        if (!isBulkUpdate)
                        {
                            _messageService.ShowMessage("Link changed successfully!", "Ralbetec", MessageBoxType.Information);
                        }
                    }
                    else
                    {
                        IsActive = false;
                        _messageService.ShowMessage("FAILED to connect to ftp server: " + info.Account.Server, "Ralbetec", MessageBoxType.Error);
                        Logger.LogError("FAILED to connect to ftp server: " + info.Account.Server, new Exception("FAILED to connect to ftp server"));
                    }
                }
                catch (Exception ex)
                {
                    IsActive = false;
                    _messageService.ShowMessage("ERROR in changing link: " + ex.Message, "Ralbetec", MessageBoxType.Error);
                    Logger.LogError("Change link FAILED", ex);
                }
            }
            else if (info.Host == HostType.RalbeTec)
            {
                try
                {
                    // The single id goes through the bulk endpoint, and only the first entry of
                    // the result is used, for both the stored record and the row.
                    var result = await _ralbeTecClientService.ChangeBulkLinksAsync(new List<int>() { info.Id }, Config.RalbeTecAccount.AccountCredentials);
                    var time = DateTime.Now;
                    var ralbetecItem = Config.RalbetecLinks.Where(t => t.Id == info.Id).FirstOrDefault();
                    if (ralbetecItem != null)
                    {
                        ralbetecItem.Path = result[0].Path;
                        ralbetecItem.Hash = result[0].Hash;
                        ralbetecItem.LastUpdated = time;
                        ralbetecItem.IsPathChanged = true;
                        ConfigService.SaveConfig();
                    }

                    info.Path = result[0].Path;
                    info.Hash = result[0].Hash;
                    info.LastUpdated = time;
                    IsActive = false;
                    if (!isBulkUpdate)
                    {
                        _messageService.ShowMessage("Link changed successfully!", "Ralbetec", MessageBoxType.Information);
                    }
                }
                catch (Exception ex)
                {
                    IsActive = false;
                    _messageService.ShowMessage("ERROR in changing link: " + ex.Message, "Ralbetec", MessageBoxType.Error);
                    Logger.LogError("Change link FAILED", ex);
                }
            }
        }
        #endregion
    }
}
