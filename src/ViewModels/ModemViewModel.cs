/*
 * Mirrors one Modem's state into a bindable ModemState property. Init must be called to subscribe
 * before any state is reported.
 */
using TwoGSMModems.Models;
using System.Windows;
using System;

namespace TwoGSMModems.ViewModels
{
    sealed class ModemViewModel : ViewModelBase
    {
        ModemState modemState;
        Modem modem;

        public void Init(Modem modem)
        {
            this.modem = modem;
            this.modem.OnModemStateChanged += Modem_OnModemStateChanged;
        }

        public ModemState ModemState
        {
            get { return modemState; }
            set { SetField(ref modemState, value, nameof(ModemState)); }
        }

        void Modem_OnModemStateChanged(ModemState modemState)
        {
            // The update is queued to the UI dispatcher asynchronously; when Application.Current
            // is null, it is dropped.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ModemState = modemState;
                })
            );
        }
    }
}
