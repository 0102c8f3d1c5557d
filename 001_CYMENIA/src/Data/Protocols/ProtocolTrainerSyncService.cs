using System;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data.Model;
using CYMENIA.Common.Diagnostics;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.Data.Protocols
{
    /// <summary>
    /// Keeps the connected trainer (fitness machine or FE-C) on the protocol: while auto-sync is
    /// on and the current session records a wattage protocol, each step's value becomes the
    /// trainer's target power, at the step change, at the start or resume of recording and when
    /// auto-sync is switched on. Manual targets go through the same trainer.
    /// </summary>
    public class ProtocolTrainerSyncService : BaseDisposable
    {
        /// <summary>
        /// The smallest manual step, for trainers that report a finer power increment.
        /// </summary>
        public const int MinimumPowerIncrement = 5;

        private bool _autoSyncEnabled = true;
        private Session _session;

        public event EventHandler AutoSyncEnabledChanged;

        public ProtocolTrainerSyncService()
        {
            var sessionManager = GetSessionManager();
            if (sessionManager != null)
            {
                sessionManager.SessionChanged += OnSessionChanged;
                AttachSession(sessionManager.CurrentSession);
            }
        }

        /// <summary>
        /// On by default. Switching it on moves the trainer to the current step at once.
        /// </summary>
        public bool AutoSyncEnabled
        {
            get => _autoSyncEnabled;
            set
            {
                if (_autoSyncEnabled == value)
                {
                    return;
                }
                _autoSyncEnabled = value;
                AutoSyncEnabledChanged?.Invoke(this, EventArgs.Empty);
                if (value)
                {
                    ThreadHelper.Forget(SyncCurrentStepAsync());
                }
            }
        }

        /// <summary>
        /// Sends a target power to the connected trainer and returns whether it took it. A value
        /// outside the trainer's power range throws when raiseExceptionIfInvalid is set and is
        /// otherwise moved to the nearest end of the range. Without a trainer nothing is sent.
        /// </summary>
        public async Task<bool> SetTargetPowerAsync(float value, bool raiseExceptionIfInvalid = true)
        {
            var handler = FindTrainerHandler();
            if (handler == null)
            {
                return false;
            }

            var range = handler.PowerRange;
            var power = (int)Math.Round(value);
            if (!range.CheckValue(power))
            {
                if (raiseExceptionIfInvalid)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, $"target power must be within {range.Minimum} to {range.Maximum} W");
                }
                power = Math.Min(Math.Max(power, range.Minimum), range.Maximum);
            }

            return await handler.SetTargetPowerAsync(power).ConfigureAwait(false);
        }

        /// <summary>
        /// Raises or lowers the trainer's target power by one increment (the trainer's own, at
        /// least MinimumPowerIncrement watts), starting from the current step's value when the
        /// trainer has no target yet.
        /// </summary>
        public async Task<bool> IncrementTargetPowerAsync(bool increase)
        {
            var handler = FindTrainerHandler();
            if (handler == null)
            {
                return false;
            }

            var current = handler.TargetPower;
            if (float.IsNaN(current))
            {
                current = _session?.HasProtocolPlan == true ? _session.ProtocolData.CurrentStepValue : 0f;
            }
            var increment = Math.Max(handler.PowerRange.Increment, MinimumPowerIncrement);
            return await SetTargetPowerAsync(current + (increase ? increment : -increment), raiseExceptionIfInvalid: false).ConfigureAwait(false);
        }

        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            AttachSession(e.NewSession);
        }

        private void AttachSession(Session session)
        {
            if (_session != null)
            {
                _session.ProtocolStepChanged -= OnProtocolStepChanged;
                _session.StateChanged -= OnSessionStateChanged;
            }
            _session = session;
            if (session != null)
            {
                session.ProtocolStepChanged += OnProtocolStepChanged;
                session.StateChanged += OnSessionStateChanged;
            }
        }

        private void OnProtocolStepChanged(object sender, EventArgs e)
        {
            ThreadHelper.Forget(SyncCurrentStepAsync());
        }

        private void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            if (e.NewState == SessionState.Recording)
            {
                ThreadHelper.Forget(SyncCurrentStepAsync());
            }
        }

        /// <summary>
        /// Only power can be set on the trainers, so speed protocols leave the trainer alone.
        /// </summary>
        private async Task SyncCurrentStepAsync()
        {
            var session = _session;
            if (!AutoSyncEnabled || session == null || !session.IsRecording || !session.HasProtocolPlan)
            {
                return;
            }
            if (session.ProtocolPlan.IntensityType != ProtocolIntensityType.Wattage || !session.ProtocolData.HasCurrentPhase)
            {
                return;
            }

            try
            {
                var power = session.ProtocolData.CurrentStepValue;
                if (await SetTargetPowerAsync(power, raiseExceptionIfInvalid: false).ConfigureAwait(false))
                {
                    // The session log keeps each target the trainer took.
                    await GetSessionManager().SampleLogAsync(session, MeasurementRecordType.TrainerAutoSync, (int)Math.Round(power), "target power").ConfigureAwait(false);
                }
                else
                {
                    Log.Warning("ProtocolTrainerSyncService: trainer did not take the step's target power");
                }
            }
            catch (Exception e)
            {
                Log.Error("ProtocolTrainerSyncService: setting the target power failed", e);
            }
        }

        private static IFitnessMachineHandler FindTrainerHandler()
        {
            if (!DefaultServiceLocator.IsRegistered<DeviceCentral>())
            {
                return null;
            }
            return DefaultServiceLocator.Get<DeviceCentral>().GetConnectedDevices()
                .Where(x => !x.IsDisposed && x.HasServiceHandler<IFitnessMachineHandler>())
                .Select(x => x.GetServiceHandler<IFitnessMachineHandler>())
                .FirstOrDefault(x => x != null);
        }

        private static SessionManager GetSessionManager()
        {
            return DefaultServiceLocator.Get<SessionManager>();
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            var sessionManager = GetSessionManager();
            if (sessionManager != null)
            {
                sessionManager.SessionChanged -= OnSessionChanged;
            }
            AttachSession(null);
        }
    }
}
