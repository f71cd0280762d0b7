/*
 * An ObservableCollection that raises BeforeClear while the items are still present, because the
 * Reset notification from Clear carries no old items.
 */
using System;
using System.Collections.ObjectModel;

namespace TwoGSMModems.Internals
{
    internal sealed class ModObservableCollection<T> : ObservableCollection<T>
    {
        public event Action BeforeClear;

        protected override void ClearItems()
        {
            if (BeforeClear != null)
            {
                BeforeClear();
            }

            base.ClearItems();
        }
    }
}
