/*
 * Stores and reads the current parent window through the IGlobalDataService instance held by
 * SimpleIoc, and walks the WPF visual tree upward to find an ancestor of a given type.
 */
using GalaSoft.MvvmLight.Ioc;
using BelsaZo.Services.Interfaces;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BelsaZo.Helpers
{
    public class WindowHelper
    {

        internal static void SetCurrentParent(Window window)
        {
            SimpleIoc.Default.GetInstance<IGlobalDataService>().CurrentParent = window;
        }
        internal static Window GetCurrentParent()
        {
            return SimpleIoc.Default.GetInstance<IGlobalDataService>().CurrentParent;
        }

        internal static T FindParent<T>(DependencyObject source) where T : DependencyObject
        {
            // The start element itself is returned if it is already a T; reaching the root without
            // a match gives null.
            while (source != null && !(source is T))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            return source as T;
        }
        
    }
}
