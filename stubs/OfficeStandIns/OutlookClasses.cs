// Stand-in for Outlook itself behind the interop interfaces of Outlook.cs: an application with its sending
// accounts, compose windows (inspectors) and mail items, so that a host program can play Outlook's part.
// A mail's body is a Word document (WordEditor); there is no address book and no Exchange server, so a
// recipient resolves only when its name is an SMTP address.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Interop.Outlook
{
    public class ApplicationClass : Application
    {
        readonly InspectorsClass _inspectors = new InspectorsClass();
        readonly NameSpaceClass _session;
        readonly ExplorerClass _explorer;

        public ApplicationClass(params string[] accountSmtpAddresses)
        {
            _session = new NameSpaceClass(accountSmtpAddresses);
            _explorer = new ExplorerClass { Caption = "Inbox - " + accountSmtpAddresses.FirstOrDefault() + " - Outlook" };
        }

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public Inspectors Inspectors => _inspectors;

        public NameSpace Session => _session;

        public Inspector ActiveInspector() => _inspectors.Open.LastOrDefault();

        public Explorer ActiveExplorer() => _explorer;

        public object ActiveWindow() => (object)ActiveInspector() ?? _explorer;

        internal bool RaiseItemSend(object item)
        {
            bool cancel = false;
            ItemSend?.Invoke(item, ref cancel);
            return cancel;
        }
    }

    public class ExplorerClass : Explorer
    {
        public string Caption { get; set; }
    }

    class InspectorsClass : Inspectors
    {
        internal readonly List<InspectorClass> Open = new List<InspectorClass>();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public IEnumerator GetEnumerator() => Open.ToList().GetEnumerator();

        public Inspector Add(object Item)
        {
            // Only this stub's own mail items can be opened here, and any other item fails the
            // cast. Outlook's Inspectors.Add accepts any Outlook item.
            var mail = (MailItemClass)Item;
            if (mail.Inspector != null)
            {
                return mail.Inspector;
            }
            var inspector = new InspectorClass(this, mail);
            Open.Add(inspector);
            NewInspector?.Invoke(inspector);
            return inspector;
        }
    }

    public class InspectorClass : Inspector
    {
        readonly InspectorsClass _owner;
        readonly MailItemClass _item;
        InspectorEvents_10_CloseEventHandler _close;

        internal InspectorClass(InspectorsClass owner, MailItemClass item)
        {
            _owner = owner;
            _item = item;
            item.Inspector = this;
        }

        public object CurrentItem => _item;

        public object WordEditor => _item.Document;

        public OlWindowState WindowState { get; set; } = OlWindowState.olNormalWindow;

        public string Caption => (string.IsNullOrEmpty(_item.Subject) ? "Untitled" : _item.Subject) + " - Message";

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        // Closing the window closes its item first, which may refuse.
        public void Close(OlInspectorClose SaveMode) => _item.Close(SaveMode);

        internal void Closed()
        {
            _close?.Invoke();
            _owner.Open.Remove(this);
            _item.Inspector = null;
        }
    }

    public class MailItemClass : MailItem
    {
        readonly ApplicationClass _application;
        readonly RecipientsClass _recipients = new RecipientsClass();
        readonly AttachmentsClass _attachments = new AttachmentsClass();
        readonly PropertyAccessorClass _propertyAccessor = new PropertyAccessorClass();
        readonly UserPropertiesClass _userProperties = new UserPropertiesClass();
        ItemEvents_10_CloseEventHandler _close;
        internal readonly Word.DocumentClass Document = new Word.DocumentClass();
        internal InspectorClass Inspector;

        public MailItemClass(ApplicationClass application)
        {
            _application = application;
            SendUsingAccount = ((NameSpaceClass)application.Session).Accounts.FirstOrDefault();
        }

        public Attachments Attachments => _attachments;

        public Recipients Recipients => _recipients;

        public Account SendUsingAccount { get; set; }

        public string SenderEmailAddress { get; private set; } = "";

        public string Subject { get; set; } = "";

        public string Body
        {
            get
            {
                string text = Document.Content.Text;
                return text.Substring(0, text.Length - 1).Replace("\r", "\r\n");
            }
            set { Document.Content.Text = value; }
        }

        public bool Sent { get; private set; }

        public PropertyAccessor PropertyAccessor => _propertyAccessor;

        public UserProperties UserProperties => _userProperties;

        // As in Outlook, asking for the inspector of an item that has none opens one.
        public Inspector GetInspector => Inspector ?? _application.Inspectors.Add(this);

        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        public void Send()
        {
            if (_recipients.Count == 0)
            {
                throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.");
            }
            if (!_recipients.ResolveAll())
            {
                throw new COMException("Outlook does not recognize one or more names.");
            }
            if (_application.RaiseItemSend(this))
            {
                return;
            }
            Sent = true;
            SenderEmailAddress = SendUsingAccount?.SmtpAddress ?? "";
            Inspector?.Closed();
        }

        internal void Close(OlInspectorClose SaveMode)
        {
            bool cancel = false;
            _close?.Invoke(ref cancel);
            if (!cancel)
            {
                Inspector?.Closed();
            }
        }
    }

    class RecipientsClass : Recipients
    {
        readonly List<RecipientClass> _items = new List<RecipientClass>();

        public int Count => _items.Count;

        public Recipient Add(string Name)
        {
            var recipient = new RecipientClass(Name);
            _items.Add(recipient);
            return recipient;
        }

        // Outlook's collections count from 1.
        public void Remove(int Index) => _items.RemoveAt(Index - 1);

        public bool ResolveAll() => _items.Aggregate(true, (all, r) => r.Resolve() && all);

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    class RecipientClass : Recipient, AddressEntry
    {
        public RecipientClass(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Address { get; private set; } = "";

        public int Type { get; set; } = (int)OlMailRecipientType.olTo;

        public AddressEntry AddressEntry => this;

        internal bool Resolve()
        {
            try
            {
                Address = new MailAddress(Name).Address;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// This stub always returns null. Outlook returns the ExchangeUser for the address entry of
        /// an Exchange user.
        /// </summary>
        public ExchangeUser GetExchangeUser() => null;
    }

    class AttachmentsClass : Attachments
    {
        readonly List<Attachment> _items = new List<Attachment>();

        public int Count => _items.Count;

        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            // Source is always read as a file path, and Type, Position and DisplayName are
            // ignored. Outlook also takes an Outlook item as Source and honours Type.
            var file = new FileInfo((string)Source);
            var attachment = new AttachmentClass { FileName = file.Name, Size = (int)file.Length };
            _items.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    class AttachmentClass : Attachment
    {
        public string FileName { get; set; }

        public int Size { get; set; }
    }

    class PropertyAccessorClass : PropertyAccessor
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void SetProperty(string SchemaName, object Value) => _values[SchemaName] = Value;

        public object GetProperty(string SchemaName)
        {
            object value;
            if (!_values.TryGetValue(SchemaName, out value))
            {
                throw new COMException($"The property \"{SchemaName}\" is unknown or cannot be found.");
            }
            return value;
        }
    }

    class UserPropertiesClass : UserProperties
    {
        readonly List<UserPropertyClass> _items = new List<UserPropertyClass>();

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            // Type, AddToFolderFields and DisplayFormat are ignored here. Outlook uses Type to set
            // the kind of property it creates.
            var property = _items.FirstOrDefault(p => p.Name == Name);
            if (property == null)
            {
                property = new UserPropertyClass { Name = Name };
                _items.Add(property);
            }
            return property;
        }

        public UserProperty Find(string Name, object Custom = null) => _items.FirstOrDefault(p => p.Name == Name);
    }

    class UserPropertyClass : UserProperty
    {
        object _value;

        public string Name { get; set; }

        // Every property here is of type olText: values are kept as text.
        public object Value
        {
            get { return _value; }
            set { _value = Convert.ToString(value); }
        }
    }

    class AccountClass : Account
    {
        public string SmtpAddress { get; set; }
    }

    class NameSpaceClass : NameSpace
    {
        // The sending accounts, the first being the default one.
        internal readonly List<Account> Accounts;

        public NameSpaceClass(IEnumerable<string> smtpAddresses)
        {
            Accounts = smtpAddresses.Select(a => (Account)new AccountClass { SmtpAddress = a }).ToList();
        }

        public SelectNamesDialog GetSelectNamesDialog() => new SelectNamesDialogClass();
    }

    class SelectNamesDialogClass : SelectNamesDialog
    {
        public Recipients Recipients { get; } = new RecipientsClass();

        // The stand-in has no address book window, so the dialog is never confirmed.
        public bool Display() => false;
    }
}
