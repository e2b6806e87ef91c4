/*
 * Contract exposing a single settable Window named CurrentParent.
 */
using System.Windows;

namespace BelsaZo.Services.Interfaces
{
    public interface IGlobalDataService
    {
        Window CurrentParent { get; set; }
    }
}
