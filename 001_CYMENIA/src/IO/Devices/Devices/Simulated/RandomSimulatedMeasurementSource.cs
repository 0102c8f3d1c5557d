/*
 * Produces one uniformly random value per tick for a single measurement type and has the handler
 * raise it.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    public class RandomSimulatedMeasurementSource : ISimulatedMeasurementSource
    {
        private MeasurementType _type;
        private float _min;
        private float _max;

        public RandomSimulatedMeasurementSource(MeasurementType type, float min, float max)
        {
            _type = type;
            _min = min;
            _max = max;
        }


        public void OnNext( SimulatedServiceHandler handler )
        {
            // NextDouble lies in [0, 1), so the value lies in [min, max): with min 60, max 90 and
            // a draw of 0.5 the result is 75.
            var measurement = (float)(_min + Random.Shared.NextDouble() * (_max - _min));

            handler.RaiseMeasurementReceived( _type, measurement);
        }
    }
}
