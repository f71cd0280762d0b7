/*
 * Main-window view model. Each of its four commands forwards to IMainView: the settings, about and
 * activation dialogs, and app shutdown. It mirrors the ModemsManager state into a bindable
 * property by subscribing to the manager's change event in the constructor.
 */
using System.Windows.Input;
using TwoGSMModems.Models;

namespace TwoGSMModems.ViewModels
{
    sealed class MainViewModel : ViewModelBase
    {
        IMainView mainView;
        ModemsManager modemsManager;
        ModemsManagerState modemsManagerState;

        public MainViewModel(IMainView mainView, ModemsManager modemsManager)
        {
            this.mainView = mainView;
            this.modemsManager = modemsManager;
            // The subscription is not removed anywhere in this class, so the manager holds a
            // reference to this view model for as long as the manager lives.
            this.modemsManager.OnModemsManagerStateChanged += ModemsManager_OnModemsManagerStateChanged;
            SetupCommands();
        }

        public ModemsManagerState ModemsManagerState
        {
            get { return modemsManagerState; }
            set { SetField(ref modemsManagerState, value, nameof(ModemsManagerState)); }
        }

        private void SetupCommands()
        {
            SettingsCommand = new Command(SettingsCommandHandler);
            AboutCommand = new Command(AboutCommandHandler);
            ExitCommand = new Command(ExitCommandHandler);
            ActivateCommand = new Command(ActivateCommandHandler);
        }

        public ICommand SettingsCommand { get; private set; }
        public ICommand AboutCommand { get; private set; }
        public ICommand ExitCommand { get; private set; }
        public ICommand ActivateCommand { get; private set; }

        void SettingsCommandHandler()
        {
            // Hands the same ModemsManager to the settings dialog, so applied settings reach the
            // manager this view model watches.
            mainView.ShowSettingsDialog(modemsManager);
        }

        void AboutCommandHandler()
        {
            mainView.ShowAboutDialog();
        }

        void ExitCommandHandler()
        {
            mainView.ShutdownApp();
        }

        void ActivateCommandHandler()
        {
            mainView.ShowActivateDialog();
        }

        void ModemsManager_OnModemsManagerStateChanged(ModemsManagerState modemsManagerState)
        {
            // Set on whatever thread raises the event, without the dispatcher hop that
            // ModemViewModel makes.
            ModemsManagerState = modemsManagerState;
        }
    }
}
