/*
 * Contract for showing and closing a dialog, with no arguments.
 */
namespace BelsaZo.Services.Interfaces
{
    public interface IShowViewService
    {
        void ShowDialog();
        void CloseDialog();
    }
}
