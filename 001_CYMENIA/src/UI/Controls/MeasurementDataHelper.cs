/*
 * Orders measurement data and plot models into a fixed UI display order. A static constructor
 * builds a table mapping every series key, across all type and channel pairs, back to its
 * measurement type. This lets a PlotModel's type be recovered from its axis keys. Both Reorder
 * overloads sort in place by comparing the UI index of each item's type.
 */
using System;
using System.Collections.Generic;
using OxyPlot;
using CYMENIA.Common.Data;
using CYMENIA.Data.Model;

namespace CYMENIA.UI.Controls
{
    public static class MeasurementDataHelper
    {
        // only loads this dictionary once
        private static readonly Dictionary<string, MeasurementType> measurementTypeLookup;

        /// <summary>
        /// Runs once, before first use of the class. Dictionary.Add throws on a repeated key, so if
        /// GetSeriesKey ever gave two type and channel pairs the same key, the type initializer
        /// would fail and every member of this class would become unusable.
        /// </summary>
        static MeasurementDataHelper()
        {
            measurementTypeLookup = new Dictionary<string, MeasurementType>();
            var measurementTypeValues = (MeasurementType[])Enum.GetValues(typeof(MeasurementType));
            var measurementChannelTypes = (MeasurementChannel[])Enum.GetValues(typeof(MeasurementChannel));
            foreach (var type in measurementTypeValues)
            {
                foreach (var chan in measurementChannelTypes)
                {
                    var key = GraphHelper.GetSeriesKey(type, chan);
                    measurementTypeLookup.Add(key, type);
                }
            }
        }

        /// <summary>
        /// List.Sort is not stable, so items whose types share a UI index (for example, two
        /// unlisted types at 100) may end up in any relative order.
        /// </summary>
        public static void Reorder(this List<MeasurementData> data)
        {
            // use the ui sorting order during CSV export to make sure the data is in the right order
            data.Sort((x, y) => CompareMeasurementTypeUiIndex(x.MeasurementType, y.MeasurementType));
        }

        public static void Reorder(this List<PlotModel> collection)
        {
            // use the ui sorting order for the claim output graphs for consistency
            collection.Sort((x, y) => CompareMeasurementTypeUiIndex(x.GetMeasurementType(), y.GetMeasurementType()));
        }

        /// <summary>
        /// Returns -1, 0 or 1 from the two UI indexes, e.g. Vo2 (0) against HeartRate (6) gives -1,
        /// so Vo2 sorts first.
        /// </summary>
        public static int CompareMeasurementTypeUiIndex(MeasurementType a, MeasurementType b)
        {
            var aIndex = a.GetMeasurementUiIndex();
            var bIndex = b.GetMeasurementUiIndex();
            if (aIndex == bIndex)
                return 0;

            if (aIndex > bIndex)
                return 1;

            return -1;
        }

        //takes the XAxis which has all the measurement types as keys
        //this is the first key value and then returns the measurement
        //type. This way we can reorder the list in any way we want
        private static MeasurementType GetMeasurementType(this PlotModel model)
        {
            // Returns the type for the first axis whose key is in the lookup table, skipping null
            // axes and null keys; a model with no matching axis maps to None.
            foreach (var axis in model?.Axes)
            {
                if (axis != null && axis.Key != null && measurementTypeLookup.ContainsKey(axis.Key))
                {
                    return measurementTypeLookup[axis.Key];
                }
            }

            return MeasurementType.None;
        }

        // displays in this order for the UI: VO2, Exhaled CO2 (which is $VeCO_2$), VE, Breathing Freq, Tidal, HeartRate (WHR), VCO2, Power, Torque, Cadence , 
        private static int GetMeasurementUiIndex(this MeasurementType type)
        {
            // Types not listed fall to 100 and so sort after every listed type; TimeToPeak and
            // PeakValue share 27 and keep no fixed order between them.
            switch (type)
            {
                case MeasurementType.Vo2:
                    return 0;
                case MeasurementType.VentilationVolumeCarbonDioxide:
                    return 1;
                case MeasurementType.CarbonDioxide:
                    return 2;
                case MeasurementType.VentilationVolume:
                    return 3;
                case MeasurementType.BreathingFrequency:
                    return 4;
                case MeasurementType.TidalVolume:
                    return 5;
                case MeasurementType.HeartRate:
                    return 6;
                case MeasurementType.Vco2:
                    return 7;
                case MeasurementType.Power:
                    return 8;
                case MeasurementType.Torque:
                    return 9;
                case MeasurementType.Cadence:
                    return 10;
                case MeasurementType.VentilationVolumeStpd:
                    return 11;
                case MeasurementType.VentilationVolumeVitalCapacity:
                    return 12;
                case MeasurementType.VentilationVolumeExpired:
                    return 13;
                case MeasurementType.VentilationVolumeExpiredBtps:
                    return 14;
                case MeasurementType.VentilationVolumeRelativeBtpsKgmin:
                    return 15;
                case MeasurementType.VentilationVolumeRelativeStpdKgmin:
                    return 16;
                case MeasurementType.Vo2Kg:
                    return 17;
                case MeasurementType.OxygenTakenUp:
                    return 18;
                case MeasurementType.ExpiratoryFlow:
                    return 19;
                case MeasurementType.ExpiratoryFlowStpd:
                    return 20;
                case MeasurementType.OxygenTakenUpStpd:
                    return 21;
                case MeasurementType.OxygenTakenUpVitalCapacity:
                    return 22;
                case MeasurementType.OxygenTakenUpExpired:
                    return 23;
                case MeasurementType.OxygenTakenUpExpiredStpd:
                    return 24;
                case MeasurementType.CarbonDioxideExpired:
                    return 25;
                case MeasurementType.CarbonDioxideExpiredStpd:
                    return 26;
                case MeasurementType.TimeToPeak:
                case MeasurementType.PeakValue:
                    return 27;           // added during peek view - was not ordered
                case MeasurementType.EqualToFrequency:
                    return 28;
                default:
                    return 100;
            }
        }
    }
}
