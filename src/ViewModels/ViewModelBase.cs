/*
 * Base for view models. SetField stores a value and raises PropertyChanged only when the value
 * differs by EqualityComparer<T>.Default. It returns whether it did, and callers use that to run
 * follow-up logic only on real changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TwoGSMModems.ViewModels
{
    class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

}
