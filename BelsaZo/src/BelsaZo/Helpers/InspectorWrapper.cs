/*
 * Wraps one Outlook compose inspector and holds the shared-link and attachment state of its mail
 * item until the window closes. The constructor tags the item with a fresh context id and
 * registers MVVM Light messenger handlers under that token, so only messages from this window's
 * upload and settings views reach it; Inspector_Close undoes both and drops the wrapper from the
 * add-in. Share-link messages are merged into _links, and the whole list is rewritten into the
 * body at _linkPosition, with the link block's range markers kept between writes. At send time the
 * validation methods read _attachments and _links, and UpdateInspector stamps send details on the
 * links, syncs them with the account service and saves them to the config.
 */
using BelsaZo.Enums;
using BelsaZo.Extensions;
using BelsaZo.Models;
using BelsaZo.UIMessages;
using BelsaZo.ViewModel;
using BelsaZo.Views;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Interop.Outlook;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Services.Interface;
using ValmeMex.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace BelsaZo.Helpers
{
    public class InspectorWrapper
    {
        Inspector _inspector = null;
        /// <summary>
        /// Null means no upload window is open for this compose window, and the same holds for
        /// _settingsView. OnCloseMessageReceived resets them so the next Open call builds a new
        /// window.
        /// </summary>
        UploadFilesView _uploadView = null;
        SettingsView _settingsView = null;
        string _contextId = null;
        MailItem _mailItem;

        /// <summary>
        /// Passed by ref to AddLinks on every write, so whatever range bounds AddLinks stores here
        /// are handed back on the next write of the link block.
        /// </summary>
        object _endOfLinkRange;
        object _startOfLinkRange;

        /// <summary>
        /// Null until the first share-link message. Once it holds any link, later messages can no
        /// longer change _linkPosition.
        /// </summary>
        List<UploadedFileInfo> _links;
        /// <summary>
        /// Files attached through AttachmentMessage, kept so ValidateFileAttachmentRules can map an
        /// attachment's file name back to its full path.
        /// </summary>
        List<UploadMetadata> _attachments;
        LinkInsertPosition _linkPosition;

        /// <summary>
        /// Wraps one compose window for its whole life. The context id is stored on the mail item,
        /// so the send handler finds the wrapper, and scopes every message to this window.
        /// </summary>
        public InspectorWrapper(Inspector inspector)
        {
            _inspector = inspector;
            // The inspector must hold a MailItem. The cast gives null for any other item type, and
            // the next line then throws.
            _mailItem = inspector.CurrentItem as MailItem;
            _contextId = Guid.NewGuid().ToString();
            _mailItem.AddUserDefinedProperty(Constant.CONTEXT_ID, _contextId);
            RegisterMessages(_contextId);
            ((ItemEvents_10_Event)_mailItem).Close += MailItem_Close;
            ((InspectorEvents_10_Event)_inspector).Close += Inspector_Close;
        }

        internal string ContextId => _contextId;

        private void Inspector_Close()
        {
            // Handlers and both event subscriptions are removed before the wrapper leaves the
            // add-in's map, so no later message or close event reaches a wrapper that is no longer
            // tracked.
            UnregisterMessages();
            ((ItemEvents_10_Event)_mailItem).Close -= MailItem_Close;
            ((InspectorEvents_10_Event)_inspector).Close -= Inspector_Close;
            Globals.ThisAddIn.RemoveWrapper(_contextId);
        }

        /// <summary>
        /// Runs when the mail item closes. With no upload window open the close goes ahead;
        /// otherwise the upload view model decides whether its work may be cancelled.
        /// </summary>
        private void MailItem_Close(ref bool Cancel)
        {
            var context = this._uploadView?.DataContext as UploadFilesViewModel;
            if (context != null)
            {
                // True closes the upload window as if its Cancel command had run. False sets
                // Cancel to true, which keeps the compose window open, and brings the upload
                // window forward.
                if (context.InvokeCancellationAction())
                {
                    OnCloseMessageReceived(new WindowCloseMessage { InvokedBy = CloseCommand.InvokeByCancelCommand, Type = ViewType.Upload });
                }
                else
                {
                    Cancel = true;
                    _uploadView.Activate();

                }
            }
        }

        internal void OpenFileUploadView(List<UploadMetadata> attachments = null)
        {
            // Only one upload window exists per compose window; a second call just activates the
            // existing one.
            if (_uploadView == null)
            {
                _uploadView = new UploadFilesView(_contextId);

                var activeWindow = Globals.ThisAddIn.Application.ActiveWindow();
                OfficeWin32Window officeWin32Window = new OfficeWin32Window(activeWindow);

                // Setting the Outlook window handle as WPF owner keeps the upload window above the
                // compose window.
                var interop = new WindowInteropHelper(_uploadView);
                interop.Owner = officeWin32Window.Handle;

                // When the upload window closes, the Outlook window is brought back to the front.
                _uploadView.Closing += (s, e) =>
                {
                    officeWin32Window.BringToFront();
                };
                // The load message goes out under the context id before Show, so the view model
                // receives the attachments and the current link position.
                if (_links?.Count > 0)
                {
                    MessengerHelper.BroadcastMessage(new ViewLoadMessage() { Attachments = attachments, LinkPosition = _linkPosition, IsPositionLocked = false }, _contextId);
                }
                else
                {
                    MessengerHelper.BroadcastMessage(new ViewLoadMessage() { Attachments = attachments, LinkPosition = _linkPosition, IsPositionLocked = true }, _contextId);
                }

                _uploadView.Show();
            }
            else
            {
                _uploadView.Activate();
            }
        }
        /// <summary>
        /// Opens the settings window modally: ShowDialog blocks until it closes. A call made while
        /// a settings window is still referenced does nothing.
        /// </summary>
        internal void OpenSettingsView(bool showManagedLinks = false)
        {
            if (_settingsView == null)
            {
                List<string> addresses;
                // The normal view gets the current recipient addresses; the managed-links view
                // gets an empty list instead.
                if (!showManagedLinks)
                {
                    addresses = _mailItem.GetRecipientsAddress();
                    _settingsView = new SettingsView(_contextId, addresses, false);
                }
                else
                {
                    _settingsView = new SettingsView(_contextId, new List<string>(), showManagedLinks);
                }

                var activeWindow = Globals.ThisAddIn.Application.ActiveWindow();
                OfficeWin32Window officeWin32Window = new OfficeWin32Window(activeWindow);

                var interop = new WindowInteropHelper(_settingsView);
                interop.Owner = officeWin32Window.Handle;
                _settingsView.ShowDialog();
            }
        }

        private void RegisterMessages(string token)
        {
            // The context id, used as token, scopes each registration, so messages sent for
            // another compose window don't reach this one. UnregisterMessages must use the same
            // types, token and handlers.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<WindowCloseMessage>(this, token, OnCloseMessageReceived);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ShareLinkMessage>(this, token, OnShareLinkMessageReceived);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<AttachmentMessage>(this, token, OnAttachmentMessageReceived);

        }

        private void UnregisterMessages()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<WindowCloseMessage>(this, _contextId, OnCloseMessageReceived);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<ShareLinkMessage>(this, _contextId, OnShareLinkMessageReceived);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<AttachmentMessage>(this, _contextId, OnAttachmentMessageReceived);
        }

        private void OnAttachmentMessageReceived(AttachmentMessage obj)
        {
            // Each attachment is both recorded in _attachments and added to the mail item from its
            // Path; the list is created on the first item.
            foreach (var item in obj.Attachments)
            {
                if (_attachments == null)
                {
                    _attachments = new List<UploadMetadata>();
                }
                _attachments.Add(item);
                _mailItem.Attachments.Add(item.Path, Type.Missing, Type.Missing, Type.Missing);

            }
        }

        private void OnShareLinkMessageReceived(ShareLinkMessage obj)
        {
            Logger.LogInfo("OnShareLinkMessageReceived");

            // A minimized compose window is maximized before the body and recipients are changed.
            if (_inspector.WindowState == OlWindowState.olMinimized)
            {
                _inspector.WindowState = OlWindowState.olMaximized;
            }

            // Each address that Utilities.ReadRecipients returns for these links and the current
            // recipients is added to the mail item.
            if (obj.CanUseRecipients)
            {
                var addresses = _mailItem.GetRecipientsAddress();
                var newRecipients = Utilities.ReadRecipients(obj.Links, addresses);

                foreach (var item in newRecipients)
                {
                    _mailItem.Recipients.Add(item);
                }
            }
            // Once links are in the body, their block keeps its position.
            if (!(_links?.Count > 0))
            {
                _linkPosition = obj.LinkPosition;
            }
            // The body is rewritten only when the merge changed the list.
            if (UpdateLinksList(obj))
            {
                AddToCurrentEmail();
            }

        }


        /// <summary>
        /// Merges a message into _links and reports whether the body needs rewriting. The first
        /// message creates the list but fills it only for Add. A first Remove returns false and
        /// leaves an empty list, which still lets a later message set _linkPosition.
        /// </summary>
        private bool UpdateLinksList(ShareLinkMessage obj)
        {
            var outcome = false;
            if (this._links == null)
            {
                this._links = new List<UploadedFileInfo>();
                if (obj.Action == ShareLinkAction.Add)
                {
                    _links.AddRange(obj.Links);
                    outcome = true;
                }
                return outcome;
            }
            if (obj.Action == ShareLinkAction.Add)
            {
                foreach (var item in obj.Links)
                {
                    // An Add for a link already held replaces it and moves it to the end. Example:
                    // with [A (FTP, path p1), B], an Add of A2 with path p1 removes A and gives
                    // [B, A2]. Add returns true whenever the message has any link.
                    var link = GetLink(item);
                    if (link == null)
                    {
                        outcome = true;
                        _links.Add(item);
                    }
                    else
                    {
                        outcome = true;
                        _links.Remove(link);
                        _links.Add(item);
                    }
                }
            }
            else if (obj.Action == ShareLinkAction.Remove)
            {
                foreach (var item in obj.Links)
                {
                    // Remove returns true if at least one link matched.
                    var link = GetLink(item);
                    if (link != null)
                    {
                        outcome = true;
                        _links.Remove(link);

                    }
                }
            }

            return outcome;

        }
        private UploadedFileInfo GetLink(UploadedFileInfo item)
        {
            UploadedFileInfo ret = null;
            // The match key depends on the host: FTP links match by Path and RalbeTec links by
            // Hash. Any other host never matches, so Add always appends it and Remove never drops
            // it.
            if (item.Host == HostType.FTP)
            {
                ret = _links.Where(t => t.Path == item.Path).FirstOrDefault();
            }
            else if (item.Host == HostType.RalbeTec)
            {
                ret = _links.Where(t => t.Hash == item.Hash).FirstOrDefault();
            }
            return ret;
        }
        private void AddToCurrentEmail()
        {
            // Reads the inspector's current item rather than the stored _mailItem.
            var email = _inspector.CurrentItem as MailItem;
            if (email != null)
            {
                // Bottom is the default setting; the Top and Cursor positions each take their own
                // config setting.
                var config = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig();
                var option = config.Bottom;
                if (_linkPosition == LinkInsertPosition.Top)
                {
                    option = config.Top;
                }
                else if (_linkPosition == LinkInsertPosition.Cursor)
                {
                    option = config.Cursor;
                }

                // The whole list is written each time, not just the new links, together with the
                // range markers from the previous write.
                email.AddLinks(_links, ref _endOfLinkRange, ref _startOfLinkRange, _linkPosition, option);
            }
        }
        public void Test()
        {
            if (_attachments == null)
            {
                _attachments = new List<UploadMetadata>()
                {
                    new UploadMetadata()
                    {
                        Path = @"D:\UpProjects\OutlookAddin\Share File Plugin\Materials\Downloads\ship-Aventador_Orange1.jpg",
                        Name="ship-Aventador_Orange1.png",
                        Size = 1525

                    },
                    new UploadMetadata()
                    {
                        Path = @"D:\UpProjects\OutlookAddin\Share File Plugin\Materials\Downloads\ship-Aventador_Orange5-packlist.jpg",
                        Name ="ship-Aventador_Orange5-packlist.png",
                        Size = 1525

                    }
                };
                _mailItem.Attachments.Add(@"D:\UpProjects\OutlookAddin\Share File Plugin\Materials\Downloads\acme1234acme.pdf"
                                        , Type.Missing, Type.Missing, Type.Missing);
            }

            var message = new ShareLinkMessage
            {
                Links = _links?.ToList() ?? new List<UploadedFileInfo>(),
                LinkPosition = LinkInsertPosition.Bottom,

            };

            OnShareLinkMessageReceived(message);

        }

        internal Recipients GetCurrentRecipients()
        {
            // Returns the item's live Recipients collection.
            return _mailItem.Recipients;
        }

        internal void ResolveSelectedRecipients()
        {
            // Outlook resolves every recipient of the item against the address book.
            _mailItem.Recipients.ResolveAll();
        }

        internal List<RecipientInfo> GetItemRecipients()
        {
            return _mailItem.GetRecipientsDetail();
        }

        internal bool ValidateFileAttachmentRules(MailItem item)
        {
            Logger.LogInfo("ValidateFileAttachmentRules");
            // Collects one identifier per attachment and per link. Example: an attachment named
            // a.pdf that arrived through AttachmentMessage with Name a.pdf and Path C:\f\a.pdf
            // contributes C:\f\a.pdf, while an attachment added directly in Outlook contributes
            // only its file name.
            List<String> filePathsToValidate = new List<string>();
            if (item.Attachments.Count > 0)
            {
                // Attachments come from the item passed in, while _attachments and _links come
                // from this wrapper.
                foreach (Attachment attachment in item.Attachments)
                {
                    var featuredAttachment = _attachments?.FirstOrDefault(t => t.Name.Equals(attachment.FileName));
                    if (featuredAttachment != null)
                    {
                        filePathsToValidate.Add(featuredAttachment.Path);
                    }
                    else
                    {
                        filePathsToValidate.Add(attachment.FileName);
                    }
                }
            }
            if (this._links?.Count > 0)
            {
                foreach (var link in _links)
                {
                    // Links with no FilePath fall back to their Name.
                    if (!string.IsNullOrEmpty(link.FilePath))
                    {
                        filePathsToValidate.Add(link.FilePath);
                    }
                    else
                    {
                        filePathsToValidate.Add(link.Name);
                    }
                }
            }
            // With no attachments and no links, no validator is created and sending is allowed.
            if (filePathsToValidate.Count > 0)
            {
                var recipients = item.GetRecipientsDetail();
                FileAttachmentRuleValidator validator = new FileAttachmentRuleValidator();
                return validator.ValidateFileAttachmentRules(filePathsToValidate, recipients, FarViewAction.Send);
            }
            Logger.LogInfo("No rules validating. Return true");
            return true;
        }
        internal bool ValidateEmailSenderRules(MailItem item)
        {
            var recipients = item.GetRecipientsDetail();
            // Null when the item has no send account.
            var email = item.SendUsingAccount?.SmtpAddress;
            // Without recipients there is nothing to check, and the rule passes.
            if (recipients.Count > 0)
            {
                EmailSenderRuleValidator validator = new EmailSenderRuleValidator();
                return validator.ValidateEmailSenderRule(recipients, email);
            }
            Logger.LogInfo("No rules validating. Return true");
            return true;
        }

        void OnCloseMessageReceived(WindowCloseMessage obj)
        {
            Logger.LogInfo("OnCloseMessageReceived");
            // The body runs on the add-in's dispatcher thread, where the WPF windows have to be
            // touched.
            Globals.ThisAddIn.Dispatcher.Invoke(() =>
            {
                Window windowToClose = null;
                if (obj.Type == ViewType.Settings)
                {
                    windowToClose = _settingsView;
                }
                else
                {
                    windowToClose = _uploadView;
                }
                // Only a Cancel command closes the window here. For any other value the window is
                // treated as already closing, and only its reference is dropped.
                if (obj.InvokedBy == CloseCommand.InvokeByCancelCommand)
                {
                    windowToClose?.Close();
                }
                // Clearing the reference lets the next Open call create a fresh window.
                if (windowToClose is UploadFilesView)
                {
                    _uploadView = null;
                }
                else
                {
                    _settingsView = null;
                }
                windowToClose = null;
            });

        }

        internal async Task UpdateInspector(MailItem item)
        {
            Logger.LogInfo("UpdateInspector");

            var addresses = item.GetRecipientsAddress();
            var now = DateTime.Now;
            var sender = "";
            // Uses the item's SenderEmailAddress when it contains @. Otherwise it takes the send
            // account's SmtpAddress, and the sender stays empty when there is neither.
            if (!string.IsNullOrWhiteSpace(item.SenderEmailAddress) &&
                item.SenderEmailAddress.Contains("@"))
            {
                sender = item.SenderEmailAddress;
            }
            else
            {
                var account = item.SendUsingAccount;
                if (account != null)
                {
                    sender = account.SmtpAddress;
                }
            }

            if (_links == null)
            {
                _links = new List<UploadedFileInfo>();
            }
            Logger.LogInfo($"Links Count: {this._links?.Count}");
            // Every link gets the same timestamp, the same subject and the same addresses list
            // instance.
            foreach (var link in _links)
            {
                link.SenderEmail = sender;
                link.EmailSent = now;
                link.Emails = addresses;
                link.Subject = item.Subject;
            }

            IConfigService configService = SimpleIoc.Default.GetInstance<IConfigService>();
            Config config = configService.GetConfig();
            await UpdateLinks(config);
            Logger.LogInfo("Saving links to config file");
            foreach (var lnk in _links)
            {
                // FTP links are added to the config, matched by Path, only when not already there;
                // existing entries keep their old details.
                if (lnk.Host == HostType.FTP && config.FtpLinks.Where(t => t.Path == lnk.Path).FirstOrDefault() == null)
                {
                    config.FtpLinks.Add(lnk);
                }
            }
            // Saving runs even when the RalbeTec refresh failed, so the cleared list is persisted
            // in that case.
            configService.SaveConfig();
            // Sent without a context id, unlike the window messages.
            MessengerHelper.BroadcastMessage(new UpdateSendlixMessage());
        }

        private async Task UpdateLinks(Config config)
        {
            Logger.LogInfo("Updating links");
            // Only links with the RalbeTec host type are pushed back to the account service.
            var ralbeTecLinks = this._links.Where(t => t.Host == HostType.RalbeTec)?.ToList();
            var ralbeTecAccountService = SimpleIoc.Default.GetInstance<IRalbeTecAccountService>();
            if (ralbeTecLinks?.Count > 0)
            {
                // Send details for RalbeTec links are pushed to the service before the full link
                // list is fetched back. An exception here is not caught and ends the update before
                // the config is saved.
                await ralbeTecAccountService.UpdateLinksAsync(ralbeTecLinks.ToList());
            }
            try
            {
                // The stored list is cleared before the fetch, so a failed fetch leaves it empty.
                // A missing account or missing credentials throw inside this block and are logged.
                config.RalbetecLinks.Clear();
                var links = await ralbeTecAccountService.GetLinksAsync(config.RalbeTecAccount.AccountCredentials);
                config.RalbetecLinks.AddRange(links);
            }
            catch (Exception ex)
            {
                Logger.LogError("ERROR in fetching links", ex);
            }
            // check for notification after the last updated links were fetched
            if (config.NotifyOnDownload)
            {
                // Invoke runs the async lambda on the dispatcher and returns its Task; awaiting
                // that Task waits until the notification check finishes.
                await Globals.ThisAddIn.Dispatcher.Invoke(async () =>
                {
                    await NotificationHelper.CheckForNotification();
                });
            }
        }
    }
}
