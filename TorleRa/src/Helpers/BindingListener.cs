/*
 * Builds chains of listeners that follow a value through nested objects and report when any part
 * of the path changes. FromObject starts a chain on one source, and each Listen adds a stage that
 * takes the values the previous stage reports as its own items and derives a new value from each.
 * Stages pass values downstream through RegisterValue and UnregisterValue as they appear and
 * disappear. BindingTriggered is forwarded from stage to stage, and Then attaches the final
 * callback. Each stage keeps an item-to-value map, so a changed value is withdrawn downstream
 * before its replacement is reported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace TorleRa.Helpers
{
    public static class BindingListener
    {
        /// <summary>
        /// Returns the same stage it subscribed to, so disposing the result runs that stage's
        /// Dispose.
        /// </summary>
        public static IDisposable Then<T>(this IValueProducer<T> listener, Action action)
        {
            listener.BindingTriggered += action;
            return listener;
        }

        /// <summary>
        /// Registering the source right away runs getValue once, so the first value is stored and
        /// reported before the chain is returned.
        /// </summary>
        public static IValueProducer<TValue> FromObject<TSource, TValue>(TSource source, Func<TSource, TValue> getValue)
            where TSource : INotifyPropertyChanged
        {
            var listener = new BindingListener<TSource, TValue>(getValue);
            listener.RegisterItem(source);
            return listener;
        }

        /// <summary>
        /// Used when the previous stage yields collections: every member of every reported
        /// collection becomes an item of the wrapper, and membership is kept current through
        /// CollectionChanged. Values the previous stage already holds are registered at once, so
        /// the chain may be built after the source is populated.
        /// </summary>
        public static IValueProducer<TValue> Listen<TSource, TValue>(this IValueProducer<ObservableCollection<TSource>> listener, Func<TSource, TValue> getValue)
        {
            // Holds the members registered for each watched collection, so a collection holding
            // [a, a] registers a only once and removal knows exactly what to drop.
            var registeredItems = new Dictionary<ObservableCollection<TSource>, HashSet<TSource>>();

            var wrapper = new BindingListener<TSource, TValue>(getValue);
            listener.BindingTriggered += wrapper.TriggerBinding;
            listener.RegisterValue += RegisterCollection;
            listener.UnregisterValue += UnregisterCollection;
            foreach (var item in listener.RegisteredValues)
            {
                RegisterCollection(item);
            }
            return wrapper;

            void RegisterCollection(ObservableCollection<TSource> obj)
            {
                // A collection reported twice is subscribed only once.
                if (registeredItems.TryGetValue(obj, out var set))
                    return;

                set = registeredItems[obj] = new HashSet<TSource>();
                obj.CollectionChanged += Obj_CollectionChanged;

                foreach (var item in obj)
                {
                    if (set.Add(item))
                        wrapper.RegisterItem(item);
                }
            }

            void UnregisterCollection(ObservableCollection<TSource> obj)
            {
                if (!registeredItems.TryGetValue(obj, out var set))
                    return;

                registeredItems.Remove(obj);
                obj.CollectionChanged -= Obj_CollectionChanged;

                foreach (var item in set)
                    wrapper.UnregisterItem(item);
            }

            void Obj_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
            {
                // Reset carries no item lists, so every tracked member is dropped and the
                // collection's current contents are registered again.
                if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    var source = (ObservableCollection<TSource>)sender;
                    UnregisterCollection(source);
                    RegisterCollection(source);
                }
                else
                {
                    // Replace and Move fill both lists, so old items are removed before new ones
                    // are added. The collection's set follows, so UnregisterCollection drops
                    // exactly the items it holds now.
                    var set = registeredItems[(ObservableCollection<TSource>)sender];
                    if (args.OldItems != null)
                    {
                        foreach (TSource item in args.OldItems)
                            if (set.Remove(item))
                                wrapper.UnregisterItem(item);
                    }
                    if (args.NewItems != null)
                    {
                        foreach (TSource item in args.NewItems)
                            if (set.Add(item))
                                wrapper.RegisterItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// The previous stage's values are this stage's items, one to one, so register and
        /// unregister events map straight onto the wrapper.
        /// </summary>
        public static IValueProducer<TValue> Listen<TSource, TValue>(this IValueProducer<TSource> listener, Func<TSource, TValue> getValue)
        {
            var wrapper = new BindingListener<TSource, TValue>(getValue);
            listener.RegisterValue += wrapper.RegisterItem;
            listener.UnregisterValue += wrapper.UnregisterItem;
            listener.BindingTriggered += wrapper.TriggerBinding;

            foreach (var item in listener.RegisteredValues)
            {
                wrapper.RegisterItem(item);
            }
            return wrapper;
        }
    }

    /// <summary>
    /// One stage of a chain: items come in, one derived value per item goes out, and any item
    /// raising PropertyChanged is re-read when it fires.
    /// </summary>
    class BindingListener<TItem, TValue> : IValueProducer<TValue>, IDisposable
    {
        /// <summary>
        /// The set keeps each item to a single PropertyChanged subscription, even when it is
        /// registered more than once.
        /// </summary>
        private readonly HashSet<INotifyPropertyChanged> registeredItems = new HashSet<INotifyPropertyChanged>();
        /// <summary>
        /// Keyed by item, so equal items share one entry and one reported value.
        /// </summary>
        private readonly Dictionary<TItem, TValue> values = new Dictionary<TItem, TValue>();
        private readonly Func<TItem, TValue> getValue;

        public BindingListener(Func<TItem, TValue> getValue)
        {
            this.getValue = getValue;
        }

        public event Action<TValue> RegisterValue;

        public event Action<TValue> UnregisterValue;

        // Null values are left out, as RegisterValue never reports them.
        public IEnumerable<TValue> RegisteredValues => values.Values.Where(v => v != null);

        public event Action BindingTriggered;

        public void TriggerBinding()
        {
            BindingTriggered?.Invoke();
        }

        /// <summary>
        /// An item without change notification still gets its value computed once, but it is never
        /// re-read.
        /// </summary>
        public void RegisterItem(TItem item)
        {
            if (item is INotifyPropertyChanged changed && registeredItems.Add(changed))
            {
                changed.PropertyChanged += Item_PropertyChanged;
            }

            CheckValue(item);
        }

        /// <summary>
        /// The binding is triggered even when the item was unknown.
        /// </summary>
        public void UnregisterItem(TItem item)
        {
            if (item is INotifyPropertyChanged changed && registeredItems.Remove(changed))
            {
                changed.PropertyChanged -= Item_PropertyChanged;
            }

            // The item's value is dropped. A null value was never reported through RegisterValue,
            // so it is not reported as removed.
            if (values.Remove(item, out var oldValue) && oldValue != null)
            {
                UnregisterValue?.Invoke(oldValue);
            }

            TriggerBinding();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckValue((TItem)sender);
        }

        /// <summary>
        /// A value is reported only when it differs by Equals. For example, a stored "x" followed
        /// by "y" reports "x" as removed and "y" as added, then triggers. A first value of null is
        /// stored and triggers, but it is not reported.
        /// </summary>
        private void CheckValue(TItem item)
        {
            var value = getValue(item);

            var found = values.TryGetValue(item, out var oldValue);
            if (!found || !Equals(value, oldValue))
            {
                if (found && oldValue != null)
                    UnregisterValue?.Invoke(oldValue);
                values[item] = value;
                if (value != null)
                    RegisterValue?.Invoke(value);
                TriggerBinding();
            }
        }

        /// <summary>
        /// Removals are reported before the unsubscribing, so later stages drop the items this
        /// stage gave them.
        /// </summary>
        public void Dispose()
        {
            // Every stored value is reported as removed here, but null ones, which were never
            // registered.
            foreach (var item in values)
            {
                if (item.Value != null)
                    UnregisterValue?.Invoke(item.Value);
            }
            values.Clear();

            foreach (var item in registeredItems)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            registeredItems.Clear();
        }
    }
}
