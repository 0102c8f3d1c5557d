/*
 * Sorts lists of measurement data or plot models into a fixed display order by giving each
 * measurement type a UI index. A lookup, built once from every type and channel pair, maps
 * GraphHelper series keys back to types. A plot model's type is therefore recovered from the key
 * that CreatePlotModel puts on its measurement axis.
 */
using System;
using System.Collections.Generic;
using Humanizer;
using OxyPlot;
using CYMENIA.Common.Data;
using CYMENIA.Data.Model;
using CYMENIA.Util;

namespace CYMENIA.UI.Controls
{
    public static class MeasurementDataHelper
    {
        /// <summary>
        /// Maps each series key to its measurement type; it is filled once by the static
        /// constructor and only read afterwards.
        /// </summary>
        private static readonly Dictionary<string, MeasurementType> measurementTypeLookup;

        static MeasurementDataHelper()
        {
            measurementTypeLookup = new Dictionary<string, MeasurementType>();

            var measurementTypeValues = (MeasurementType[])Enum.GetValues(typeof(MeasurementType));
            var measurementChannelValues = (MeasurementChannel[])Enum.GetValues(typeof(MeasurementChannel));

            foreach (var m in measurementTypeValues)
            {
                foreach (var c in measurementChannelValues)
                {
                    var plotSeriesTag = GraphHelper.GetSeriesKey(m, c);
                    // Add throws when two type and channel pairs produce the same key, which would
                    // make the static initialisation of this class fail.
                    measurementTypeLookup.Add(plotSeriesTag, m);
                }
            }
        }

        /// <summary>
        /// List.Sort is not stable, so entries with an equal UI index, such as two series of the
        /// same type, may change their relative order.
        /// </summary>
        public static void Reorder(this List<MeasurementData> data)
        {
            data.Sort((x, y) => CompareMeasurementTypeUiIndex(x.MeasurementType, y.MeasurementType));
        }

        public static void Reorder(this List<PlotModel> collection)
        {
            collection.Sort((x, y) => CompareMeasurementTypeUiIndex(x.GetMeasurementType(), y.GetMeasurementType()));
        }

        public static int CompareMeasurementTypeUiIndex(MeasurementType a, MeasurementType b)
        {
            // Example: HeartRate (7) against SpO2 (12) returns -1, so heart rate comes first.
            // CarbonDioxideProduction, CyclingPower and RespiratoryExchangeRatio share 17 and
            // compare equal.
            var order = new[] { a.GetMeasurementUiIndex(), b.GetMeasurementUiIndex() };

            if (order[0] == order[1])
            {
                return 0;
            }
            else if (order[0] > order[1])
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the type of the first non-null axis whose key is in the lookup. A null model, no
        /// axes or no matching key gives None, which takes the default index 100 and so sorts after
        /// every listed type.
        /// </summary>
        private static MeasurementType GetMeasurementType(this PlotModel model)
        {
            if (model?.Axes != null)
            {
                foreach (var axis in model.Axes)
                {
                    if (axis != null)
                    {
                        if (measurementTypeLookup.ContainsKey(axis.Key))
                        {
                            return measurementTypeLookup[axis.Key];
                        }
                    }
                }
            }

            return MeasurementType.None;
        }

        /// <summary>
        /// Lower numbers sort first, and any type not listed here gets 100.
        /// </summary>
        private static int GetMeasurementUiIndex(this MeasurementType type)
        {
            switch (type)
            {
                case MeasurementType.EqO2:
                    return 1;
                case MeasurementType.EqCO2:
                    return 3;
                case MeasurementType.FractionOfExpiredOxygen:
                    return 4;
                case MeasurementType.HeartRate:
                    return 7;
                case MeasurementType.Ventilation:
                    return 8;
                case MeasurementType.RespiratoryFrequency:
                    return 9;
                case MeasurementType.TidalVolume:
                    return 11;
                case MeasurementType.SpO2:
                    return 12;
                case MeasurementType.OxygenConsumption:
                    return 14;
                case MeasurementType.CarbonDioxideProduction:
                case MeasurementType.CyclingPower:
                case MeasurementType.RespiratoryExchangeRatio:
                    return 17;
                case MeasurementType.OxygenConsumptionByWeight:
                    return 18;
                case MeasurementType.Speed:
                    return 19;
                case MeasurementType.Inclination:
                    return 20;
                case MeasurementType.RPE:
                    return 25;
                case MeasurementType.OxygenConsumptionCalorie:
                    return 27;
                case MeasurementType.FractionOfExpiredCO2:
                    return 29;
                default:
                    return 100;
            }
        }
    }
}
