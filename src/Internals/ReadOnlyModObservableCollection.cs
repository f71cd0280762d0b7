/*
 * A read-only view of a ModObservableCollection that passes BeforeClear and change subscriptions
 * straight to the wrapped list, so collection changes can be subscribed through a public event.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace TwoGSMModems.Internals
{
    internal sealed class ReadOnlyModObservableCollection<T> : ReadOnlyObservableCollection<T>
    {
        private ModObservableCollection<T> list;

        public ReadOnlyModObservableCollection(ModObservableCollection<T> list) : base(list)
        {
            this.list = list;
        }

        public event Action BeforeClear
        {
            add { list.BeforeClear += value; }
            remove { list.BeforeClear -= value; }
        }

        public event NotifyCollectionChangedEventHandler Changed
        {
            // Handlers attach to the inner list, so the sender they receive is that list, not this
            // wrapper.
            add { list.CollectionChanged += value; }
            remove { list.CollectionChanged -= value; }
        }
    }
}
