/*
 * Folder dialog contract whose single method returns a string.
 */
namespace BelsaZo.Services.Interfaces
{
    public interface IOpenFolderDialogService
    {
        string OpenFolderDialog();
    }
}
