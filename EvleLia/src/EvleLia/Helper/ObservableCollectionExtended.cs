/*
 * Collection that also raises its own PropertyChanged whenever a property changes on any item it
 * holds. Each override keeps the item subscriptions in step with the contents: it subscribes on
 * insert or replace and unsubscribes on remove, replace or clear.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EvleLia.Helper;

public class ObservableCollectionExtended<T> : ObservableCollection<T> where T : INotifyPropertyChanged
{
	// Methods
	protected override void ClearItems()
	{
		// Unsubscribing has to happen before base.ClearItems, because Items is empty afterwards
		// and removed items would keep raising events.
		foreach (T item in this.Items)
		{
			item.PropertyChanged -= ItemPropertyChanged;
		}
		base.ClearItems();
	}

	protected override void InsertItem(int index, T item)
	{
		item.PropertyChanged += ItemPropertyChanged;
		base.InsertItem(index, item);
	}

	protected override void RemoveItem(int index)
	{
		this[index].PropertyChanged -= ItemPropertyChanged;
		base.RemoveItem(index);
	}

	protected override void SetItem(int index, T item)
	{
		// The outgoing item is unsubscribed before base.SetItem replaces it at the same index.
		this[index].PropertyChanged -= ItemPropertyChanged;
		item.PropertyChanged += ItemPropertyChanged;
		base.SetItem(index, item);
	}

	protected void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// The item's own event args are passed on unchanged, so listeners see the item's property
		// name, not the collection's.
		OnPropertyChanged(e);
	}
}
