/*
 * Holds one shared parent window that any caller can read or replace through the interface.
 */
using System.Windows;
using BelsaZo.Services.Interfaces;

namespace BelsaZo.Services
{
    public class GlobalDataService : IGlobalDataService
    {
        #region IGlobalDataService Implementation

        public Window CurrentParent { get; set; }

        #endregion
    }
}
