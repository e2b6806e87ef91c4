/*
 * Two account actions, Add and Edit, numbered 0 and 1.
 */
namespace BelsaZo.Helpers
{
    public enum AccountAction
    {
        Add,
        Edit
    }
}
