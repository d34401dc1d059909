/*
 * Keeps an observable list of mapped view items in step with a source
 * ReadOnlyObservableCollection. Setting Source subscribes to its change events and passes each
 * included item through map. Each source item is stored with its view item in mappedItems, and the
 * view item is inserted at the position chosen by comparer. Add, Remove, Replace and Reset events
 * go to Backend_Add, Backend_Remove and Backend_Reset. Dispose only unsubscribes, so the view
 * keeps whatever it holds at that point.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Helpers {
	/// <summary>
	/// A view to a ReadOnlyObservableCollection which maps data in real-time.
	/// <br/> You can dispose the backing mechanism to stop updating the view.
	/// </summary>
	public class DataView<T, U> : ObservableCollection<U>, IDisposable {

		/// <summary>
		/// Setting a different comparer re-sorts the view. It clears the view and reinserts the
		/// mappedItems values in dictionary order, so items added only through AddSorted are not
		/// reinserted.
		/// </summary>
		public Func<U, IComparable> Comparer {
			get => comparer;
			set {
				if (comparer == value) return;
				comparer = value;
				var oldItems = mappedItems.Values.ToList();
				Clear();
				foreach(var item in oldItems) {
					internalInsert(item);
				}
			}
		}

		private ReadOnlyObservableCollection<T> source;
		public ReadOnlyObservableCollection<T> Source {
			set {
				if (source == value) return;
				// When switching away from an old source, its handler is detached and its mappings
				// are dropped. The view itself is cleared in either branch: here when a new source
				// follows, or by the final else when the new value is null.
				if(source != null) {
					((System.Collections.Specialized.INotifyCollectionChanged)source).CollectionChanged -= Backend_CollectionChanged;
					mappedItems.Clear();
					if (value != null) Clear(); // Avoids the callback back-resetting us
				}
				source = value;
				if (source != null) {
					((System.Collections.Specialized.INotifyCollectionChanged)value).CollectionChanged += Backend_CollectionChanged;
					foreach (var item in value) {
						if (include(item)) Backend_Add(item);
					}
				}
				else Clear();
			}
			get => source;
		}

		/// <summary>
		/// Keyed by source item, so source items must be distinct. A duplicate or null key makes
		/// Dictionary.Add throw inside Backend_Add.
		/// </summary>
		private readonly Dictionary<T, U> mappedItems = new Dictionary<T, U>();
		private readonly Func<T, U> map;
		private Func<U, IComparable> comparer;
		private readonly Func<T, bool> include;
		private Func<U, bool> shouldRemove;

		/// <summary>
		/// include defaults to accepting every item and shouldRemove defaults to removing every
		/// item. Source is assigned last so that the initial load already sees map, comparer and
		/// include.
		/// </summary>
		public DataView(Func<T,U> map = null, ReadOnlyObservableCollection<T> source = null, 
			Func<U, IComparable> comparer = null, Func<T, bool> include = null, 
			Func<U, bool> shouldRemove = null) : base() {
			bool include_all(T item) => true;
			bool remove_all(U item) => true;
			this.map = map;
			this.comparer = comparer;
			this.include = include ?? include_all;
			this.shouldRemove = shouldRemove ?? remove_all;
			Source = source;
		}

		/// <summary>
		/// Move has no case because the view's order comes from comparer, not from source
		/// positions.
		/// </summary>
		private void Backend_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			switch (e.Action) {
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					foreach (T item in e.NewItems) {
						if(include(item)) Backend_Add(item);
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					foreach (T item in e.OldItems) {
						Backend_Remove(item);
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					foreach (T item in e.OldItems) Backend_Remove(item);
					foreach (T item in e.NewItems) {
						if(include(item)) Backend_Add(item);
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					Backend_Reset();
					break;
			}
		}

		/// <summary>
		/// Does a linear scan for the first item whose key is at least the new key, then inserts
		/// before it, so equal keys go ahead of existing ones. For keys [1,3,5], inserting 3 lands
		/// at index 1. With no comparer, the loop runs to Count and the item is appended.
		/// </summary>
		private int internalInsert(U item) {
			var compareValue = comparer?.Invoke(item);
			int index = 0;
			for (; index < this.Count; index++) {
				if (comparer != null && comparer(this[index]).CompareTo(compareValue) >= 0) {
					break;
				}
			}
			this.Insert(index, item);
			return index;
		}

		private void Backend_Add(T item) {
			var viewItem = map(item);
			mappedItems.Add(item, viewItem);
			internalInsert(viewItem);
		}

		private void Backend_Remove(T item) {
			if(mappedItems.TryGetValue(item, out var viewItem)) {
				// When shouldRemove returns false, the view item stays visible but its mapping is
				// still dropped, so it is no longer tracked.
				if (shouldRemove(viewItem)) Remove(viewItem);
				mappedItems.Remove(item);
			}
		}

		private void Backend_Reset() {
			mappedItems.Clear();
			Clear();
		}

		/// <summary>
		/// Re-applies include after its criteria have changed. Mappings are copied with ToList
		/// because Backend_Remove edits the dictionary during the loop. Then every source item that
		/// is now included but unmapped is added. Source must be non-null here.
		/// </summary>
		public void ReloadIncludes() {
			foreach(var mapping in mappedItems.ToList()) {
				if (!include(mapping.Key)) Backend_Remove(mapping.Key);
			}
			foreach(var item in source) {
				if (!mappedItems.ContainsKey(item) && include(item)) Backend_Add(item);
			}
		}

		public void Dispose() {
			if (source != null)
				((System.Collections.Specialized.INotifyCollectionChanged)source).CollectionChanged -= Backend_CollectionChanged;
		}

		/// <summary>
		/// Inserts in sorted position without a mapping entry. Only Reset, a Source change or a
		/// Comparer change removes such an item.
		/// </summary>
		internal void AddSorted(U item) {
			internalInsert(item);
		}
	}
}
