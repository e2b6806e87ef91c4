/*
 * Two view kinds, Upload and Settings, numbered 0 and 1.
 */
namespace BelsaZo.UIMessages
{
    public enum ViewType
    {
        Upload,
        Settings
    }
}
