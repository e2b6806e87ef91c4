/*
 * Builds one application-wide MVVM Light SimpleIoc container and exposes its view models as
 * properties that XAML bindings read. The static constructor runs once, before any member is used.
 * It points ServiceLocator at SimpleIoc.Default, then registers services, then eleven keyed
 * IShowViewService factories, then view models, several of which are created on the spot.
 * Hand-written factories choose which keyed dialog service or which FTP client instance each view
 * model receives. Every property except UploadFilesView returns the container's single cached
 * instance of its type, so all views bound to one property share its state.
 */
using CommonServiceLocator;
using BelsaZo.Services;
using BelsaZo.Services.Interfaces;
using BelsaZo.ViewModel;
using BelsaZo.ViewModel.Accounts;
using BelsaZo.ViewModel.Settings;
using GalaSoft.MvvmLight.Ioc;
using RalbeTec.Core.BL;
using RalbeTec.Core.Services;
using RalbeTec.Core.Services.Interface;
using ValmeMex.ViewModel;
using ValmeMex.ViewModel.Settings;
using System;

namespace BelsaZo.ViewModel
{

    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// A static constructor runs at most once, before the first static member is used or
        /// instance is created, so all registrations exist before any binding reads a property.
        /// Order matters here: any registration passed true builds its view model immediately.
        /// Every service that view model resolves must therefore be registered above it.
        /// </summary>
        static ViewModelLocator()
        {
            // From here on, ServiceLocator.Current resolves from SimpleIoc.Default, so the
            // properties reading ServiceLocator.Current and the factories calling
            // SimpleIoc.Default use the same container.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Registered as a concrete type with no interface, so consumers resolve RalbeTecClient
            // directly.
            SimpleIoc.Default.Register<RalbeTecClient>();

            // For each interface-to-class pair, SimpleIoc builds the class on first request by
            // resolving its constructor parameters from this container. It then caches that
            // instance under the default key, so keyless callers share one instance.
            SimpleIoc.Default.Register<IConfigService, ConfigService>();
            SimpleIoc.Default.Register<IOpenFileDialogService, OpenFileDialogService>();
            SimpleIoc.Default.Register<IOpenFolderDialogService, OpenFolderDialogService>();
            SimpleIoc.Default.Register<IOpenSaveFileDialogService, OpenSaveFileDialogService>();
            SimpleIoc.Default.Register<IFtpClientService, FtpClientService>();
            SimpleIoc.Default.Register<IZipClientService, ZipClientService>();
            SimpleIoc.Default.Register<IRalbeTecAccountService, RalbeTecAccountService>();
            SimpleIoc.Default.Register<ISyncService, SyncService>();
            SimpleIoc.Default.Register<IGlobalDataService, GlobalDataService>();

            // Each dialog service gets its own key so a view model can be handed exactly the
            // dialog it opens. Keys must differ, because each key names one factory and one cached
            // IShowViewService instance.
            SimpleIoc.Default.Register<IShowViewService>(() => new AddFtpViewService(), FtpViewServiceToken);
            SimpleIoc.Default.Register<IShowViewService>(() => new AddRecipientViewService(), RecipientViewServiceToken);
            SimpleIoc.Default.Register<IShowViewService>(() => new AddRalbeTecViewService(), RalbeTecViewServiceToken);
            SimpleIoc.Default.Register<IShowViewService>(() => new ServerFilesViewService(), ServerFilesViewServiceToken);
            SimpleIoc.Default.Register<IShowViewService>(() => new SelectRecipientViewService(), SelectRecipientViewServiceToken);
            SimpleIoc.Default.Register<IShowViewService>(() => new SelectAccountViewService(), SelectAccountViewServiceToken);
            SimpleIoc.Default.Register<IShowViewService>(() => new LoginViewService(), LoginViewServiceToken);
            SimpleIoc.Default.Register<IShowViewService>(() => new VerifyAccountViewService(), VerfiyAccountViewServiceToken);
            SimpleIoc.Default.Register<IShowViewService>(() => new LinksExpiryViewService(), LinksExpiryViewServiceToken);
            SimpleIoc.Default.Register<IShowViewService>(() => new FDRViewService(), FDRViewServiceToken);
            SimpleIoc.Default.Register<IShowViewService>(() => new EmailSenderRuleViewService(), EmailSenderViewServiceToken);

            // Must stay registered before the eager factories below, which resolve
            // IMessageBoxService while this constructor is still running.
            SimpleIoc.Default.Register<IMessageBoxService, MessageBoxService>();

            // Without true, as here and for AlertViewModel and the two violation view models, the
            // instance is built on the first property read. With true, SimpleIoc builds it during
            // registration.
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<AddFtpViewModel>(true);
            SimpleIoc.Default.Register<AddRecipientViewModel>(true);
            SimpleIoc.Default.Register<SelectRecipientViewModel>(true);
            SimpleIoc.Default.Register<SelectAccountViewModel>(true);
            SimpleIoc.Default.Register<LoginControlViewModel>(true);
            SimpleIoc.Default.Register<LoginViewModel>(true);
            SimpleIoc.Default.Register<UserDetailsViewModel>(true);
            SimpleIoc.Default.Register<LinksExpiryViewModel>(true);
            SimpleIoc.Default.Register<AlertViewModel>();
            SimpleIoc.Default.Register<FDRViewModel>(true);
            SimpleIoc.Default.Register<EmailSenderRuleViewModel>(true);
            SimpleIoc.Default.Register<FDRViolationViewModel>();
            SimpleIoc.Default.Register<EmailSenderRuleViolationViewModel>();

            // A factory is needed so OptionsViewModel can receive two specific keyed view
            // services, which automatic constructor injection cannot choose. It runs on the first
            // OptionsView read, not here.
            SimpleIoc.Default.Register(() => new OptionsViewModel(SimpleIoc.Default.GetInstance<IConfigService>(), SimpleIoc.Default.GetInstance<ISyncService>(), SimpleIoc.Default.GetInstance<IShowViewService>(FDRViewServiceToken), SimpleIoc.Default.GetInstance<IShowViewService>(EmailSenderViewServiceToken)));
            // GetInstance with a fresh Guid key creates a new FtpClientService and caches it under
            // that key. LinksViewModel therefore gets its own FTP client, separate from the
            // default-key one FtpViewModel uses.
            SimpleIoc.Default.Register(() => new LinksViewModel(SimpleIoc.Default.GetInstance<IFtpClientService>(Guid.NewGuid().ToString()), SimpleIoc.Default.GetInstance<IRalbeTecAccountService>(), SimpleIoc.Default.GetInstance<IConfigService>(), SimpleIoc.Default.GetInstance<IMessageBoxService>(), SimpleIoc.Default.GetInstance<IShowViewService>(LinksExpiryViewServiceToken)));
            // Passing true runs this factory now, inside the static constructor, so the account
            // and message box services are created at startup if not already cached.
            SimpleIoc.Default.Register(() => new AddRalbeTecAccountViewModel(SimpleIoc.Default.GetInstance<IRalbeTecAccountService>(), SimpleIoc.Default.GetInstance<IMessageBoxService>()), true);
            // This combines both patterns: true makes it eager, and the Guid key gives
            // ServerFilesViewModel its own FtpClientService. That key is chosen once, when the
            // factory runs here.
            SimpleIoc.Default.Register(() => new ServerFilesViewModel(SimpleIoc.Default.GetInstance<IFtpClientService>(Guid.NewGuid().ToString()), SimpleIoc.Default.GetInstance<IRalbeTecAccountService>(), SimpleIoc.Default.GetInstance<IConfigService>(), SimpleIoc.Default.GetInstance<IOpenFolderDialogService>(), SimpleIoc.Default.GetInstance<IShowViewService>(SelectRecipientViewServiceToken), SimpleIoc.Default.GetInstance<IShowViewService>(LinksExpiryViewServiceToken), SimpleIoc.Default.GetInstance<IMessageBoxService>()), true);
            SimpleIoc.Default.Register(() => new RalbeTecViewModel(SimpleIoc.Default.GetInstance<IRalbeTecAccountService>(), SimpleIoc.Default.GetInstance<IConfigService>(), SimpleIoc.Default.GetInstance<IShowViewService>(RalbeTecViewServiceToken), SimpleIoc.Default.GetInstance<IShowViewService>(VerfiyAccountViewServiceToken), SimpleIoc.Default.GetInstance<IShowViewService>(ServerFilesViewServiceToken), SimpleIoc.Default.GetInstance<IMessageBoxService>()), true);
            // IFtpClientService is resolved with no key, so FtpViewModel shares the default cached
            // FTP client with any other keyless caller.
            SimpleIoc.Default.Register(() => new FtpViewModel(SimpleIoc.Default.GetInstance<IFtpClientService>(), SimpleIoc.Default.GetInstance<IRalbeTecAccountService>(), SimpleIoc.Default.GetInstance<IConfigService>(), SimpleIoc.Default.GetInstance<IShowViewService>(FtpViewServiceToken), SimpleIoc.Default.GetInstance<IShowViewService>(RecipientViewServiceToken), SimpleIoc.Default.GetInstance<IShowViewService>(ServerFilesViewServiceToken), SimpleIoc.Default.GetInstance<IMessageBoxService>()));
            // The factory runs again for every new key used in UploadFilesView, and each run asks
            // for another uncached FtpClientService, so every upload window also owns its FTP client.
            SimpleIoc.Default.Register(() => new UploadFilesViewModel(SimpleIoc.Default.GetInstance<IOpenFileDialogService>(), SimpleIoc.Default.GetInstanceWithoutCaching<IFtpClientService>(Guid.NewGuid().ToString()), SimpleIoc.Default.GetInstance<IRalbeTecAccountService>(), SimpleIoc.Default.GetInstance<IConfigService>(), SimpleIoc.Default.GetInstance<IMessageBoxService>(), SimpleIoc.Default.GetInstance<IZipClientService>(), SimpleIoc.Default.GetInstance<IShowViewService>(SelectAccountViewServiceToken)));
        }


