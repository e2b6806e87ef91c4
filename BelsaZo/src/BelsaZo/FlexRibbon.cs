/*
 * Supplies the Outlook ribbon for this add-in. Office calls GetCustomUI once per ribbon type to
 * fetch markup embedded in the assembly, then Ribbon_Load with the live ribbon. After that it
 * calls the get and click callbacks by name as controls are drawn or used. Labels and enabled
 * states are read from the configured account's sign-in flag each time Office asks, so they show
 * the config as it was at the last query. Click handlers pass work to the add-in instance in
 * Globals, or start a browser on the portal login page.
 */
using BelsaZo.Helpers;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Core;
using RalbeTec.Core.Services.Interface;
using System;
using System.Drawing;
using System.IO;
using Office = Microsoft.Office.Core;

namespace BelsaZo
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class FlexRibbon : Office.IRibbonExtensibility
    {
        /// <summary>
        /// Holds the same object that Ribbon_Load also stores in UserInterface.MainRibbon.
        /// </summary>
        private Office.IRibbonUI ribbon;

        #region IRibbonExtensibility Members

        public string GetCustomUI(string ribbonID)
        {
            // Explorer windows and mail compose windows get separate markup, and any other ribbon
            // ID gets an empty string, so no custom UI is added to it.
            switch (ribbonID)
            {
                case "Microsoft.Outlook.Explorer":
                    return GetResourceText("BelsaZo.RibbonForOutlookExplorer.xml");
                case "Microsoft.Outlook.Mail.Compose":
                    return GetResourceText("BelsaZo.FlexRibbon.xml");
                default:
                    return "";
            }
        }

        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            // Storing the ribbon in UserInterface lets code outside this class reach the loaded
            // ribbon.
            UserInterface.MainRibbon = ribbon = ribbonUI;
        }
        public Image GetIcon(IRibbonControl control)
        {
            // Ids without a case get null, so those controls show no custom image.
            switch (control.Id)
            {
                case "menuTabOptions":
                    return Properties.Resources.ralbetecportalicon32x32;
                case "buttonTabMailSettings":
                    return Properties.Resources.menu_launch_32x32;
                case "buttonTabMailRegistration":
                    return Properties.Resources.menu_register32x32;
                case "buttonTabMailOnlineAccount":
                    return Properties.Resources.menu_online32x32;
                default:
                    return null;
            }
        }
        public void OnShowPortalClick(Office.IRibbonControl control)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://portal.ralbetec.example/auth/login"));
        }

        public void OnRegistrationClick(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.OpenLoginView();
        }

        public void OnSettingsClick(Office.IRibbonControl control)
        {
            // Opens the same view as OnSettingsButtonClick and differs only in the second
            // argument.
            Globals.ThisAddIn.OpenSettingView(false, true);
        }
        #region Helpers

        private static string GetResourceText(string resourceName)
        {
            // Compares the requested name case-insensitively with every embedded resource name and
            // returns the full text of the first match, or null when no name matches.
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }



        #endregion

        public void OnUploadButtonClick(Office.IRibbonControl control)
        {
            // Only the upload button id opens the upload view; other ids do nothing.
            switch (control.Id)
            {
                case "uploadFilesBtn":
                    OpenFileUploadView();
                    break;
                default:
                    break;
            }
        }

        public void OpenFileUploadView()
        {
            Globals.ThisAddIn.OpenFileUploadView(null);
        }

        public void OnSettingsButtonClick(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.OpenSettingView(false, false);
        }
        public Image GetImage(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "uploadFilesBtn":
                    return Properties.Resources.composeADD256;
                case "settingsBtn":
                    return Properties.Resources.composemen_Manage_32x32;
                default:
                    return null;
            }
        }
        public string GetLabel(IRibbonControl control)
        {
            // A missing account counts as signed out, so the registration button then reads
            // Activate; with a signed-in account it reads Registration.
            bool isSignedIn = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default
                .GetInstance<IConfigService>()
                .GetConfig().RalbeTecAccount?.IsSignedIn ?? false;
            switch (control.Id)
            {
                case "buttonTabMailRegistration":
                    if (!isSignedIn)
                    {
                        return "Activate";
                    }
                    else
                        return "Registration";
                case "buttonTabMailSettings":
                    return "Launch";
                default:
                    return null;
            }
        }

        public bool GetEnabled(IRibbonControl control)
        {
            // Only the upload and launch buttons can be enabled, and only while the configured
            // account is signed in; every other id is disabled.
            IConfigService configService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default
                                                          .GetInstance<IConfigService>();
            switch (control.Id)
            {
                case "uploadFilesBtn":
                case "buttonTabMailSettings":
                    return configService.GetConfig().RalbeTecAccount?.IsSignedIn ?? false;
                default:
                    return false;
            }
        }

        #endregion
    }
}
