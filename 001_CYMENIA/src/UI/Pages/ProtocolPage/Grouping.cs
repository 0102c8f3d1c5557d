/*
 * An observable list of items tagged with a group key, for grouped list display.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CYMENIA.UI.Pages.ProtocolPage
{
	public class Grouping<K, T> : ObservableCollection<T>
	{
		public K Key { get; private set; }

		public Grouping(K key, IEnumerable<T> items)
		{
			Key = key;
			// Adding through Items raises no change events while the list is filled.
			foreach (var item in items)
				this.Items.Add(item);
		}
	}
}
