// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): only the types and members the add-in
// or the example calls, in the primary interop assembly's shape (coclass interfaces joining a method and an event interface).
// The classes that do the work behind them are in OutlookClasses.cs.
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlWindowState { olMaximized = 0, olMinimized = 1, olNormalWindow = 2 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlUserPropertyType { olText = 1 }
    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);

    public interface _Application
    {
        Inspectors Inspectors { get; }
        NameSpace Session { get; }
        Inspector ActiveInspector();
        Explorer ActiveExplorer();
        object ActiveWindow();
    }

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    public interface Application : _Application, ApplicationEvents_11_Event { }

    public interface _Inspectors : IEnumerable
    {
        Inspector Add(object Item);
    }

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspectors : _Inspectors, InspectorsEvents_Event { }

    public interface _Inspector
    {
        object CurrentItem { get; }
        object WordEditor { get; }
        OlWindowState WindowState { get; set; }
        string Caption { get; }
        void Close(OlInspectorClose SaveMode);
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event { }

    public interface Explorer
    {
        string Caption { get; }
    }

    public interface _MailItem
    {
        Attachments Attachments { get; }
        Recipients Recipients { get; }
        Account SendUsingAccount { get; set; }
        string SenderEmailAddress { get; }
        string Subject { get; set; }
        string Body { get; set; }
        bool Sent { get; }
        PropertyAccessor PropertyAccessor { get; }
        UserProperties UserProperties { get; }
        Inspector GetInspector { get; }
        void Send();
    }

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_CloseEventHandler Close;
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event { }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient Add(string Name);
        void Remove(int Index);
        bool ResolveAll();
    }

    public interface Recipient
    {
        string Name { get; }
        string Address { get; }
        int Type { get; set; }
        AddressEntry AddressEntry { get; }
    }

    public interface AddressEntry
    {
        ExchangeUser GetExchangeUser();
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
        string Name { get; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        /// <summary>
        /// All four parameters must be passed in this stub; in Outlook, Type, Position and
        /// DisplayName are optional.
        /// </summary>
        Attachment Add(object Source, object Type, object Position, object DisplayName);
    }

    public interface Attachment
    {
        string FileName { get; }
        int Size { get; }
    }

    public interface PropertyAccessor
    {
        void SetProperty(string SchemaName, object Value);
        object GetProperty(string SchemaName);
    }

    public interface UserProperties
    {
        /// <summary>
        /// AddToFolderFields and DisplayFormat must be passed in this stub, while Outlook lets
        /// callers leave them out.
        /// </summary>
        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat);
        UserProperty Find(string Name, object Custom = null);
    }

    public interface UserProperty
    {
        object Value { get; set; }
    }

    public interface Account
    {
        string SmtpAddress { get; }
    }

    public interface NameSpace
    {
        SelectNamesDialog GetSelectNamesDialog();
    }

    public interface SelectNamesDialog
    {
        Recipients Recipients { get; }
        bool Display();
    }
}
