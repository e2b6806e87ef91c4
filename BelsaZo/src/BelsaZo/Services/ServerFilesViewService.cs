/*
 * Opens ServerFilesView as a modal dialog owned by the current parent window.
 */
using BelsaZo.Views;

namespace BelsaZo.Services
{
    public class ServerFilesViewService : ShowViewService<ServerFilesView>
    {
    }
}
