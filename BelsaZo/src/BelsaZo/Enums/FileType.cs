/*
 * Two item kinds, File and Folder, without explicit numeric values.
 */
namespace BelsaZo.Enums
{
    public enum FileType
    {
        File,
        Folder
    }
}
