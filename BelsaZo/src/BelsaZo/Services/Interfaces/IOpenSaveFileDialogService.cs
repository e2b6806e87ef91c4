/*
 * Save-file dialog contract whose single method returns a string.
 */
namespace BelsaZo.Services.Interfaces
{
    public interface IOpenSaveFileDialogService
    {
        string OpenSaveFileDialog();
    }
}
