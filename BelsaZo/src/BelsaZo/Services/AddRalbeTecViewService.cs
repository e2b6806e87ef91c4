using BelsaZo.Views.SettingsSubViews.Accounts;

namespace BelsaZo.Services
{
    /// <summary>
    /// Opens AddRalbeTecAccountView as a modal dialog owned by the current parent window.
    /// </summary>
    public class AddRalbeTecViewService : ShowViewService<AddRalbeTecAccountView>
    {
    }
}
