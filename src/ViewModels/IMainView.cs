/*
 * Window actions a view model requests: the settings dialog for a ModemsManager, other dialogs,
 * and application shutdown.
 */
using TwoGSMModems.Models;

namespace TwoGSMModems.ViewModels
{
    internal interface IMainView
    {
        void ShowSettingsDialog(ModemsManager modemsManager);
        void ShowAboutDialog();
        void ShutdownApp();
        void ShowActivateDialog();
    }
}
