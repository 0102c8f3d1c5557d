/*
 * Computes speed and cadence from two consecutive speed and cadence packets.
 * CalculateSpeedAndCadenceForMeasurement takes the differences in cumulative counts and event
 * times and converts the event-time difference from 1024ths of a second to seconds. It passes the
 * results to the two formula methods, writes rounded values into the new packet, and reports
 * whether either value was updated.
 */
namespace CYMENIA.IO.Devices.DeviceServices.SpeedCadence
{
    using System;
    using CYMENIA.Common.Diagnostics;
    using CYMENIA.Util;

    public static class SpeedCadenceUtil
    {
        public static float CalculateWheelSpeedKilometersPerHour(double timeInSeconds, double wheelRevolutions, double wheelCircumferenceInMeters)
        {
            // Metres per second come from circumference times revolutions over time, multiplied by
            // about 3.6; NaN and negatives come back as 0. Example: 2 revolutions of 2.07 m in 1 s
            // give 4.14 m/s, about 14.9 km/h.
            double speed = (double)(float)((double)wheelCircumferenceInMeters * wheelRevolutions / timeInSeconds) * 3.5999999046325684;
            return (float)System.Math.Max(0.0, double.IsNaN(speed) ? 0.0 : speed);
        }

        public static float CalculateCadenceRevolutionsPerMinute(double timeInSeconds, double wheelRevolutions)
        {
            double timeInMinutes = timeInSeconds / 60.0;
            // Revolutions divided by minutes. Example: 3 revolutions in 2 s, which is 1/30 minute,
            // give 90 rpm.
            double cadence = (float)(wheelRevolutions / timeInMinutes);
            return (float)System.Math.Max(0.0, double.IsNaN(cadence) ? 0.0 : cadence);
        }

        public static bool CalculateSpeedAndCadenceForMeasurement(
          SpeedCadenceMeasurementData lastMeasurement,
          SpeedCadenceMeasurementData newMeasurement,
          float wheelCircumferenceInMeters)
        {
            int updatedCount = 0;
            if (lastMeasurement == null)
            {
                newMeasurement.Speed = 0.0f;
                newMeasurement.Cadence = 0.0f;
            }
            else
            {
                // A new event time of 0 forces a delta of 0, which later blocks the update for
                // that channel.
                uint wheelEventTimeDelta = newMeasurement.LastWheelEventTime == (ushort)0 ? 0U : BLEUtil.UnsignedDifference(newMeasurement.LastWheelEventTime, lastMeasurement.LastWheelEventTime);
                uint crankEventTimeDelta = newMeasurement.LastCrankEventTime == (ushort)0 ? 0U : BLEUtil.UnsignedDifference(newMeasurement.LastCrankEventTime, lastMeasurement.LastCrankEventTime);
                if (newMeasurement.HasWheelData || newMeasurement.HasCrankData)
                {
                    // Wheel speed is computed only when both packets have wheel data with non-zero
                    // cumulative counts and both the time and revolution deltas are positive.
                    // Otherwise Speed keeps whatever the packet already holds.
                    if (newMeasurement.HasWheelData && lastMeasurement.HasWheelData && ((int)newMeasurement.CumulativeWheelRevolutions != 0 && (int)lastMeasurement.CumulativeWheelRevolutions != 0))
                    {
                        try
                        {
                            double wheelRevolutionDelta = (double)BLEUtil.UnsignedDifference(newMeasurement.CumulativeWheelRevolutions, lastMeasurement.CumulativeWheelRevolutions);
                            if (wheelEventTimeDelta > 0U && wheelRevolutionDelta > 0.0)
                            {
                                // The tick delta is divided by 1024 to give seconds.
                                float speedKilometers = SpeedCadenceUtil.CalculateWheelSpeedKilometersPerHour((float)wheelEventTimeDelta / 1024f, wheelRevolutionDelta, (double)wheelCircumferenceInMeters);
                                newMeasurement.Speed = (float)Math.Round((double)speedKilometers, 2);
                                ++updatedCount;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex.Message);
                        }
                    }
                    if (newMeasurement.HasCrankData && lastMeasurement.HasCrankData && ((int)newMeasurement.CumulativeCrankRevolutions != 0 && (int)lastMeasurement.CumulativeCrankRevolutions != 0))
                    {
                        try
                        {
                            double crankRevolutionDelta = (double)BLEUtil.UnsignedDifference((uint)newMeasurement.CumulativeCrankRevolutions, (uint)lastMeasurement.CumulativeCrankRevolutions);
                            if (crankEventTimeDelta > 0U && crankRevolutionDelta > 0.0)
                            {
                                float cadenceRpmAndS = SpeedCadenceUtil.CalculateCadenceRevolutionsPerMinute((float)crankEventTimeDelta / 1024f, crankRevolutionDelta);
                                // Cadence is rounded to one decimal place, while speed above is
                                // rounded to two.
                                newMeasurement.Cadence = (float)Math.Round((double)cadenceRpmAndS, 1);
                                ++updatedCount;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex.Message);
                        }
                    }
                }
            }
            // True if at least one of speed or cadence was set in this call. A null previous
            // packet zeros both values and returns false.
            return updatedCount > 0;
        }
    }
}
