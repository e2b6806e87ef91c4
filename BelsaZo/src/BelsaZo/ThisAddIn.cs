using System;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows.Threading;
using BelsaZo.Extensions;
using BelsaZo.Helpers;
using BelsaZo.Models;
using BelsaZo.Services.Interfaces;
using BelsaZo.UIMessages;
using BelsaZo.ViewModel;
using BelsaZo.Views;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Services.Interface;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace BelsaZo
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// One wrapper per open compose window, by the context id stored on its mail item.
        /// </summary>
        private readonly Dictionary<string, InspectorWrapper> _wrappers = new Dictionary<string, InspectorWrapper>();

        /// <summary>
        /// Held so the event sink lives: a collected Inspectors object stops raising NewInspector.
        /// </summary>
        private Outlook.Inspectors _inspectors;

        /// <summary>
        /// Outlook's UI thread, where every window of the add-in runs.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Logger.LogInfo("ThisAddIn_Startup");
            ViewModelLocator.Init();
            Dispatcher = Dispatcher.CurrentDispatcher;
            DispatcherHelper.Initialize();
            Utils.DelteZippedFiles();

            _inspectors = Application.Inspectors;
            ((Outlook.InspectorsEvents_Event)_inspectors).NewInspector += Inspectors_NewInspector;
            ((Outlook.ApplicationEvents_11_Event)Application).ItemSend += Application_ItemSend;

            // A session signed in before Outlook closed stays signed in.
            var account = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().RalbeTecAccount;
            if (account?.IsSignedIn == true)
            {
                MessengerHelper.BroadcastMessage(new UserLoginMessage { User = SimpleIoc.Default.GetInstance<IRalbeTecAccountService>().GetLoggedInUser() });
            }
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            Logger.LogInfo("ThisAddIn_Shutdown");
            ViewModelLocator.Cleanup();
        }

        /// <summary>
        /// Outlook asks for the ribbon before Startup, and the ribbon callbacks read the
        /// registered services.
        /// </summary>
        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            ViewModelLocator.Init();
            return new FlexRibbon();
        }

        private void Inspectors_NewInspector(Outlook.Inspector inspector)
        {
            if (inspector.CurrentItem is Outlook.MailItem mail && !mail.Sent)
            {
                var wrapper = new InspectorWrapper(inspector);
                _wrappers[wrapper.ContextId] = wrapper;
            }
        }

        internal void RemoveWrapper(string contextId)
        {
            _wrappers.Remove(contextId);
        }

        /// <summary>
        /// A refused rule check cancels the send; otherwise the links' send details go to the
        /// service and the FTP links into the config while Outlook sends.
        /// </summary>
        private void Application_ItemSend(object item, ref bool cancel)
        {
            var mail = item as Outlook.MailItem;
            var wrapper = GetWrapper(mail?.GetUserDefinedProperty(Constant.CONTEXT_ID));
            if (wrapper == null)
            {
                return;
            }
            var config = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig();
            if (!wrapper.ValidateEmailSenderRules(mail) || (config.IsFileDetectionRuleEnabled && !wrapper.ValidateFileAttachmentRules(mail)))
            {
                cancel = true;
                return;
            }
            wrapper.UpdateInspector(mail).ContinueWith(t => Logger.LogError("ERROR: UpdateInspector", t.Exception), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        private InspectorWrapper GetWrapper(string contextId)
        {
            InspectorWrapper wrapper = null;
            if (contextId != null)
            {
                _wrappers.TryGetValue(contextId, out wrapper);
            }
            return wrapper;
        }

        private InspectorWrapper GetActiveWrapper()
        {
            var mail = Application.ActiveInspector()?.CurrentItem as Outlook.MailItem;
            return GetWrapper(mail?.GetUserDefinedProperty(Constant.CONTEXT_ID));
        }

        internal void OpenLoginView()
        {
            // The explorer has no add-in window to own the dialog.
            WindowHelper.SetCurrentParent(null);
            SimpleIoc.Default.GetInstance<IShowViewService>(Tokens.LOGIN_VIEW_SERVICE_TOKEN).ShowDialog();
        }

        /// <summary>
        /// From a compose window the settings belong to it (its recipients, links shared into
        /// it). From the explorer, or with no compose window, they get a context of their own.
        /// </summary>
        internal void OpenSettingView(bool showManagedLinks, bool explorer)
        {
            var wrapper = explorer ? null : GetActiveWrapper();
            if (wrapper != null)
            {
                wrapper.OpenSettingsView(showManagedLinks);
                return;
            }
            var contextId = Guid.NewGuid().ToString();
            var view = new SettingsView(contextId, new List<string>(), showManagedLinks);
            // The handler closes over view, so it is held strongly until the Unregister below.
            Messenger.Default.Register<WindowCloseMessage>(view, contextId, m =>
            {
                if (m.InvokedBy == CloseCommand.InvokeByCancelCommand)
                {
                    view.Close();
                }
            }, true);
            new WindowInteropHelper(view).Owner = new OfficeWin32Window(Application.ActiveWindow()).Handle;
            view.ShowDialog();
            Messenger.Default.Unregister(view);
        }

        internal void OpenFileUploadView(List<UploadMetadata> attachments)
        {
            GetActiveWrapper()?.OpenFileUploadView(attachments);
        }

        /// <summary>
        /// The upload view calls this and the next from its worker thread; Outlook's objects are
        /// used on Outlook's thread.
        /// </summary>
        internal List<RecipientInfo> GetEmailRecipients(string token)
        {
            return Dispatcher.Invoke(() => GetWrapper(token)?.GetItemRecipients() ?? new List<RecipientInfo>());
        }

        /// <summary>
        /// With showDialog, Outlook's Select Names dialog opens with the mail's recipients and
        /// what the user confirms replaces them; a cancelled dialog gives an empty list. The
        /// recipients are then resolved and returned.
        /// </summary>
        internal List<RecipientInfo> GetAddressesFromGlobalAddressListForStore(bool showDialog, string token)
        {
            return Dispatcher.Invoke(() => GetAddressesForStore(showDialog, token));
        }

        private List<RecipientInfo> GetAddressesForStore(bool showDialog, string token)
        {
            var wrapper = GetWrapper(token);
            if (wrapper == null)
            {
                return new List<RecipientInfo>();
            }
            if (showDialog)
            {
                var dialog = Application.Session.GetSelectNamesDialog();
                var recipients = wrapper.GetCurrentRecipients();
                foreach (Outlook.Recipient recipient in recipients)
                {
                    dialog.Recipients.Add(recipient.Name).Type = recipient.Type;
                }
                if (!dialog.Display())
                {
                    return new List<RecipientInfo>();
                }
                while (recipients.Count > 0)
                {
                    recipients.Remove(1);
                }
                foreach (Outlook.Recipient recipient in dialog.Recipients)
                {
                    recipients.Add(recipient.Name).Type = recipient.Type;
                }
            }
            wrapper.ResolveSelectedRecipients();
            return wrapper.GetItemRecipients();
        }
    }
}
