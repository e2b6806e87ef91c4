/*
 * Two rule targets, Directory and File, numbered 0 and 1.
 */
namespace BelsaZo.Helpers
{
    public enum RuleOnType
    {
        Directory,
        File
    }
}
