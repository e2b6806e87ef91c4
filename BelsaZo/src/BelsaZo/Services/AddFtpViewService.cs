using BelsaZo.Views.SettingsSubViews;

namespace BelsaZo.Services
{
    /// <summary>
    /// Opens AddFtpView as a modal dialog owned by the current parent window.
    /// </summary>
    public class AddFtpViewService : ShowViewService<AddFtpView>
    {
    }
}
