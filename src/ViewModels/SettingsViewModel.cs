/*
 * Settings dialog view model. It loads saved settings into itself and into two
 * ModemSettingsViewModel instances, one for the incoming modem and one for the outgoing. It feeds
 * both the same read-only lists of detected modems and serial port names, and saves everything
 * back on Apply. A ModemsSearcher runs from construction until the view closes. Each update is
 * queued to the UI thread, where both lists are rebuilt, which drives the selection logic in the
 * two modem view models.
 */
using System;
using System.Windows.Input;
using TwoGSMModems.Internals;
using TwoGSMModems.Models;
using System.Collections.Generic;
using System.IO.Ports;
using TwoGSMModems.Properties;
using System.Windows;

namespace TwoGSMModems.ViewModels
{
    sealed class SettingsViewModel : ViewModelBase
    {
        ModemSettingsViewModel modemSettingsViewModelIn;
        ModemSettingsViewModel modemSettingsViewModelOut;
        string localAbonentPhone;
        bool fullDetailsLog;

        ModObservableCollection<String> comPorts;
        ReadOnlyModObservableCollection<String> comPortsRO;
        ModObservableCollection<ModemInfo> modems;
        ReadOnlyModObservableCollection<ModemInfo> modemsRO;
        ModemsSearcher modemsSearcher = new ModemsSearcher();
        ModemsManager modemsManager;

        public SettingsViewModel(ISettingsView settingsView, ModemsManager modemsManager, ModemSettingsViewModel modemSettingsViewModelIn, ModemSettingsViewModel modemSettingsViewModelOut)
        {
            this.modemsManager = modemsManager;
            settingsView.ViewClosing += SettingsView_ViewClosing;
            this.modemSettingsViewModelIn = modemSettingsViewModelIn;
            this.modemSettingsViewModelOut = modemSettingsViewModelOut;
            SetupCommands();
            var settings = TwoGSMModems.Properties.Settings.Default;
            this.localAbonentPhone = settings.LocalAbonentPhone;
            // Port names are set before Modems is attached, so UpdateSelectedModem returns early
            // here. No modem is matched until the first search result arrives.
            modemSettingsViewModelIn.CommandPortName = settings.CommandPortIn;
            modemSettingsViewModelIn.AudioPortName = settings.AudioPortIn;
            modemSettingsViewModelOut.CommandPortName = settings.CommandPortOut;
            modemSettingsViewModelOut.AudioPortName = settings.AudioPortOut;
            this.fullDetailsLog = settings.FullDetailsLog;
            comPorts = new ModObservableCollection<string>();
            comPortsRO = new ReadOnlyModObservableCollection<string>(comPorts);
            modems = new ModObservableCollection<ModemInfo>();
            modemsRO = new ReadOnlyModObservableCollection<ModemInfo>(modems);
            // Both modem view models share the same two collections, so one refresh updates both
            // sides.
            modemSettingsViewModelIn.Modems = modemsRO;
            modemSettingsViewModelIn.ComPorts = comPortsRO;
            modemSettingsViewModelOut.Modems = modemsRO;
            modemSettingsViewModelOut.ComPorts = comPortsRO;
            modemsSearcher.ModemsUpdated += ModemsSearcher_ModemsUpdated;
            // Started only after the handler and both collections exist, since an update may
            // arrive at any time after this.
            modemsSearcher.Start();
        }


        public string LocalAbonentPhone
        {
            get { return localAbonentPhone; }
            set { SetField(ref localAbonentPhone, value, nameof(LocalAbonentPhone)); }
        }

        public bool FullDetailsLog
        {
            get { return fullDetailsLog; }
            set { SetField(ref fullDetailsLog, value, nameof(FullDetailsLog)); }
        }

        private void SetupCommands()
        {
            ApplySettingsCommand = new Command(ApplySettingsCommandHandler);
        }

        public ICommand ApplySettingsCommand { get; private set; }

        void ApplySettingsCommandHandler()
        {
            // Each of these five values must be non-null here; Trim on null throws before anything
            // is saved.
            string localAbonentPhone = this.localAbonentPhone.Trim();
            string commandPortNameIn = modemSettingsViewModelIn.CommandPortName.Trim();
            string audioPortNameIn = modemSettingsViewModelIn.AudioPortName.Trim();
            string commandPortNameOut = modemSettingsViewModelOut.CommandPortName.Trim();
            string audioPortNameOut = modemSettingsViewModelOut.AudioPortName.Trim();
            var settings = TwoGSMModems.Properties.Settings.Default;
            settings.LocalAbonentPhone = localAbonentPhone;
            settings.CommandPortIn = commandPortNameIn;
            settings.AudioPortIn = audioPortNameIn;
            settings.CommandPortOut = commandPortNameOut;
            settings.AudioPortOut = audioPortNameOut;
            settings.FullDetailsLog = fullDetailsLog;
            settings.Save();
            Log.Info($"Settings saved: {localAbonentPhone},{commandPortNameIn}:{audioPortNameIn},{commandPortNameOut}:{audioPortNameOut},{fullDetailsLog}");
            // Called after Save, once the new values are persisted.
            modemsManager.UpdatePortNamesFromSettings();
        }

        void ModemsSearcher_ModemsUpdated(IEnumerable<ModemInfo> newModems)
        {
            // Queued to the UI dispatcher because the collections are bound and watched by the
            // modem view models. When Application.Current is null, the update is dropped.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var ports = SerialPort.GetPortNames();

                // Reads the saved setting, so an unapplied change to FullDetailsLog takes effect
                // only after Apply.
                if (Settings.Default.FullDetailsLog)
                {
                    String s = "Modems & Ports Updated: \n";
                    foreach (var e in newModems)
                        s += e.ToString() + "\n";
                    foreach (var e in ports)
                        s += e + " ";
                    Log.Info(s + "\n");
                }

                // Clearing modems drops each side's selection, and each Add re-runs the match, so
                // a modem that is still present is selected again. Clearing comPorts triggers the
                // save and restore of the chosen port names.
                modems.Clear();
                foreach (var e in newModems)
                    modems.Add(e);
                comPorts.Clear();
                foreach (var e in ports)
                    comPorts.Add(e);
            }));
        }

        void SettingsView_ViewClosing()
        {
            // Unsubscribed before Stop, so no update delivered while stopping reaches this view
            // model.
            modemsSearcher.ModemsUpdated -= ModemsSearcher_ModemsUpdated;
            modemsSearcher.Stop();
        }
    }
}
