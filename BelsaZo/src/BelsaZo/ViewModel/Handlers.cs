/*
 * Two outcomes, Authorized and Ignored, numbered 0 and 1.
 */
namespace BelsaZo.ViewModel
{
    public enum Handlers
    {
        Authorized,
        Ignored
    }
}
