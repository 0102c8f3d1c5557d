/*
 * Keeps a read-only observable list of view models in step with a source of models. A factory
 * creates one view model per model, and each view model is cached by its model. The constructor
 * fills the list. If the source raises CollectionChanged and listening is on, every add, remove,
 * replace, move or reset is copied onto the inner list and the cache. Dispose detaches from the
 * source, unlinks the view models and empties both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace CYMENIA.UI.ViewModels
{
    public class ViewModelCollection<TViewModel, TModel> : ReadOnlyObservableCollection<TViewModel>, IDisposable
        where TViewModel : class, IViewModel<TModel>
        where TModel : class
    {
        readonly Func<TModel, TViewModel> _viewModelCreateFunction;
        INotifyCollectionChanged _sourceNotifyCollectionChanged;
        /// <summary>
        /// The cache is keyed by model equality, so equal models share one view model instance.
        /// </summary>
        readonly Dictionary<TModel, TViewModel> _viewModelsByModel;

        public ViewModelCollection(IEnumerable<TModel> source, Func<TModel, TViewModel> viewModelCreateFunction, bool doListenForCollectionChanged = true)
            : base(new ObservableCollection<TViewModel>())
        {
            if (source == null)
                throw new NullReferenceException(nameof(source));
            if (viewModelCreateFunction == null)
                throw new NullReferenceException(nameof(viewModelCreateFunction));

            // A source without change notification, or one passed with
            // doListenForCollectionChanged false, is copied only once, at construction.
            _sourceNotifyCollectionChanged = source as INotifyCollectionChanged;
            if (_sourceNotifyCollectionChanged != null && doListenForCollectionChanged)
            {
                // Unsubscribing first prevents a double subscription.
                _sourceNotifyCollectionChanged.CollectionChanged -= ModelsSourceCollectionChanged;
                _sourceNotifyCollectionChanged.CollectionChanged += ModelsSourceCollectionChanged;
            }

            _viewModelsByModel = new Dictionary<TModel, TViewModel>();
            _viewModelCreateFunction = viewModelCreateFunction;
            PopulateItems(source);
        }

        void PopulateItems(IEnumerable<TModel> modelsSourceCollection)
        {
            // Items is filled inside the delegate given to RunOnMainThread, not directly on the
            // calling thread.
            CYMENIA.Threading.ThreadHelper.RunOnMainThread(() =>
            {
                foreach (TModel x in modelsSourceCollection)
                {
                    TViewModel viewModel = GetViewModel(x);
                    if (viewModel != null)
                    {
                        viewModel.Model = x;
                        Items.Add(viewModel);
                    }
                }
            });
        }

        /// <summary>
        /// Returns null for a null model, or when the factory returns null, and callers then skip
        /// it. Otherwise it returns the cached view model, or creates, links and caches a new one.
        /// </summary>
        TViewModel GetViewModel(TModel model)
        {
            if (model == null)
                return null;

            TViewModel viewModel;
            if (_viewModelsByModel.TryGetValue(model, out viewModel))
                return viewModel;

            viewModel = _viewModelCreateFunction(model);
            if (viewModel != null)
            {
                viewModel.Model = model;
                _viewModelsByModel.Add(model, viewModel);
            }
            return viewModel;
        }

        void ModelsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Events from anything other than the source captured in the constructor are ignored.
            if (!ReferenceEquals(sender, _sourceNotifyCollectionChanged))
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    // New view models are inserted one after another from the reported start
                    // index. Two models added at index 2 land at 2 and 3. An index of -1, or one
                    // past the end, appends them instead.
                    int index = e.NewStartingIndex;
                    foreach (TModel x in e.NewItems)
                    {
                        TViewModel viewModel = GetViewModel(x);
                        if (viewModel != null)
                        {
                            if (index >= 0 && index <= Items.Count)
                                Items.Insert(index++, viewModel);
                            else
                                Items.Add(viewModel);
                        }
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (TModel item in e.OldItems)
                    {
                        var model = item;
                        // Finds the view model by a linear search that compares each Model with
                        // Equals. It is then unlinked from its model and removed from both the
                        // list and the cache.
                        TViewModel viewModel = this.FirstOrDefault(x => x.Model.Equals(model));
                        if (viewModel != null)
                        {
                            viewModel.Model = null;
                            Items.Remove(viewModel);
                            _viewModelsByModel.Remove(model);
                        }
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                {
                    foreach (TViewModel x in this)
                        x.Model = null;
                    Items.Clear();
                    _viewModelsByModel.Clear();
                    break;
                }
                case NotifyCollectionChangedAction.Replace:
                {
                    // Only the first old item and the first new item are used. The view model at
                    // OldStartingIndex stays in place and is pointed at the new model, and the
                    // cache key moves to match.
                    if (e.OldItems.Count < 1 || e.NewItems.Count < 1)
                        return;

                    TViewModel viewModel = Items[e.OldStartingIndex];
                    var oldSource = (TModel)e.OldItems[0];
                    var newSource = (TModel)e.NewItems[0];

                    _viewModelsByModel.Remove(oldSource);
                    _viewModelsByModel.Add(newSource, viewModel);
                    viewModel.Model = newSource;
                    break;
                }

                case NotifyCollectionChangedAction.Move:
                {
                    // Only one view model moves: it is taken from the old index and put back in at
                    // the new index.
                    TViewModel viewModel = Items[e.OldStartingIndex];
                    Items.RemoveAt(e.OldStartingIndex);
                    Items.Insert(e.NewStartingIndex, viewModel);
                    break;
                }
                default:
                    // Any other action is not handled and throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region Dispose pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Work is done only when disposing is true; a false argument returns at once.
            if (!disposing)
                return;

            if (_sourceNotifyCollectionChanged != null)
            {
                _sourceNotifyCollectionChanged.CollectionChanged -= ModelsSourceCollectionChanged;
                _sourceNotifyCollectionChanged = null;
            }

            // Models are unlinked while the view models can still be reached through the list.
            foreach (TViewModel x in this)
                x.Model = null;
            Items.Clear();
            _viewModelsByModel.Clear();
        }

        #endregion
    }
}
