/*
 * Keeps a shared reference to the main Office ribbon and forces the add-in's ribbons, including
 * those of the active inspector window, to refresh.
 */
using Microsoft.Office.Interop.Outlook;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Helpers;
using System.Collections.Generic;
using System.Windows.Controls;
using Outlook = Microsoft.Office.Interop.Outlook;
using Stream = System.IO.Stream;
using WinForms = System.Windows.Forms;

namespace BelsaZo.Helpers
{
    public static class UserInterface
    {
        /// <summary>
        /// This stays null until it is assigned; while it is null, the refresh method only logs and
        /// does nothing else.
        /// </summary>
        public static Microsoft.Office.Core.IRibbonUI MainRibbon { get; set; }

        public static List<Inspector> ActiveInspectors { get; set; } = null;

        public static void InvalidateRalbeTecRibbonControls()
        {
            Logger.LogInfo("InvalidateRalbeTecRibbonControls");
            if (MainRibbon != null)
            {
                // Invalidate makes Office query every control callback again, so labels and
                // enabled states are re-read after the data behind them has changed.
                MainRibbon.Invalidate();
                foreach (Microsoft.Office.Tools.Ribbon.IRibbonExtension singleRibbon in Globals.Ribbons)
                {
                    singleRibbon.Invalidate();
                }
                // ActiveInspector() returns null when no inspector window is open; then there is no
                // inspector ribbon to refresh.
                var inspector = Globals.ThisAddIn.Application.ActiveInspector();
                if (inspector != null)
                {
                    foreach (Microsoft.Office.Tools.Ribbon.IRibbonExtension singleRibbon in Globals.Ribbons[inspector])
                    {
                        singleRibbon.Invalidate();
                    }
                }
            }
        }
    }
}
