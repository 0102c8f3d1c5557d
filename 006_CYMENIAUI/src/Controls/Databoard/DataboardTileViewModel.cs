/*
 * Connects a databoard tile to the live measurement streams of the current session and passes the
 * tile's own samples to empty virtual hooks that subclasses override. The constructor listens for
 * session changes and replays the current session at once. Each session, model or identifier
 * change disposes the subscriptions and subscribes again for the tile's first identifier, and for
 * its second one when the second type is not None. Samples go to OnMeasurementDataChanged on the
 * main thread context. Background-mode and unit-change messages call OnMeasurementDataReset for
 * each subscribed identifier, and disposal detaches everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.Data.Model;
using CYMENIA.UI.ViewModels;
using CYMENIA.Core.Message;
using CYMENIA.Util;
using CYMENIA.Threading;
using static CYMENIA.Core.Message.MessageHelper;

namespace CYMENIA.UI.Controls.Databoard
{
    public class DataboardTileViewModel : ViewModel<DataboardTile>
    {
        /// <summary>
        /// Picks the stream. Recorded mode needs a session and a type other than None. Received
        /// mode subscribes even when there is no session.
        /// </summary>
        private readonly DataboardValueMode _valueMode;
        private bool _isSessionActive = default;
        /// <summary>
        /// Holds one subscription per identifier. Its keys are also the list of identifiers that
        /// the message handlers reset.
        /// </summary>
        private readonly Dictionary<MeasurementIdentifier, IDisposable> _measurementObservables = new Dictionary<MeasurementIdentifier, IDisposable>();

        public DataboardTileViewModel(DataboardTile databoardTile, DataboardValueMode mode = DataboardValueMode.Recorded) : base(databoardTile)
        {
            _valueMode = mode;
            GetSessionManager().SessionChanged += OnSessionChanged;
            // Replays the current session with a null old session, so a tile created during an
            // existing session subscribes and gets the right IsSessionActive without waiting for
            // an event.
            OnSessionChanged(this, new SessionChangedEventArgs(GetSessionManager().CurrentSession, null));

            IncreaseCommand = new BaseCommand(OnIncreaseSize);
            DecreaseCommand = new BaseCommand(OnDecreaseSize);
            RemoveCommand = new BaseCommand(OnRemove);
            SelectCommand = new BaseCommand(OnSelect);


            // Resets only when a model exists and the message arrives while the UI is not in
            // background mode.
            Subscribe<BackgroundModeMessage>(this, (sender, message) =>
            {
                if (Model != null && !UIHelper.BackgroundMode)
                {
                    foreach (var identifier in _measurementObservables.Keys)
                    {
                        OnMeasurementDataReset(identifier);
                    }
                }
            });

            // The unit-change hook runs before the resets, so a subclass already knows the new
            // unit when each identifier is reset.
            Subscribe<DisplayMeasurementUnitChangedEvent>(this, (sender, message) =>
            {
                OnDisplayMeasurementUnitChanged();

                foreach (var identifier in _measurementObservables.Keys)
                {
                    OnMeasurementDataReset(identifier);
                }
            });
        }

        public IBaseCommand IncreaseCommand { get; }

        public IBaseCommand DecreaseCommand { get; }

        public IBaseCommand RemoveCommand { get; }

        public IBaseCommand SelectCommand { get; }

        public bool IsSessionActive
        {
            get => _isSessionActive;
            private set => SetProperty(ref _isSessionActive, value);
        }

        /// <summary>
        /// Only explicit disposal detaches handlers and subscriptions. The finalizer path stops
        /// after the base call.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            if (!disposing)
                return;

            GetSessionManager().SessionChanged -= OnSessionChanged;
            Unsubscribe<BackgroundModeMessage>(this);
            Unsubscribe<DisplayMeasurementUnitChangedEvent>(this);
            UnregisterFromSessionMeasurementDatas();
        }

        SessionManager GetSessionManager()
            => DefaultServiceLocator.Get<SessionManager>();

        SessionLiveDataManager GetSessionLiveDataManager()
            => DefaultServiceLocator.Get<SessionLiveDataManager>();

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
            // Reads Model once, so the null check and the toggle act on the same instance.
            var model = Model;
            if (model != null)
                model.IsSelected = !model.IsSelected;
        }

        void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            var databoardTile = Model;
            var oldSession = e.OldSession;
            var newSession = e.NewSession;

            // Detaches the state handler from the outgoing session so its later state changes no
            // longer touch IsSessionActive.
            if (oldSession != null)
                oldSession.StateChanged -= OnSessionStateChanged;

            UnregisterFromSessionMeasurementDatas();

            if (databoardTile != null)
            {
                // In Recorded mode a null new session makes the registration return without
                // subscribing, so the tile goes quiet until a session appears. Received mode
                // subscribes anyway.
                RegisterToSessionMeasurementDatas(newSession, databoardTile.MeasurementIdentifier);

                if (databoardTile.SecondMeasurementType != MeasurementType.None)
                    RegisterToSessionMeasurementDatas(newSession, databoardTile.SecondMeasurementIdentifier);
            }

            // The subclass hook runs after the subscriptions have been replaced and before the
            // state handler is attached.
            OnSessionChanged(newSession, oldSession);

            if (newSession != null)
            {
                // Removing the handler before adding it keeps a single handler even if the same
                // session is reported again.
                newSession.StateChanged -= OnSessionStateChanged;
                newSession.StateChanged += OnSessionStateChanged;
            }

            // A session in any state other than Recording, or no session, gives false.
            IsSessionActive = newSession != null && newSession.State == SessionState.Recording;
        }

        void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            // Takes the session from the event args, not from the sender.
            IsSessionActive = e.Session != null && e.Session.State == SessionState.Recording;
        }

        protected virtual void OnSessionChanged(Session newSession, Session oldSesion)
        { }

        public virtual void OnUpdateTheme()
        { }

        void RegisterToSessionMeasurementDatas(Session session, MeasurementIdentifier identifier)
        {
            // Subscriptions are keyed by identifier. If the first and second identifiers are
            // equal, the second registration replaces the first, so the hook fires once per batch.
            UnregisterFromSessionMeasurementDatas(identifier);

            // Stays null for any other mode value, and then no subscription is made.
            IObservable<IEnumerable<IMeasurementSample>> observable = null;

            if (_valueMode == DataboardValueMode.Recorded)
            {
                if (session == null || identifier.Type == MeasurementType.None)
                    return;

                if (_measurementObservables.ContainsKey(identifier))
                {
                    _measurementObservables[identifier]?.Dispose();
                    _measurementObservables.Remove(identifier);
                }
                observable = GetSessionLiveDataManager().MeasurementRecorded;
            }
            else if (_valueMode == DataboardValueMode.Received)
            {
                observable = GetSessionLiveDataManager().MeasurementReceived;
            }

            if (observable != null)
            {
                // ObserveOn makes both the hooks and the error log run on the main thread context.
                // After an error Rx ends the sequence, and nothing subscribes again until the next
                // registration.
                _measurementObservables[identifier] = observable.ObserveOn(ThreadHelper.MainThreadContext).SubscribeOn(ThreadHelper.MainThreadContext).Subscribe(x =>
                {
                    // The filter is lazy, so Any and the hook each re-filter the batch. Example: a
                    // batch holding samples for identifiers A and B, on a tile subscribed to both,
                    // calls the hook twice, each time with its own subset. A batch with no match
                    // calls nothing.
                    var data = x.Where(a => a.Identifier.Equals(identifier));

                    if (data.Any())
                        OnMeasurementDataChanged(identifier, data.AsEnumerable());
                },
                e =>
                {
                    Log.Error("DataboardTileViewModel observable error:", e);
                });
            }
        }

        void UnregisterFromSessionMeasurementDatas(MeasurementIdentifier identifier)
        {
            if (_measurementObservables.ContainsKey(identifier))
            {
                // Removes the entry before disposing it, so the dictionary never keeps a disposed
                // subscription.
                var observable = _measurementObservables[identifier];
                _measurementObservables.Remove(identifier);
                observable?.Dispose();
            }
        }

        void UnregisterFromSessionMeasurementDatas()
        {
            // Disposes every subscription first and clears afterwards, because removing entries
            // while enumerating Values would throw.
            foreach (var observable in _measurementObservables.Values)
                observable?.Dispose();

            _measurementObservables.Clear();
        }

        protected override void OnModelChanged(DataboardTile newModel, DataboardTile oldModel)
        {
            base.OnModelChanged(newModel, oldModel);
            // The current session is read once for the first identifier and read again for the
            // second.
            var session = GetSessionManager().CurrentSession;

            if (oldModel != null)
            {
                // The existing subscriptions belong to the old model's identifiers, so all of them
                // are dropped.
                UnregisterFromSessionMeasurementDatas();
                oldModel.SizeChanged -= TileSizeChanged;
            }

            if (newModel != null)
            {
                RegisterToSessionMeasurementDatas(session, newModel.MeasurementIdentifier);
                if (newModel.SecondMeasurementType != MeasurementType.None)
                    RegisterToSessionMeasurementDatas(GetSessionManager().CurrentSession, newModel.SecondMeasurementIdentifier);

                newModel.SizeChanged += TileSizeChanged;
                // Reports the initial size as a change from Size.Zero so subclasses lay out
                // the tile once without a separate path.
                OnDataboardTileSizeChanged(newModel.Size, Xamarin.Forms.Size.Zero);
            }
        }

        protected override void OnModelPropertyChanged(string propertyName)
        {
            base.OnModelPropertyChanged(propertyName);

            // A change to any of these six properties rebuilds all subscriptions from the current
            // model.
            if (propertyName == nameof(DataboardTile.MeasurementIdentifier) ||
                propertyName == nameof(DataboardTile.MeasurementChannel) ||
                propertyName == nameof(DataboardTile.MeasurementType) ||
                propertyName == nameof(DataboardTile.SecondMeasurementIdentifier) ||
                propertyName == nameof(DataboardTile.SecondMeasurementChannel) ||
                propertyName == nameof(DataboardTile.SecondMeasurementType))
            {
                UnregisterFromSessionMeasurementDatas();

                RegisterToSessionMeasurementDatas(GetSessionManager().CurrentSession, Model.MeasurementIdentifier);
                if (Model.SecondMeasurementType != MeasurementType.None)
                    RegisterToSessionMeasurementDatas(GetSessionManager().CurrentSession, Model.SecondMeasurementIdentifier);
            }
        }

        /// <summary>
        /// Receives only the samples whose identifier equals the one given, on the main thread
        /// context, and never an empty batch.
        /// </summary>
        protected virtual void OnMeasurementDataChanged(MeasurementIdentifier identifier, IEnumerable<IMeasurementSample> measurementsData)
        { }

        protected virtual void OnMeasurementDataReset(MeasurementIdentifier measurementIdentifier)
        { }

        protected virtual void OnDisplayMeasurementUnitChanged()
        { }

        /// <summary>
        /// Forwards the new size and then the old size, in the order the virtual hook expects.
        /// </summary>
        void TileSizeChanged(object sender, DataboardTileSizeChangedEventArgs e)
        {
            OnDataboardTileSizeChanged(e.NewSize, e.OldSize);
        }

        protected virtual void OnDataboardTileSizeChanged(Xamarin.Forms.Size newSize, Xamarin.Forms.Size oldSize)
        { }
    }
}
