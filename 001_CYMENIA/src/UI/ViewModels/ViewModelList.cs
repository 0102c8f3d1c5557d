/*
 * Builds a fixed list of view models from a sequence of models once, with the same
 * factory-and-cache scheme as the observable collection. Later changes to the source are never
 * tracked. Dispose unlinks each view model from its model and empties the list and the cache.
 */
using System;
using System.Collections.Generic;

namespace CYMENIA.UI.ViewModels
{
    class ViewModelList<TViewModel, TModel> : List<TViewModel>, IDisposable
        where TViewModel : class, IViewModel<TModel>
        where TModel : class
    {
        readonly Func<TModel, TViewModel> _viewModelCreateFunction;
        /// <summary>
        /// The cache is keyed by model equality, so equal models in the source get the same view
        /// model, which is added once for each time the model appears.
        /// </summary>
        readonly Dictionary<TModel, TViewModel> _viewModelsByModel;

        public ViewModelList(IEnumerable<TModel> source, Func<TModel, TViewModel> viewModelCreateFunction)
            : base(new List<TViewModel>())
        {
            if (source == null)
                throw new NullReferenceException(nameof(source));
            if (viewModelCreateFunction == null)
                throw new NullReferenceException(nameof(viewModelCreateFunction));

            _viewModelsByModel = new Dictionary<TModel, TViewModel>();
            _viewModelCreateFunction = viewModelCreateFunction;
            foreach (TModel x in source)
            {
                TViewModel viewModel = GetViewModel(x);
                if (viewModel != null)
                    Add(viewModel);
            }
        }

        TViewModel GetViewModel(TModel model)
        {
            if (model == null)
                return null;

            TViewModel viewModel;
            if (_viewModelsByModel.TryGetValue(model, out viewModel))
                return viewModel;

            // A null from the factory is not cached, so the model is skipped and the factory runs
            // again for any later equal model.
            viewModel = _viewModelCreateFunction(model);
            if (viewModel != null)
            {
                viewModel.Model = model;
                _viewModelsByModel.Add(model, viewModel);
            }
            return viewModel;
        }

        #region Dispose pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            foreach (TViewModel x in this)
                x.Model = null;
            Clear();
            _viewModelsByModel.Clear();
        }

        #endregion
    }
}
