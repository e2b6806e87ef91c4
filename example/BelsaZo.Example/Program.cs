// Plays Outlook's part for the add-in with the Office stand-ins (stubs/OfficeStandIns): the VSTO runtime loads
// ThisAddIn, Outlook asks FlexRibbon for its ribbons, a compose window opens, its upload and settings buttons
// are pressed and the mail is sent. The add-in's windows show where WPF runs (Windows). The service is the one
// RALBETEC_API_URL names.
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace BelsaZo.Example
{
    static class Program
    {
        [STAThread]
        static int Main()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RALBETEC_API_URL")))
            {
                Console.Error.WriteLine("Set RALBETEC_API_URL to the service stand-in, e.g. http://127.0.0.1:5080 (see README).");
                return 1;
            }
            var app = new Outlook.ApplicationClass("me@example.com");
            var services = new ServiceContainer();
            services.AddService(typeof(Outlook.Application), app);
            var addIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.FactoryClass(), services);
            var ribbon = addIn.RequestRibbonExtensibility();
            addIn.Load();
            var explorer = new Office.RibbonUI(ribbon, "Microsoft.Outlook.Explorer");
            var compose = new Office.RibbonUI(ribbon, "Microsoft.Outlook.Mail.Compose");
            Console.WriteLine(explorer.Xml);
            Console.WriteLine(compose.Xml);

            var mail = new Outlook.MailItemClass(app) { Subject = "Files for Bob", Body = "Hello Bob," };
            mail.Recipients.Add("bob@example.com");
            var inspector = app.Inspectors.Add(mail);
            // Upload is enabled only when signed in: the user signs in from the explorer's menu (Activate opens
            // the login window), as in Outlook.
            if (!compose.GetEnabled("uploadFilesBtn"))
            {
                Console.WriteLine("Pressing " + explorer.GetLabel("buttonTabMailRegistration"));
                explorer.Press("buttonTabMailRegistration");
            }
            if (compose.Press("uploadFilesBtn"))
            {
                // The upload window is modeless: Outlook's message loop runs while it is open.
                RunWhileWindowsOpen();
            }
            else
            {
                Console.WriteLine("Not signed in: Upload Files is disabled.");
            }
            compose.Press("settingsBtn");
            Console.WriteLine("Mail body:\n" + mail.Body);

            // Sending raises ItemSend: the add-in checks the send rules and may hold the mail.
            mail.Send();
            Console.WriteLine(mail.Sent ? "The mail went out from " + mail.SenderEmailAddress + "." : "A send rule held the mail.");
            if (!mail.Sent)
            {
                inspector.Close(Outlook.OlInspectorClose.olDiscard);
            }
            addIn.Unload();
            return 0;
        }

        static void RunWhileWindowsOpen()
        {
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            timer.Tick += (s, e) => frame.Continue = PresentationSource.CurrentSources.Cast<PresentationSource>()
                .Any(p => p.RootVisual is Window w && w.IsVisible);
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }
    }
}
