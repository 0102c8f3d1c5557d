/*
 * Base view model for a databoard tile that connects the tile model to live measurement streams of
 * the current session and passes them to overridable hooks. For the tile's first measurement
 * identifier, and for the second when its type is not None, it subscribes to MeasurementReceived
 * and the MeasurementReset event, both observed on the main thread context, and keeps each
 * subscription in a dictionary keyed by identifier. These subscriptions are rebuilt when the
 * session changes, when the model changes or when a measurement-related model property changes,
 * and a managed dispose disposes them. Background-mode and display-unit messages replay a reset
 * for every registered identifier. The model's size changes reach OnDataboardTileSizeChanged.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Databoard
{
    using Common.Data;
    using Data;
    using Data.DataBoards;
    using Data.Model;
    using Threading;
    using UI.Message;
    using UI.ViewModels;

    public class DataboardTileViewModel : ViewModel<DataboardTile>
    {
        /// <summary>
        /// Subscription to each identifier's MeasurementReceived stream; disposing an entry stops
        /// calls to OnMeasurementDataChanged for that identifier.
        /// </summary>
        readonly Dictionary<MeasurementIdentifier, IDisposable> _measurementObservables = new Dictionary<MeasurementIdentifier, IDisposable>();
        /// <summary>
        /// Subscription to each identifier's MeasurementReset event; its keys are also the
        /// identifiers that get a reset when one of the messages below arrives.
        /// </summary>
        readonly Dictionary<MeasurementIdentifier, IDisposable> _measurementResetObservables = new Dictionary<MeasurementIdentifier, IDisposable>(); 
        public DataboardTileViewModel(DataboardTile databoardTile) : base(databoardTile)
        {
            // Subscribing and then calling the handler with the current session registers the tile
            // at once, without waiting for the first session change.
            GetSessionManager().SessionChanged += OnSessionChanged;
            OnSessionChanged(this, new SessionChangedEventArgs(GetSessionManager().CurrentSession, null));
            IncreaseCommand = new BaseCommand(OnIncreaseSize);
            DecreaseCommand = new BaseCommand(OnDecreaseSize);
            RemoveCommand = new BaseCommand(OnRemove);
            SelectCommand = new BaseCommand(OnSelect);
            // A reset is replayed for each registered identifier only when a model is present and
            // the application is not in background mode at the time the message arrives.
            MessageHelper.Subscribe<BackgroundModeMessage>(this, (sender, message) => { if (Model != null && VO2Application.BackgroundMode == false) foreach (var item in _measurementResetObservables.Keys) { OnMeasurementDataReset(item); } });
            // The unit hook runs first, then every registered identifier gets a reset.
            MessageHelper.Subscribe<DisplayMeasurementUnitChangedEvent>(this, (sender, message) => { OnDisplayMeasurementUnitChanged(); foreach (var item in _measurementResetObservables.Keys) { OnMeasurementDataReset(item); } });
        }

        public IBaseCommand IncreaseCommand { get; }
        public IBaseCommand DecreaseCommand { get; }
        public IBaseCommand RemoveCommand { get; }
        public IBaseCommand SelectCommand { get; }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            // Only a managed dispose detaches the session event, both message subscriptions and
            // all measurement subscriptions.
            if (disposing == false)
                return;

            GetSessionManager().SessionChanged -= OnSessionChanged;
            MessageHelper.Unsubscribe<BackgroundModeMessage>(this);
            MessageHelper.Unsubscribe<DisplayMeasurementUnitChangedEvent>(this);
            UnregisterFromSessionMeasurementDatas();
        }

        SessionManager GetSessionManager()
        {
            return VO2Application.Current.SessionManager;
        }

        void OnIncreaseSize()
        {
            Model?.IncreaseSize();
        }

        void OnDecreaseSize()
        {
            Model?.DecreaseSize();
        }

        void OnRemove()
        {
            Model?.Remove();
        }

        void OnSelect()
        {
            // DataboardViewCell reads the toggled value to bring the tile to the front and to
            // allow dragging it.
            if (Model != null)
                Model.IsSelected = !Model.IsSelected;
        }

        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            DataboardTile model = Model as DataboardTile;
            Session oldSession = e.OldSession;
            Session newSession = e.NewSession;

            // All subscriptions are dropped first so none stay tied to the old session's data;
            // with a null new session nothing is registered again.
            UnregisterFromSessionMeasurementDatas();

            if (model != null)
            {
                RegisterToSessionMeasurementDatas(newSession, model.MeasurementIdentifier);

                if (model.SecondMeasurementType != MeasurementType.None)
                    RegisterToSessionMeasurementDatas(newSession, model.SecondMeasurementIdentifier);
            }

            // Forwards to the protected overload with the sessions in (new, old) order.
            OnSessionChanged(newSession, oldSession);
        }

        protected virtual void OnSessionChanged(Session newSession, Session oldSesion)
        {
        }

        public virtual void OnUpdateTheme()
        {
        }

        void RegisterToSessionMeasurementDatas(Session session, MeasurementIdentifier identifier)
        {
            // Clears any existing pair for this identifier so at most one subscription of each
            // kind exists per key.
            UnregisterFromSessionMeasurementDatas(identifier);

            if (session == null)
                return;

            SessionData currentData = session.Data;
            MeasurementData measurementData = currentData.GetMeasurementsData(identifier);

            // When the session has no data for the identifier, nothing is subscribed and the tile
            // gets no callbacks for it.
            if (measurementData != null)
            {
                if (_measurementObservables.ContainsKey(identifier))
                {
                    _measurementObservables[identifier]?.Dispose();
                    _measurementObservables.Remove(identifier);
                }

                // Each batch of points is delivered on the main thread context; an error is
                // logged, and by Rx rules it also ends this subscription.
                _measurementObservables[identifier] = measurementData.MeasurementReceived
                    .ObserveOn(ThreadHelper.MainThreadContext)
                    .SubscribeOn(ThreadHelper.MainThreadContext)
                    .Subscribe(x => OnMeasurementDataChanged(identifier, x),
                    e => Common.Diagnostics.Log.Error("DataboardTileViewModel observable error:", e));

                if (_measurementResetObservables.ContainsKey(identifier))
                {
                    _measurementResetObservables[identifier]?.Dispose();
                    _measurementResetObservables.Remove(identifier);
                }

                // FromEventPattern attaches the handler on subscribe and detaches it when the
                // stored disposable is disposed.
                _measurementResetObservables[identifier] = Observable.FromEventPattern(h => measurementData.MeasurementReset += h, h => measurementData.MeasurementReset -= h)
                    .ObserveOn(ThreadHelper.MainThreadContext)
                    .SubscribeOn(ThreadHelper.MainThreadContext)
                    .Subscribe(x => OnMeasurementDataReset(identifier),
                    e => Common.Diagnostics.Log.Error("DataboardTileViewModel reset observable error:", e));
            }
        }

        void UnregisterFromSessionMeasurementDatas(MeasurementIdentifier identifier)
        {
            // The entry is removed before it is disposed, so it is already out of the dictionary
            // even if Dispose throws.
            if (_measurementObservables.ContainsKey(identifier))
            {
                var disposable = _measurementObservables[identifier];
                _measurementObservables.Remove(identifier);
                disposable?.Dispose();
            }

            if (_measurementResetObservables.ContainsKey(identifier))
            {
                var disposable = _measurementResetObservables[identifier];
                _measurementResetObservables.Remove(identifier);
                disposable?.Dispose();
            }
        }

        void UnregisterFromSessionMeasurementDatas()
        {
            // Enumeration completes before Clear, so the dictionary is not modified while it is
            // being iterated.
            foreach (var item in _measurementObservables.Values)
            {
                item?.Dispose();
            }

            _measurementObservables.Clear();

            foreach (var item in _measurementResetObservables.Values)
            {
                item?.Dispose();
            }

            _measurementResetObservables.Clear();
        }

        protected override void OnModelChanged(DataboardTile newModel, DataboardTile oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            Session currentSession = GetSessionManager().CurrentSession;

            if (oldModel != null)
            {
                // Drops subscriptions for the old tile's identifiers and stops its size
                // notifications before the new tile is registered.
                UnregisterFromSessionMeasurementDatas();
                oldModel.SizeChanged -= TileSizeChanged;
            }

            if (newModel != null)
            {
                RegisterToSessionMeasurementDatas(currentSession, newModel.MeasurementIdentifier);

                if (newModel.SecondMeasurementType != MeasurementType.None)
                    RegisterToSessionMeasurementDatas(GetSessionManager().CurrentSession, newModel.SecondMeasurementIdentifier);

                newModel.SizeChanged += TileSizeChanged;
                // Calls the size hook once with an empty old size (0×0), so subclasses start from
                // the new tile's size.
                OnDataboardTileSizeChanged(newModel.Size, new Size());
            }
        }

        protected override void OnModelPropertyChanged(string propertyName)
        {
            base.OnModelPropertyChanged(propertyName);

            // A change to either measurement's identifier, channel or type rebuilds all
            // subscriptions from scratch against the current session.
            switch (propertyName)
            {
                case nameof(DataboardTile.MeasurementIdentifier):
                case nameof(DataboardTile.MeasementChannel):
                case nameof(DataboardTile.MeasurementType):
                case nameof(DataboardTile.SecondMeasurementIdentifier):
                case nameof(DataboardTile.SecondMeasementChannel):
                case nameof(DataboardTile.SecondMeasurementType):
                    UnregisterFromSessionMeasurementDatas();
                    RegisterToSessionMeasurementDatas(GetSessionManager().CurrentSession, Model.MeasurementIdentifier);

                    if (Model.SecondMeasurementType != MeasurementType.None)
                        RegisterToSessionMeasurementDatas(GetSessionManager().CurrentSession, Model.SecondMeasurementIdentifier);

                    break;
            }
        }

        /// <summary>
        /// Receives, on the main thread, each batch of points from MeasurementReceived for the
        /// given identifier; does nothing by default.
        /// </summary>
        protected virtual void OnMeasurementDataChanged(MeasurementIdentifier identifier, IEnumerable<MeasurementDataPoint> measurementsData)
        {
        }

        /// <summary>
        /// Called after an identifier's data is reset, and also replayed for all registered
        /// identifiers on background-mode and unit-change messages.
        /// </summary>
        protected virtual void OnMeasurementDataReset(MeasurementIdentifier measurementIdentifier)
        {
        }

        protected virtual void OnDisplayMeasurementUnitChanged()
        {
        }

        /// <summary>
        /// Adapts the model's SizeChanged event to the (new, old) hook.
        /// </summary>
        void TileSizeChanged(object sender, DataboardTileSizeChangedEventArgs e)
        {
            OnDataboardTileSizeChanged(e.NewSize, e.OldSize);
        }

        protected virtual void OnDataboardTileSizeChanged(Size newSize, Size oldSize)
        {
        }
    }
}
