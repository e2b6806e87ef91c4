/*
 * Opens SelectAccountView as a modal dialog owned by the current parent window.
 */
using BelsaZo.Views;

namespace BelsaZo.Services
{
    internal class SelectAccountViewService : ShowViewService<SelectAccountView>
    {
    }
}
