/*
 * A titled group for grouped lists that is itself a collection of item view models. Its Model
 * holds the items. Every ICollection member is implemented explicitly and forwards to Model, so
 * callers reach the items only through the interface. Title raises change notifications through
 * SetProperty.
 */
using System.Collections;
using System.Collections.Generic;

namespace CYMENIA.UI.ViewModels
{
    public class ListViewGroupViewModel<TItemViewModel> : ViewModel<ICollection<TItemViewModel>>, ICollection<TItemViewModel>, IListViewGroupViewModel
    {
        string _title;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        #region ICollection<TItemModel> implementation

        /// <summary>
        /// Because these are explicit implementations, they are visible only through an ICollection
        /// or IEnumerable reference, which is how list controls enumerate.
        /// </summary>
        IEnumerator<TItemViewModel> IEnumerable<TItemViewModel>.GetEnumerator()
        {
            return Model.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Model.GetEnumerator();
        }

        /// <summary>
        /// Changes go straight to Model; no collection-change notification is raised here unless
        /// Model raises one itself.
        /// </summary>
        void ICollection<TItemViewModel>.Add(TItemViewModel item)
        {
            Model.Add(item);
        }

        void ICollection<TItemViewModel>.Clear()
        {
            Model.Clear();
        }

        bool ICollection<TItemViewModel>.Contains(TItemViewModel item)
        {
            return Model.Contains(item);
        }

        void ICollection<TItemViewModel>.CopyTo(TItemViewModel[] array, int arrayIndex)
        {
            Model.CopyTo(array, arrayIndex);
        }

        bool ICollection<TItemViewModel>.Remove(TItemViewModel item)
        {
            return Model.Remove(item);
        }

        int ICollection<TItemViewModel>.Count
        {
            get { return Model.Count; }
        }

        bool ICollection<TItemViewModel>.IsReadOnly
        {
            get { return Model.IsReadOnly; }
        }

        #endregion

        public ListViewGroupViewModel(ICollection<TItemViewModel> itemsSource = null)
            : base(itemsSource)
        {
            // The base constructor has already stored the null. Replacing it with an empty List
            // keeps the forwarding members from dereferencing null, and because it goes through
            // the Model setter, change notification fires.
            if(itemsSource == null)
            {
                Model = new List<TItemViewModel>();
            }
        }
    }
}
