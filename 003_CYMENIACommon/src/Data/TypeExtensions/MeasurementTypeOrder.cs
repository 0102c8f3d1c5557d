/*
 * Gives sort keys that fix the order in which measurement types and identifiers are listed. Listed
 * types get hand-picked ranks from 0 to 37, and some groups share one rank. Every other type gets
 * 100 plus its underlying enum value, so it sorts after all listed types and in enum order among
 * the rest. An identifier's key scales its type rank by 100 and adds the channel, so all channels
 * of one type sort together, in channel order.
 */
using System;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class MeasurementTypeOrder
    {
        /// <summary>
        /// VentilationVO2, EqO2 and EqCO2 tie at 17, and the three step-target types tie at 27.
        /// Their relative order then depends on the sort that callers use.
        /// </summary>
        public static int Order(this MeasurementType type)
        {
            switch(type)
            {
                case MeasurementType.OxygenConsumptionByWeight:
                    return 0;
                case MeasurementType.OxygenConsumption:
                    return 1;
                case MeasurementType.CarbonDioxideProductionByWeight:
                    return 2;
                case MeasurementType.CarbonDioxideProduction:
                    return 3;
                case MeasurementType.RespiratoryExchangeRatio:
                    return 4;
                case MeasurementType.HeartRate:
                    return 5;
                case MeasurementType.CyclingPower:
                    return 6;
                case MeasurementType.RespiratoryFrequency:
                    return 7;
                case MeasurementType.TidalVolume:
                    return 8;
                case MeasurementType.Ventilation:
                    return 9;
                case MeasurementType.SmO2:
                    return 10;
                case MeasurementType.THb:
                    return 11;
                case MeasurementType.Cadence:
                    return 12;
                case MeasurementType.Speed:
                    return 13;
                case MeasurementType.SpO2:
                    return 14;
                case MeasurementType.Distance:
                    return 15;
                case MeasurementType.Elevation:
                    return 16;
                case MeasurementType.VentilationVO2:
                case MeasurementType.EqO2:
                case MeasurementType.EqCO2:
                    return 17;
                case MeasurementType.FractionOfExpiredOxygen:
                    return 18;
                case MeasurementType.FractionOfExpiredCO2:
                    return 19;
                case MeasurementType.AmbientPressure:
                    return 20;
                case MeasurementType.FlowSensorTemp:
                    return 21;
                case MeasurementType.OxygenSensorHumidity:
                    return 22;
                case MeasurementType.AmbientO2:
                    return 23;
                case MeasurementType.AmbientCO2:
                    return 24;
                case MeasurementType.Longitude:
                    return 25;
                case MeasurementType.Latitude:
                    return 26;
                case MeasurementType.StepSpeedIntensity:
                case MeasurementType.StepPowerIntensity:
                case MeasurementType.StepInclination:
                    return 27;
                case MeasurementType.HeartRateVariability:
                    return 28;
                case MeasurementType.HeartRRInterval:
                    return 29;
                case MeasurementType.Temperature:
                    return 30;
                case MeasurementType.TSI:
                    return 31;
                case MeasurementType.HbDiff:
                    return 32;
                case MeasurementType.MuscleState:
                    return 33;
                case MeasurementType.BodyTemperature:
                    return 34;
                case MeasurementType.SkinTemperature:
                    return 35;
                case MeasurementType.Inclination:
                    return 36;
                case MeasurementType.CoreHSI:
                    return 37;
            }

            // For example, a type whose underlying value is 40 gets 140, which lands after CoreHSI
            // at 37.
            return 100 + (int) type;
        }

        public static int Order(this MeasurementIdentifier identifier)
        {
            // For example, HeartRate (rank 5) on a channel whose value is 1 gives 501, and Default
            // is assumed to give the base 500. The grouping holds while channel values stay below
            // 100.
            return identifier.Type.Order() * 100 + (int)identifier.Channel;
        }
    }
}
