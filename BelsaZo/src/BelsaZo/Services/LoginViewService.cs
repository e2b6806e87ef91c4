/*
 * Opens LoginView as a modal dialog owned by the current parent window.
 */
using BelsaZo.Views.SettingsSubViews;

namespace BelsaZo.Services
{
    public class LoginViewService : ShowViewService<LoginView>
    {
    }
}
