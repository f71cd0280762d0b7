/*
 * Keeps one modem's settings in sync two ways. Picking a detected modem fills in its command and
 * audio port names, and setting port names selects the detected modem with exactly that pair.
 * Change events from the shared Modems and ComPorts lists re-run the match, clear the selection,
 * or carry the chosen port names across a refill. The isUpdating flag stops the two directions
 * from feeding back into each other.
 */
using System;
using System.Collections.Generic;
using TwoGSMModems.Internals;
using TwoGSMModems.Models;
using System.Collections.Specialized;

namespace TwoGSMModems.ViewModels
{
    sealed class ModemSettingsViewModel : ViewModelBase
    {
        ReadOnlyModObservableCollection<ModemInfo> modems;
        ReadOnlyModObservableCollection<string> comPorts;
        ModemInfo selectedModem;
        string commandPortName, audioPortName;
        string commandPortNameTmp, audioPortNameTmp;
        bool isUpdating;

        public ReadOnlyModObservableCollection<ModemInfo> Modems
        {
            get { return modems; }
            set
            {
                modems = value;
                // Each assignment adds another handler; it is set once per dialog by
                // SettingsViewModel.
                modems.Changed += Modems_CollectionChanged;
            }
        }

        public ReadOnlyModObservableCollection<string> ComPorts
        {
            get { return comPorts; }
            set
            {
                comPorts = value;
                comPorts.BeforeClear += ComPorts_BeforeClear;
                comPorts.Changed += ComPorts_CollectionChanged;
            }
        }

        public ModemInfo SelectedModem
        {
            get { return selectedModem; }
            set
            {
                if (SetField(ref selectedModem, value, nameof(SelectedModem)))
                    SelectedModemChanged();
            }
        }

        public string CommandPortName
        {
            get { return commandPortName; }
            set
            {
                if (SetField(ref commandPortName, value, nameof(CommandPortName)))
                    UpdateSelectedModem();
            }
        }

        public string AudioPortName
        {
            get { return audioPortName; }
            set
            {
                if (SetField(ref audioPortName, value, nameof(AudioPortName)))
                    UpdateSelectedModem();
            }
        }

        void Modems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
                SelectedModem = null;
            else if (e.Action == NotifyCollectionChangedAction.Add)
                FindAndSetModem(e.NewItems as IEnumerable<ModemInfo>);
        }

        void ComPorts_BeforeClear()
        {
            commandPortNameTmp = commandPortName;
            audioPortNameTmp = audioPortName;
        }

        void ComPorts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // The names saved in ComPorts_BeforeClear are put back after the reset, so a
                // refreshed port list keeps the user's choice. SetField makes this a no-op when
                // nothing changed them.
                CommandPortName = commandPortNameTmp;
                AudioPortName = audioPortNameTmp;
            }
        }


        private void UpdateSelectedModem()
        {
            if (isUpdating)
                return;

            if (Modems == null)
                return;

            // Clearing first means that when no modem matches, the selection ends empty instead of
            // pointing at a modem whose ports differ. Example: with a detected modem on COM3 and
            // COM4, setting CommandPortName to COM3 while AudioPortName is COM4 clears the
            // selection and then picks that modem again. SelectedModemChanged then writes back the
            // same names, which SetField ignores.
            SelectedModem = null;
            FindAndSetModem(Modems);
        }

        private void FindAndSetModem(IEnumerable<ModemInfo> modems)
        {
            // Walks Modems and picks the first entry whose two port names both equal the current
            // ones, compared by ordinal string equality. With no match, the selection is left as
            // it is.
            foreach (var e in Modems)
            {
                if (e.CommandPortName == this.commandPortName && e.AudioPortName == this.audioPortName)
                {
                    SelectedModem = e;
                    return;
                }
            }
        }

        private void SelectedModemChanged()
        {
            if (SelectedModem == null)
                return;

            // Without this flag, the first assignment would call UpdateSelectedModem, which clears
            // SelectedModem before the next line reads it.
            isUpdating = true;
            CommandPortName = SelectedModem.CommandPortName;
            AudioPortName = SelectedModem.AudioPortName;
            isUpdating = false;
        }
    }
}
