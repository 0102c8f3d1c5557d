/*
 * Drives simulated measurements from a one-second timer. StartRecordingAsync creates the timer,
 * each tick asks every registered source to raise one value through this handler, and
 * StopRecordingAsync disposes it. SimulatedServiceSettings adds nothing to the base settings.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
	[JsonObject]
	public class SimulatedServiceSettings : BaseDeviceServiceSettings
	{
	}

	public class SimulatedServiceHandler : BaseHandler<SimulatedServiceSettings>
	{
		private MeasurementType[] _measurementTypes;
		private System.Collections.Generic.List<ISimulatedMeasurementSource> _measurementSources;
		private DeviceTimer _timer;

		public SimulatedServiceHandler(string name, MeasurementType[] measurementTypes, IDevice device )
			: base(name, device )
		{
			_measurementTypes = measurementTypes;

			_measurementSources = new System.Collections.Generic.List<ISimulatedMeasurementSource>();
		}


		public override MeasurementType[] MeasurementTypes => _measurementTypes;

		/// <summary>
		/// Set by devices that deliver more than one measurement type on their own channel.
		/// </summary>
		public bool MultipleMeasurementChannels { get; set; }

		public override bool SupportsMultipleMeasurementChannels => MultipleMeasurementChannels;

        public override async Task<bool> StartRecordingAsync()
		{
            // Any existing timer is disposed first, so repeated starts leave one timer ticking.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            _timer = new DeviceTimer("simulated device timer", System.TimeSpan.FromSeconds(1), OnNextMeasurment);

            return await Task.FromResult<bool>(true);
		}

		public override async Task<bool> StopRecordingAsync()
		{
			// With no timer nothing is disposed, so stopping twice has no further effect.
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}

			return await Task.FromResult<bool>(true);
        }

		public void AddMeasurementSource( ISimulatedMeasurementSource source )
		{
			_measurementSources.Add(source);
		}

		/// <summary>
		/// Sources run in the order they were added, and a source added twice raises twice per
		/// tick.
		/// </summary>
		protected virtual bool OnNextMeasurment()
		{
			foreach (var source in _measurementSources)
			{
				source.OnNext(this);
			}
			return true;
		}
	}
}
