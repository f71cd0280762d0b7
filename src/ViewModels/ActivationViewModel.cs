/*
 * Backs the activation dialog. It shows the computer ID and takes a key by typing or pasting. Each
 * change to the key is checked with Activator.Check, and only a key that passes enables
 * ActivateCommand, which saves it through Activator.SaveToFile. The outcome is shown in message
 * boxes and recorded in Activator.IsLicenseFileExists.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TwoGSMModems.Internals;
using Activator = TwoGSMModems.Internals.Activator;

namespace TwoGSMModems.ViewModels
{
    sealed class ActivationViewModel : ViewModelBase
    {
        string key;
        bool isActivated;

        public ActivationViewModel()
        {
            SetupCommands();
        }

        public string ComputerID
        {
            get { return Activator.ComputerID; }
        }

        public string Key
        {
            get { return key; }
            set
            {
                // Check runs only when the key actually changes; its result sets IsActivated,
                // which is ActivateCommand's can-execute condition.
                if (SetField(ref key, value, nameof(Key)))
                    IsActivated = Activator.Check(Key);
            }
        }

        public bool IsActivated
        {
            get { return isActivated; }
            set { SetField(ref isActivated, value, nameof(IsActivated)); }
        }

        private void SetupCommands()
        {
            CopyComputerIDCommand = new Command(CopyComputerIDCommandHandler);
            PasteKeyCommand = new Command(PasteKeyCommandHandler, PasteKeyCommandCanHandler);
            ActivateCommand = new Command(ActivateCommandHandler, ActivateCommandCanHandler);
        }

        public ICommand CopyComputerIDCommand { get; private set; }

        void CopyComputerIDCommandHandler()
        {
            ClipboardSetText(ComputerID);
        }

        public ICommand PasteKeyCommand { get; private set; }

        void PasteKeyCommandHandler()
        {
            // Goes through the Key setter, so a pasted key is checked at once.
            Key = Clipboard.GetText();
        }

        bool PasteKeyCommandCanHandler()
        {
            // Re-evaluated only when WPF's CommandManager raises RequerySuggested, because Command
            // ties CanExecuteChanged to that event.
            return Clipboard.ContainsText();
        }

        public ICommand ActivateCommand { get; private set; }

        void ActivateCommandHandler()
        {
            try
            {
                // A false return leaves quietly, with no message and IsLicenseFileExists
                // untouched; only a thrown exception shows an error and clears the flag.
                if (!Activator.SaveToFile(Key))
                    return;
            }
            catch
            {
                Activator.IsLicenseFileExists = false;
                Error("Ошибка сохранения файла лицензии.");
                return;
            }

            Activator.IsLicenseFileExists = true;
            Information("Активация успешно выполнена.");
        }

        void Error(string text)
        {
            MessageBox.Show(text, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        void Information(string text)
        {
            MessageBox.Show(text, "Информация", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        bool ActivateCommandCanHandler()
        {
            return IsActivated;
        }

        /// <summary>
        ///     Clears the System clipboard and tries to set its data as text.
        /// </summary>
        /// <param name="s">
        ///     [Required/Valid Input] The string to be copied to the clipboard.
        /// </param>
        public static void ClipboardSetText(string s)
        {
            // Clipboard calls can throw when another process holds the clipboard open.
            // SetDataObject is a second attempt, and if it also fails the copy is dropped without
            // notice.
            try
            {
                Clipboard.SetText(s);
            }
            catch (Exception)
            {
                try
                {
                    Clipboard.SetDataObject(s);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
