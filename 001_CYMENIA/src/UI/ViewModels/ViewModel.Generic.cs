/*
 * Base view model that wraps one model object and passes the model's own PropertyChanged events to
 * an overridable hook. Setting Model moves the event subscription from the old model to the new
 * one. Disposal clears Model, which releases that subscription.
 */
using System.ComponentModel;

namespace CYMENIA.UI.ViewModels
{
    public abstract class ViewModel<TModel> : ViewModel, IViewModel<TModel>
    {
        private TModel _model = default(TModel);

        protected ViewModel(TModel model = default(TModel)) 
        {
            Model = model;
        }

        public TModel Model
        {
            get { return _model; }
            set
            {
                TModel oldModel = _model;

                // When SetProperty returns false nothing else runs, so OnModelChanged and the
                // handler swap happen only on a reported change.
                if (!SetProperty(ref _model, value))
                    return;

                // OnModelChanged runs before the handlers are swapped, so the old model is still
                // subscribed during that call.
                OnModelChanged(_model, oldModel);

                {
                    var pc = oldModel as INotifyPropertyChanged;
                    if (pc != null)
                        pc.PropertyChanged -= ModelPropertyChanged;
                }

                {
                    var pc = _model as INotifyPropertyChanged;
                    if (pc != null)
                    {
                        // Removing the handler first keeps it attached at most once.
                        pc.PropertyChanged -= ModelPropertyChanged;
                        pc.PropertyChanged += ModelPropertyChanged;
                    }
                }
            }
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            Model = default(TModel);
        }

        protected virtual void OnModelChanged(TModel newModel, TModel oldModel)
        {
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnModelPropertyChanged(e.PropertyName);
        }

        protected virtual void OnModelPropertyChanged(string propertyName)
        {
        }
    }
}
