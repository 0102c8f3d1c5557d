/*
 * Produces one simulated measurement per OnNext call from a sine wave. The phase advances by a
 * fixed step in degrees and the centre can drift by a fixed ramp. The value is rounded before
 * being passed to the handler.
 */
using System;
using CYMENIA.Common.Data;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    public class SinWaveSimulatedMeasurementSource : ISimulatedMeasurementSource
    {
        private MeasurementType _type;
        private double _degrees;
        private double _amplitude;
        private double _period;
        private double _offset;
        private double _ramp;
        private double _degreeRamp;
        private int _digits;

        public SinWaveSimulatedMeasurementSource(MeasurementType type, double offset = 10, double ramp = 0, double amplitude = 5, double period = 0.5, double degrees = 180, double degreeRamp = 1, int digits = 1)
        {
            _type = type;
            _degrees = degrees;
            _amplitude = amplitude;
            _digits = digits;
            _period = period;
            _offset = offset;
            _ramp = ramp;
            _degreeRamp = degreeRamp;
        }

        public void OnNext(SimulatedServiceHandler handler) {
            // With the defaults (offset 10, amplitude 5, period 0.5, 180 degrees), the first value
            // is 10 + sin(π/2)·5 = 15. Period scales the phase, so 0.5 halves the frequency.
            double rads = Math.PI * this._degrees / 180.0;
            double offset = this._offset + Math.Sin(rads * this._period) * this._amplitude;
            // Offset and phase advance only after the value is computed, so the first call uses
            // the constructor values.
            _offset += this._ramp;
            _degrees += this._degreeRamp;

            // The phase resets to 0 once it passes 360, so a step that lands exactly on 360 is
            // used once before the reset.
            if (_degrees > 360)
                _degrees = 0;

            handler.RaiseMeasurementReceived(this._type, (float)Math.Round(offset, _digits));
        }
    }
}
