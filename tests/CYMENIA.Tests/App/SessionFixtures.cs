/*
 * Writes an app folder of JSON files through the app's own storage and transform classes: a config
 * that skips the start pages, one user, and for each of three sessions a meta file and a data file
 * under the same id. The local Save function makes one sample every 3 s from a load function,
 * moving VO2 and heart rate towards targets set by the load and adding breathing values, power
 * when the load is above zero and positions only for the session without a plan. Step builds
 * protocol points that tie times and intensities to the plan's phases, and the plan settings are
 * set to match the load functions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Protocols.Default;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Local.JSON;
using CYMENIA.Data.DataAccess.Local.JSON.DTO;
using CYMENIA.Data.DataAccess.Local.JSON.Transform;

namespace CYMENIA.Tests.App
{
    /// <summary>
    /// An app folder of an older version (JSON files written with the app's own writer and DTOs,
    /// migrated by the app on start), past its start pages, holding athlete "Jason Old" (159.8 lb,
    /// 72.5 kg) and three sessions with generated physiological data (no VO2 per kg: the app works
    /// it out from the weight): "Free Ride" (HR, power, GPS), "Step Test" (step-test plan, 10 steps
    /// of 1 min from 100 W by 25 W, VO2 rising linearly with power) and "Resting Test"
    /// (resting-test plan, settle-in and measurement phases).
    /// </summary>
    public static class SessionFixtures
    {
        public static readonly DateTime FreeRideStart = new DateTime(2024, 3, 4, 17, 0, 0);
        public static readonly DateTime StepTestStart = new DateTime(2024, 3, 5, 9, 0, 0);
        public static readonly DateTime RestingTestStart = new DateTime(2024, 3, 4, 7, 0, 0);
        /// <summary>
        /// Kilograms, the user's 159.8 lb, used for the plans' default values.
        /// </summary>
        const float Weight = 72.5f;

        public static void Write(string appDir)
        {
            var files = Path.Combine(appDir, "files");
            // One call creates Recordings and its Data subfolder and keeps the Recordings path:
            // meta files go there, data files into Data.
            var recordings = Directory.CreateDirectory(Path.Combine(files, "Users", "u1", "Recordings", "Data")).Parent.FullName;
            var user = new UserDTO { Identification = "u1", Name = "Jason Old", Height = 180, Weight = 159.8f, WeightUnit = WeightUnit.Pound, BirthDate = new DateTime(1990, 4, 1) };
            // ShowStartupPages false takes the app past its start pages.
            JSONFileStorage.SerializeAsync(Path.Combine(files, "config.json"), DataTransformer.Transform(new Configuration { ShowStartupPages = false })).Wait();
            JSONFileStorage.SerializeAsync(Path.Combine(files, "Users", "u1", "user.json"), user).Wait();

            void Save(string id, string name, DateTime start, int seconds, IProtocolPlan plan, List<ProtocolDataPointDTO> steps, Func<int, float> load)
            {
                var meta = new SessionMetaDTO
                {
                    Identification = id, Name = name, UserForSession = user, StartTime = start, EndTime = start.AddSeconds(seconds),
                    ElapsedTime = TimeSpan.FromSeconds(seconds), ProtocolPlan = plan == null ? null : DataTransformer.Transform(plan),
                    PeldeTixVenturiSize = VO2VenturiSize.Medium, PeldeTixMaskSize = VO2MaskSize.Medium,
                };
                meta.Devices.Add(new DeviceMetaDTO { UniqueIdentifier = "AA:01", DisplayName = "PeldeTix VO2", ModelNumber = "2.0.7", SerialNumber = "PX1001", ManufacturerName = "PeldeTix" });
                meta.Devices.Add(new DeviceMetaDTO { UniqueIdentifier = "AA:02", DisplayName = "HR Strap", ManufacturerName = "Polar" });
                // A session without protocol points still gets an empty list.
                var data = new SessionDataDTO { ProtocolData = steps ?? new List<ProtocolDataPointDTO>() };
                var series = new Dictionary<MeasurementType, MeasurementDataDTO>();
                void Add(MeasurementType type, int t, double value)
                {
                    // One series per measurement type, created on first use and added to the data
                    // in that order; later points append to it.
                    if (!series.TryGetValue(type, out var m))
                    {
                        data.Measurements.Add(series[type] = m = new MeasurementDataDTO { MeasurementType = type });
                    }
                    m.DataPoints.Add(new MeasurementDataPointDTO { Time = TimeSpan.FromSeconds(t), Value = (float)value });
                }
                // One breath every 3 s; VO2 follows the load (10.5 mL/min per W) with a 30 s lag.
                var random = new Random(seconds);
                // The generator is seeded with the duration, so runs write the same values and the
                // two 1200 s sessions share one noise sequence; VO2 starts at 250 mL/min, heart
                // rate at 60 bpm.
                double vo2 = 250, hr = 60;
                for (var t = 0; t <= seconds; t += 3)
                {
                    var watts = load(t);
                    // Each 3 s step closes 10 % of the gap to 250 + 10.5 × watts; at 325 W the
                    // target is 3662.5 mL/min.
                    vo2 += (250 + 10.5 * watts - vo2) * 0.1;
                    // Heart rate closes 8 % of the gap to 58 + 0.42 × watts per step: 142 bpm at
                    // the free ride's 200 W peak, the maximum its tests expect.
                    hr += (58 + 0.42 * watts - hr) * 0.08;
                    // Noise of ±1 % goes only into the written value; the smooth vo2 carries on to
                    // the next step.
                    var v = vo2 * (1 + 0.02 * (random.NextDouble() - 0.5));
                    // RER stays 0.8 up to 150 W, then rises 0.0018 per W: 1.115 at 325 W.
                    var rer = 0.8 + Math.Max(0, watts - 150) * 0.0018;
                    // Ventilation in L/min is VO2 in L/min times an equivalent of 26, rising 0.08
                    // per W above 220 W.
                    var ve = v / 1000 * (26 + Math.Max(0, watts - 220) * 0.08);
                    var rf = 12 + 0.09 * watts;
                    Add(MeasurementType.OxygenConsumption, t, v);
                    Add(MeasurementType.CarbonDioxideProduction, t, v * rer);
                    Add(MeasurementType.RespiratoryExchangeRatio, t, rer);
                    Add(MeasurementType.Ventilation, t, ve);
                    Add(MeasurementType.RespiratoryFrequency, t, rf);
                    // Tidal volume is ventilation per breath at the rate 12 + 0.09 × watts.
                    Add(MeasurementType.TidalVolume, t, ve / rf);
                    // Next(-1, 2) adds -1, 0 or +1 bpm before rounding.
                    Add(MeasurementType.HeartRate, t, Math.Round(hr + random.Next(-1, 2)));
                    // Only loads above zero write power, so the resting session has no power
                    // series.
                    if (watts > 0)
                    {
                        // Next(-4, 5) gives -4 to +4 W, which bounds the averaged 325 W top step
                        // between 321 and 329.
                        Add(MeasurementType.CyclingPower, t, watts + random.Next(-4, 5));
                    }
                    // Only the session without a plan, the free ride, gets positions.
                    if (plan == null)
                    {
                        // A loop through the park, about 25 km/h.
                        Add(MeasurementType.Latitude, t, 47.3769 + 0.01 * Math.Sin(t / 600.0));
                        Add(MeasurementType.Longitude, t, 8.5417 + 0.015 * (1 - Math.Cos(t / 600.0)));
                    }
                }
                // Meta and data files share the id as file name.
                JSONFileStorage.SerializeAsync(Path.Combine(recordings, id), meta).Wait();
                JSONFileStorage.SerializeAsync(Path.Combine(recordings, "Data", id), data).Wait();
            }

            // PhaseId comes from the plan, so each point belongs to a phase the plan holds; each
            // is an intensity step of the given minutes.
            ProtocolDataPointDTO Step(IProtocolPlan plan, ProtocolPhaseType phase, int seconds, float value, int number, int minutes) => new ProtocolDataPointDTO
            {
                PhaseId = plan.FindPhase(phase).Id, PhaseType = phase, Time = TimeSpan.FromSeconds(seconds), Value = value,
                StepNumber = number, StepType = ProtocolStepType.Intensity, ExpectedDuration = TimeSpan.FromMinutes(minutes),
            };

            var factory = new DefaultProtocolPlanFactory();
            var stepPlan = factory.Create(ProtocolPlanType.StepTest, ProtocolPlanSubType.None);
            // Defaults follow from the weight; the four settings after it are set to match
            // stepLoad.
            factory.AssignDefaultValues(stepPlan, Weight);
            stepPlan.FindPhase(ProtocolPhaseType.WarmUp).FindSetting(ProtocolSettingType.Intensity).Value = 80;
            stepPlan.FindPhase(ProtocolPhaseType.StepTest).FindSetting(ProtocolSettingType.StepStartingIntensity).Value = 100;
            stepPlan.FindPhase(ProtocolPhaseType.StepTest).FindSetting(ProtocolSettingType.StepSize).Value = 25;
            stepPlan.FindPhase(ProtocolPhaseType.CoolDown).FindSetting(ProtocolSettingType.Intensity).Value = 50;
            // 5 min warm-up at 80 W, 10 steps of 1 min (100..325 W), 5 min cool-down at 50 W.
            Func<int, float> stepLoad = t => t < 300 ? 80 : t < 900 ? 100 + 25 * ((t - 300) / 60) : 50;
            var stepPoints = new List<ProtocolDataPointDTO> { Step(stepPlan, ProtocolPhaseType.WarmUp, 0, 80, 0, 5) };
            // Step i starts at 300 + 60i s with 100 + 25i W: the last (i = 9) at 840 s with 325 W,
            // as stepLoad gives at that time.
            stepPoints.AddRange(Enumerable.Range(0, 10).Select(i => Step(stepPlan, ProtocolPhaseType.StepTest, 300 + 60 * i, 100 + 25 * i, i, 1)));
            stepPoints.Add(Step(stepPlan, ProtocolPhaseType.CoolDown, 900, 50, 0, 5));
            Save("step1", "Step Test", StepTestStart, 1200, stepPlan, stepPoints, stepLoad);

            var restPlan = factory.Create(ProtocolPlanType.RestingTest, ProtocolPlanSubType.None);
            factory.AssignDefaultValues(restPlan, Weight);
            // Settle-in from 0 s and measurement from 300 s, 5 min each, over 600 s at zero load.
            var restPoints = new List<ProtocolDataPointDTO> { Step(restPlan, ProtocolPhaseType.RestingSettleIn, 0, 0, 0, 5), Step(restPlan, ProtocolPhaseType.RestingMeasurement, 300, 0, 0, 5) };
            Save("rest1", "Resting Test", RestingTestStart, 600, restPlan, restPoints, t => 0);

            // No plan and no protocol points; the load swings between 100 and 200 W with a period
            // of about 754 s (2π × 120).
            Save("free1", "Free Ride", FreeRideStart, 1200, null, null, t => 150 + 50 * (float)Math.Sin(t / 120.0));
        }
    }
}