        /// <summary>
        /// Keys for the keyed IShowViewService registrations. Being const, they are compile-time
        /// constants, so declaring them after the static constructor that uses them is harmless.
        /// </summary>
        const string FtpViewServiceToken = "FtpViewServiceToken";
        const string RecipientViewServiceToken = "RecipientViewServiceToken";
        const string RalbeTecViewServiceToken = "RalbeTecViewServiceToken";
        const string ServerFilesViewServiceToken = "ServerFilesViewServiceToken";
        const string SelectRecipientViewServiceToken = "SelectRecipientViewServiceToken";
        const string SelectAccountViewServiceToken = "SelectAccountViewServiceToken";
        const string LoginViewServiceToken = "LoginViewServiceToken";
        const string VerfiyAccountViewServiceToken = "VerfiyAccountViewServiceToken";
        const string LinksExpiryViewServiceToken = "LinksExpiryViewServiceToken";
        const string FDRViewServiceToken = "FDRViewServiceToken";
        const string EmailSenderViewServiceToken = "EmailSenderViewServiceToken";

        /// <summary>
        /// The getter runs the UploadFilesViewModel factory in full on every read. A view that
        /// reads this property twice therefore gets two view models, each with its own FTP client.
        /// </summary>
        public UploadFilesViewModel UploadFilesView
        {
            get
            {
                // Each read of this property passes a new key, so every window bound to it gets
                // its own UploadFilesViewModel and upload state; a plain GetInstance would hand
                // back one shared instance. The container keeps no reference to it.
                return SimpleIoc.Default.GetInstanceWithoutCaching<UploadFilesViewModel>(Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// The first read runs the FtpViewModel factory; later reads return that same cached
        /// instance.
        /// </summary>
        public FtpViewModel FtpView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FtpViewModel>();
            }
        }

        /// <summary>
        /// The first read builds SettingsViewModel through constructor injection; later reads
        /// return the cached instance.
        /// </summary>
        public SettingsViewModel SettingsView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingsViewModel>();
            }
        }

        public AddFtpViewModel AddFtpView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddFtpViewModel>();
            }
        }

        public AddRecipientViewModel AddRecipientView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddRecipientViewModel>();
            }
        }

        /// <summary>
        /// Returns the instance built eagerly in the static constructor, together with the FTP
        /// client it received then.
        /// </summary>
        public ServerFilesViewModel ServerFilesView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ServerFilesViewModel>();
            }
        }

        public SelectRecipientViewModel SelectRecipientView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SelectRecipientViewModel>();
            }
        }

        public SelectAccountViewModel SelectAccountView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SelectAccountViewModel>();
            }
        }

        /// <summary>
        /// The first read runs the OptionsViewModel factory, which is when its config, sync and two
        /// keyed view services are resolved.
        /// </summary>
        public OptionsViewModel OptionsView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<OptionsViewModel>();
            }
        }

        /// <summary>
        /// The Guid key inside the LinksViewModel factory is generated only on this property's
        /// first read. Later reads return the cached view model and its existing FTP client.
        /// </summary>
        public LinksViewModel LinksView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LinksViewModel>();
            }
        }

        public RalbeTecViewModel RalbeTecView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RalbeTecViewModel>();
            }
        }

        /// <summary>
        /// AlertViewModel is built lazily on the first read, then shared by every binding that
        /// reads this property.
        /// </summary>
        public AlertViewModel AlertView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AlertViewModel>();
            }
        }

        /// <summary>
        /// Already built eagerly by its factory during the static constructor, so this read only
        /// returns the cached instance.
        /// </summary>
        public AddRalbeTecAccountViewModel AddRalbeTecAccountView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddRalbeTecAccountViewModel>();
            }
        }

        public LoginControlViewModel LoginControlView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LoginControlViewModel>();
            }
        }

        public LoginViewModel LoginView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LoginViewModel>();
            }
        }

        public UserDetailsViewModel UserDetailsView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserDetailsViewModel>();
            }
        }

        public LinksExpiryViewModel LinksExpiryView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LinksExpiryViewModel>();
            }
        }

        public FDRViewModel FDRView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FDRViewModel>();
            }
        }

        public EmailSenderRuleViewModel EmailSenderRuleView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EmailSenderRuleViewModel>();
            }
        }

        /// <summary>
        /// Built on first read, since it was registered without true; every later read returns that
        /// same instance.
        /// </summary>
        public FDRViolationViewModel FDRViolationView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FDRViolationViewModel>();
            }
        }

        public EmailSenderRuleViolationViewModel EmailSenderRuleViolationView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EmailSenderRuleViolationViewModel>();
            }
        }

        public static void Cleanup()
        {
        }

        /// <summary>
        /// The body is empty, but calling any static member forces the static constructor to run.
        /// This moves all registration and eager view model construction to a chosen point instead
        /// of the first binding.
        /// </summary>
        public static void Init()
        {
        }
    }
}
