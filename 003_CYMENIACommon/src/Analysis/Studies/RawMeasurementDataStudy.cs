/*
 * Builds a raw data set for analysis from one measurement session. Each recorded measurement is
 * copied, or converted to units from an optional table. Derived series are then appended: VO2 and
 * VCO2 per kilogram of athlete weight, calories from VO2, EqO2 from ventilation VO2, and
 * carbohydrate and fat oxidation energy and percentages. Marks from the session log (SpO2,
 * lactate, RPE and user-defined numbers) become their own series. Derived series pass through
 * FilterEmpty, so null or empty results are dropped, and device measurements go in first so the
 * SpO2 channel search can see which channels they already use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis.Studies.Calories;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies {
    public static class RawMeasurementDataStudy {
        /// <summary>
        /// Builds the set with the package's own factory and adds the result to the package.
        /// </summary>
        public static void Create(AnalysisPackage package, IMeasurementSession session, MeasurementUnitConvertTable convertTable = null) {
            package.Add(Create(session, package.Factory, convertTable));
        }

        /// <summary>
        /// The set is wrapped in a RawMeasurementDataSet; session.Measurements and session.LogData
        /// are searched again by each derived builder below.
        /// </summary>
        public static RawMeasurementDataSet Create(IMeasurementSession session, IMeasurementFactory factory, MeasurementUnitConvertTable convertTable = null) {
            MeasurementDataSet dataSet = new MeasurementDataSet();
            foreach (IMeasurementData measurement in session.Measurements) {
                // Null entries in the session's measurement list are skipped here.
                if (measurement != null) {
                    dataSet.Add(Process(factory, measurement, convertTable));
                }
            }
            // Each derived builder returns null when its source is missing or its target type was
            // already recorded; FilterEmpty turns that into an empty list, so nothing is added in
            // that case.
            dataSet.Add(FilterEmpty(ProcessOxygenConsumption(factory, session)));
            dataSet.Add(FilterEmpty(ProcessOxygenConsumptionCalories(factory, session)));
            dataSet.Add(FilterEmpty(ProcessVentilationVO2(factory, session)));
            dataSet.Add(FilterEmpty(ProcessCarbonDioxideProduction(factory, session)));
            dataSet.Add(FilterEmpty(ProcessSubstrateUtilization(factory, session)));

            MeasurementChannel spo2Channel;
            // SpO2 marks share their type with any measured SpO2 series, so they take the first
            // channel with no SpO2 data yet; if every defined channel is taken, the marks are left
            // out.
            if (FindNextFreeChannel(dataSet, MeasurementType.SpO2, out spo2Channel)) {
                dataSet.Add(FilterEmpty(ProcessMarksSPO2(factory, session, spo2Channel)));
            }
            // Lactate and RPE marks go to the default channel without a free-channel search.
            dataSet.Add(FilterEmpty(ProcessMarksLactate(factory, session, MeasurementChannel.Default)));
            dataSet.Add(FilterEmpty(ProcessMarksRPE(factory, session, MeasurementChannel.Default)));
            dataSet.Add(FilterEmpty(ProcessMarksUserDefined(factory, session)));
            return new RawMeasurementDataSet(dataSet);
        }

        /// <summary>
        /// Walks channels upward from Default until one has no data of the given type. Example:
        /// with SpO2 on Default and Default+1, the loop stops at Default+2 and returns true;
        /// stepping past the last defined enum value returns false, and the caller then ignores the
        /// channel.
        /// </summary>
        private static bool FindNextFreeChannel(MeasurementDataSet data, MeasurementType type, out MeasurementChannel channel) {
            channel = MeasurementChannel.Default;
            while (data.ContainsMeasurementData(MeasurementIdentifier.Create(channel, type))) {
                channel = channel + 1;
                if (!Enum.IsDefined(typeof(MeasurementChannel), channel)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps a single series in a list of zero or one items, dropping it when null or when
        /// IsEmpty is true.
        /// </summary>
        private static IEnumerable<IMeasurementData> FilterEmpty(IMeasurementData data) {
            List<IMeasurementData> result = new List<IMeasurementData>();
            if (data != null && !data.IsEmpty) {
                result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// A null sequence yields an empty list; null and empty items inside it are skipped.
        /// </summary>
        private static IEnumerable<IMeasurementData> FilterEmpty(IEnumerable<IMeasurementData> data) {
            List<IMeasurementData> result = new List<IMeasurementData>();
            if (data == null) {
                return result;
            }
            foreach (IMeasurementData item in data) {
                if (item != null && !item.IsEmpty) {
                    result.Add(item);
                }
            }
            return result;
        }

        private static IMeasurementData ProcessMarksSPO2(IMeasurementFactory factory, IMeasurementSession session, MeasurementChannel channel) {
            // Every log record of the SpO2 mark type becomes one point, in the order of LogData.
            IEnumerable<IMeasurementRecord> marks = session.LogData.Where(x => x.Type == MeasurementRecordType.SessionMarkSPO2);
            return CreateMeasurementsFromMarks(factory, MeasurementIdentifier.Create(channel, MeasurementType.SpO2), MeasurementTypeUnits.DefaultUnits(MeasurementType.SpO2), marks);
        }

        private static IMeasurementData ProcessMarksRPE(IMeasurementFactory factory, IMeasurementSession session, MeasurementChannel channel) {
            IEnumerable<IMeasurementRecord> marks = session.LogData.Where(x => x.Type == MeasurementRecordType.SessionMarkRPE);
            return CreateMeasurementsFromMarks(factory, MeasurementIdentifier.Create(channel, MeasurementType.RPE), MeasurementTypeUnits.DefaultUnits(MeasurementType.RPE), marks);
        }

        private static IMeasurementData ProcessMarksLactate(IMeasurementFactory factory, IMeasurementSession session, MeasurementChannel channel) {
            IEnumerable<IMeasurementRecord> marks = session.LogData.Where(x => x.Type == MeasurementRecordType.SessionMarkLactate);
            return CreateMeasurementsFromMarks(factory, MeasurementIdentifier.Create(channel, MeasurementType.Lactate), MeasurementTypeUnits.DefaultUnits(MeasurementType.Lactate), marks);
        }

        /// <summary>
        /// Groups number marks by Detail without regard to case, with a null Detail treated as an
        /// empty name, giving one UserDefined series per name. The series takes the first record's
        /// Detail as written, so marks named "Glucose" then "glucose" form one series named
        /// "Glucose".
        /// </summary>
        private static IEnumerable<IMeasurementData> ProcessMarksUserDefined(IMeasurementFactory factory, IMeasurementSession session) {
            List<IMeasurementData> result = new List<IMeasurementData>();
            IEnumerable<IGrouping<string, IMeasurementRecord>> groups = session.LogData
                .Where(x => x.Type == MeasurementRecordType.SessionMarkNumber)
                .GroupBy(x => (x.Detail ?? string.Empty).ToLowerInvariant());
            foreach (IGrouping<string, IMeasurementRecord> group in groups) {
                IMeasurementRecord first = group.FirstOrDefault();
                if (first != null) {
                    MeasurementIdentifier identifier = new MeasurementIdentifier(MeasurementChannel.Default, MeasurementType.UserDefined, first.Detail);
                    result.Add(CreateMeasurementsFromMarks(factory, identifier, MeasurementTypeUnits.DefaultUnits(identifier.Type), group));
                }
            }
            return result;
        }

        private static IMeasurementData ProcessOxygenConsumption(IMeasurementFactory factory, IMeasurementSession session) {
            // A weight of zero (within float.Epsilon) means no series is built, which keeps the
            // division below from dividing by zero.
            float weight = session.AthleteWeightKilograms();
            if (Math.Abs(weight) > float.Epsilon) {
                IMeasurementData vo2 = session.Measurements.Where(x => x.MeasurementType == MeasurementType.OxygenConsumption).FirstOrDefault();
                IMeasurementData vo2ByWeight = session.Measurements.Where(x => x.MeasurementType == MeasurementType.OxygenConsumptionByWeight).FirstOrDefault();
                // Derived only when the session has VO2 but no per-weight VO2 of its own; only the
                // first VO2 series found is used.
                if (vo2 != null && vo2ByWeight == null) {
                    List<MeasurementDataPoint> points = new List<MeasurementDataPoint>();
                    foreach (MeasurementDataPoint point in vo2) {
                        // Rounded to one decimal: a value of 3000 at 75 kg gives 40.0, and 2999
                        // gives 39.9866, which also rounds to 40.0.
                        float value = (float)Math.Round(point.Value / weight, 1);
                        points.Add(factory.CreateDataPoint(point.Time, value, point.IsReal));
                    }
                    return factory.Create(MeasurementIdentifier.Create(vo2.MeasurementChannel, MeasurementType.OxygenConsumptionByWeight), MeasurementTypeUnits.DefaultUnits(MeasurementType.OxygenConsumptionByWeight), points, vo2.DeviceIdentifiers);
                }
            }
            return null;
        }

        private static IMeasurementData ProcessCarbonDioxideProduction(IMeasurementFactory factory, IMeasurementSession session) {
            float weight = session.AthleteWeightKilograms();
            if (Math.Abs(weight) > float.Epsilon) {
                IMeasurementData vco2 = session.Measurements.Where(x => x.MeasurementType == MeasurementType.CarbonDioxideProduction).FirstOrDefault();
                IMeasurementData vco2ByWeight = session.Measurements.Where(x => x.MeasurementType == MeasurementType.CarbonDioxideProductionByWeight).FirstOrDefault();
                // Same steps as ProcessOxygenConsumption, for VCO2: same weight check, same skip
                // when a per-weight series already exists, same rounding to one decimal.
                if (vco2 != null && vco2ByWeight == null) {
                    List<MeasurementDataPoint> points = new List<MeasurementDataPoint>();
                    foreach (MeasurementDataPoint point in vco2) {
                        float value = (float)Math.Round(point.Value / weight, 1);
                        points.Add(factory.CreateDataPoint(point.Time, value, point.IsReal));
                    }
                    return factory.Create(MeasurementIdentifier.Create(vco2.MeasurementChannel, MeasurementType.CarbonDioxideProductionByWeight), MeasurementTypeUnits.DefaultUnits(MeasurementType.OxygenConsumptionByWeight), points, vco2.DeviceIdentifiers);
                }
            }
            return null;
        }

        private static IMeasurementData ProcessOxygenConsumptionCalories(IMeasurementFactory factory, IMeasurementSession session) {
            IMeasurementData vo2 = session.Measurements.Where(x => x.MeasurementType == MeasurementType.OxygenConsumption).FirstOrDefault();
            IMeasurementData vco2 = session.Measurements.Where(x => x.MeasurementType == MeasurementType.CarbonDioxideProduction).FirstOrDefault();
            IMeasurementData calories = session.Measurements.Where(x => x.MeasurementType == MeasurementType.OxygenConsumptionCalorie).FirstOrDefault();
            // Calories are derived only when VO2 exists and the session has no calorie series.
            if (vo2 != null && calories == null) {
                List<MeasurementDataPoint> points = new List<MeasurementDataPoint>();
                // Without a VCO2 series of the same length the points cannot be paired by index,
                // so each VO2 value is passed as both arguments of Vo2ToCalories.
                if (vco2 == null || vo2.Count != vco2.Count) {
                    foreach (MeasurementDataPoint point in vo2) {
                        float value = (float)Math.Round(CaloriesConverter.Vo2ToCalories(point.Value, point.Value), 1);
                        points.Add(factory.CreateDataPoint(point.Time, value, point.IsReal));
                    }
                } else {
                    // Points are paired by index, not by time; each result keeps the VO2 point's
                    // time and IsReal flag.
                    for (int i = 0; i < vo2.Count; i++) {
                        MeasurementDataPoint vo2Point = vo2.GetAt(i);
                        MeasurementDataPoint vco2Point = vco2.GetAt(i);
                        float value = (float)Math.Round(CaloriesConverter.Vo2ToCalories(vo2Point.Value, vco2Point.Value), 1);
                        points.Add(factory.CreateDataPoint(vo2Point.Time, value, vo2Point.IsReal));
                    }
                }
                return factory.Create(MeasurementIdentifier.Create(vo2.MeasurementChannel, MeasurementType.OxygenConsumptionCalorie), MeasurementTypeUnits.DefaultUnits(MeasurementType.OxygenConsumptionCalorie), points, vo2.DeviceIdentifiers);
            }
            return null;
        }

        private static List<IMeasurementData> ProcessSubstrateUtilization(IMeasurementFactory factory, IMeasurementSession session) {
            IMeasurementData vo2 = session.Measurements.Where(x => x.MeasurementType == MeasurementType.OxygenConsumption).FirstOrDefault();
            IMeasurementData vco2 = session.Measurements.Where(x => x.MeasurementType == MeasurementType.CarbonDioxideProduction).FirstOrDefault();
            List<IMeasurementData> result = new List<IMeasurementData>();
            // Pairing is by index, so VO2 and VCO2 must have the same count; otherwise the result
            // is an empty list.
            if (vo2 != null && vco2 != null && vo2.Count == vco2.Count) {
                List<MeasurementDataPoint> carbohydrateEnergyPoints = new List<MeasurementDataPoint>();
                List<MeasurementDataPoint> fatEnergyPoints = new List<MeasurementDataPoint>();
                List<MeasurementDataPoint> carbohydratePercentagePoints = new List<MeasurementDataPoint>();
                List<MeasurementDataPoint> fatPercentagePoints = new List<MeasurementDataPoint>();
                for (int i = 0; i < vo2.Count; i++) {
                    MeasurementDataPoint vo2Point = vo2.GetAt(i);
                    MeasurementDataPoint vco2Point = vco2.GetAt(i);
                    // A value counts only when it is neither NaN nor zero; if either value of the
                    // pair fails, that index is skipped in all four series, so they stay the same
                    // length.
                    bool hasVo2 = !float.IsNaN(vo2Point.Value) && Math.Abs(vo2Point.Value) > double.Epsilon;
                    bool hasVco2 = !float.IsNaN(vco2Point.Value) && Math.Abs(vco2Point.Value) > double.Epsilon;
                    if (hasVo2 & hasVco2) {
                        double carbohydrateOxidation = SubstrateUtilizationConverter.CarbohydrateOxidation(vo2Point.Value, vco2Point.Value);
                        double fatOxidation = SubstrateUtilizationConverter.FatOxidation(vo2Point.Value, vco2Point.Value);
                        double carbohydrateEnergy = SubstrateUtilizationConverter.CarbohydrateOxidationEnergy(carbohydrateOxidation);
                        double fatEnergy = SubstrateUtilizationConverter.FatOxidationEnergy(fatOxidation);
                        double carbohydratePercentage = SubstrateUtilizationConverter.CalculateCarbohydratePercentageUtilization(vo2Point.Value, vco2Point.Value);
                        double fatPercentage = SubstrateUtilizationConverter.CalculateFatPercentageUtilization(vo2Point.Value, vco2Point.Value);
                        // Energies are rounded to two decimals and percentages to whole numbers;
                        // every derived point is marked real, whatever the source point's flag.
                        carbohydrateEnergyPoints.Add(factory.CreateDataPoint(vo2Point.Time, (float)Math.Round(carbohydrateEnergy, 2), true));
                        fatEnergyPoints.Add(factory.CreateDataPoint(vo2Point.Time, (float)Math.Round(fatEnergy, 2), true));
                        carbohydratePercentagePoints.Add(factory.CreateDataPoint(vo2Point.Time, (float)Math.Round(carbohydratePercentage, 0), true));
                        fatPercentagePoints.Add(factory.CreateDataPoint(vo2Point.Time, (float)Math.Round(fatPercentage, 0), true));
                    }
                }
                // The four lists grow together, so checking one decides for all; every series
                // takes VO2's channel and device identifiers.
                if (carbohydrateEnergyPoints.Any()) {
                    IMeasurementData carbohydrateEnergyData = factory.Create(MeasurementIdentifier.Create(vo2.MeasurementChannel, MeasurementType.CarbohydrateOxidationEnergy), MeasurementTypeUnits.DefaultUnits(MeasurementType.CarbohydrateOxidationEnergy), carbohydrateEnergyPoints, vo2.DeviceIdentifiers);
                    IMeasurementData fatEnergyData = factory.Create(MeasurementIdentifier.Create(vo2.MeasurementChannel, MeasurementType.FatOxidationEnergy), MeasurementTypeUnits.DefaultUnits(MeasurementType.FatOxidationEnergy), fatEnergyPoints, vo2.DeviceIdentifiers);
                    IMeasurementData carbohydratePercentageData = factory.Create(MeasurementIdentifier.Create(vo2.MeasurementChannel, MeasurementType.PercentageCarbohydrateOxidation), MeasurementTypeUnits.DefaultUnits(MeasurementType.PercentageCarbohydrateOxidation), carbohydratePercentagePoints, vo2.DeviceIdentifiers);
                    IMeasurementData fatPercentageData = factory.Create(MeasurementIdentifier.Create(vo2.MeasurementChannel, MeasurementType.PercentageFatOxidation), MeasurementTypeUnits.DefaultUnits(MeasurementType.PercentageFatOxidation), fatPercentagePoints, vo2.DeviceIdentifiers);
                    result.Add(carbohydrateEnergyData);
                    result.Add(fatEnergyData);
                    result.Add(carbohydratePercentageData);
                    result.Add(fatPercentageData);
                }
            }
            return result;
        }

        private static IMeasurementData ProcessVentilationVO2(IMeasurementFactory factory, IMeasurementSession session) {
            IMeasurementData ventilationVo2 = session.Measurements.Where(x => x.MeasurementType == MeasurementType.VentilationVO2).FirstOrDefault();
            IMeasurementData eqO2 = session.Measurements.Where(x => x.MeasurementType == MeasurementType.EqO2).FirstOrDefault();
            // An EqO2 series is added only when none was recorded; it is built from the
            // VentilationVO2 points and channel, under the EqO2 type and its default unit.
            if (ventilationVo2 != null && eqO2 == null) {
                return factory.Create(MeasurementIdentifier.Create(ventilationVo2.MeasurementChannel, MeasurementType.EqO2), MeasurementTypeUnits.DefaultUnits(MeasurementType.EqO2), ventilationVo2, ventilationVo2.DeviceIdentifiers);
            }
            return null;
        }

        private static IMeasurementData CreateMeasurementsFromMarks(IMeasurementFactory factory, MeasurementIdentifier measurementId, MeasurementUnit units, IEnumerable<IMeasurementRecord> data) {
            // Each record's Value is cast to float and marked real; Select is deferred, so the
            // points are created when factory.Create enumerates them. Marks carry no device
            // identifiers.
            IEnumerable<MeasurementDataPoint> points = data.Select(x => factory.CreateDataPoint(x.Time, (float)x.Value, true));
            return factory.Create(measurementId, units, points, null);
        }

        private static IMeasurementData Process(IMeasurementFactory factory, IMeasurementData data, MeasurementUnitConvertTable convertTable) {
            if (convertTable != null) {
                // Uses the table's unit for this type, or MeasurementUnit.None when the table has
                // none; the conversion itself is left to MeasurementUnitConverter.
                MeasurementUnit unit = convertTable.Get(data.MeasurementType).GetValueOrDefault(MeasurementUnit.None);
                return MeasurementUnitConverter.Convert(factory, data, unit);
            }
            // Without a table, the series is rebuilt through the factory with its own identifier,
            // unit and device identifiers.
            return factory.Create(data.MeasurementIdentifier, data.MeasurementUnit, data, data.DeviceIdentifiers);
        }
    }
}
