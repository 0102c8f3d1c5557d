/*
 * Gives every piece of text in the exercise-test and metabolic report output a stable identifier:
 * each enum member carries its text through a Translation attribute, and the members are grouped
 * by region into report header fields, device information, protocol phases, measurement column
 * labels, plot titles and the graded-exercise and resting-metabolism page texts. The code holds no
 * logic. It is a table in which declaration order fixes each member's integer value and the
 * attribute holds the string. Several texts are composite format strings with numbered
 * placeholders that whoever formats them must fill, and many short texts repeat under different
 * members.
 */
using System;
using System.Linq;

namespace CYMENIA.Common.Translation
{
    /// <summary>
    /// No explicit values are assigned, so each member's value is its position counting from zero
    /// with the default int underlying type. Inserting or removing a member anywhere other than the
    /// end renumbers every member after it. Any value already stored or sent as an integer would
    /// then name a different text, so new members belong at the end unless every such integer is
    /// regenerated. Attribute arguments must be compile-time constants, so each text is fixed at
    /// build time and can only be read back through reflection.
    /// </summary>
    public enum TranslationID
    {
        /// <summary>
        /// As the first member, None has the value 0, so default(TranslationID) and any field of
        /// this type that is never assigned read as None. Its attribute text is the empty string
        /// rather than a label.
        /// </summary>
        [Translation("")]
        None,

        #region Report Info
        /// <summary>
        /// The header fields start here at value 1, directly after None. The fifteen members of
        /// this region take 1 through 15, so Report_Default_Title is 1 and Report_Info_MaskSize is
        /// 15.
        /// </summary>
        [Translation("Test Report")]
        Report_Default_Title,
        /// <summary>
        /// This is a separate member from the plain title, with its own value 2, so a continuation
        /// heading can be chosen without building it from the first title's text.
        /// </summary>
        [Translation("Test Report - Continued")]
        Report_Default_Continued_Title,
        [Translation("Workout Name")]
        Report_Info_WorkoutName,
        [Translation("Athlete Name")]
        Report_Info_AthleteName,
        [Translation("Weight")]
        Report_Info_Weight,
        [Translation("Test Date")]
        Report_Info_Date,
        [Translation("Date of Birth")]
        Report_Info_DOB,
        [Translation("Sex")]
        Report_Info_Sex,
        [Translation("Height")]
        Report_Info_Height,
        [Translation("Elapsed")]
        Report_Info_Elapsed,
        [Translation("Data Average")]
        Report_Info_DataAverage,
        [Translation("PDF Version")]
        Report_Info_PDFVersion,
        [Translation("Notes")]
        Report_Info_Notes,
        [Translation("User Piece Size")]
        Report_Info_UserPieceSize,
        [Translation("Mask Size")]
        Report_Info_MaskSize,
        #endregion

        #region Report DeviceInfo
        /// <summary>
        /// Device information follows straight on from the header fields, so its four members take
        /// 16 through 19. Regions only fold code in the editor and do not restart the numbering.
        /// </summary>
        [Translation("Device Information")]
        Report_DeviceInfo_Title,
        [Translation("Name")]
        Report_DeviceInfo_Name,
        [Translation("Measurement Types")]
        Report_DeviceInfo_Types,
        [Translation("Description")]
        Report_DeviceInfo_Description,
        #endregion

        #region Report ProtocolPhase
        /// <summary>
        /// The five protocol phase labels take 20 through 24. Their texts are display names only,
        /// so the spelling and hyphenation inside the strings can change without touching any
        /// value.
        /// </summary>
        [Translation("Warm-Up")]
        Report_ProtocolPhase_WarmUp,
        [Translation("Cool-Down")]
        Report_ProtocolPhase_CoolDown,
        [Translation("Settle-in")]
        Report_ProtocolPhase_SettleIn,
        [Translation("Measurement")]
        Report_ProtocolPhase_Measurement,
        [Translation("Test")]
        Report_ProtocolPhase_Test,
        #endregion

        #region Report Measures
        /// <summary>
        /// Measurement labels start at 25 and run through 67 over 43 members. The texts are short
        /// column-style abbreviations, and several different members share one text. Looking a
        /// member up from its display text therefore cannot always give a single answer, while
        /// looking up the text from a member always does.
        /// </summary>
        [Translation("Rf")]
        Report_Measure_RespiratoryFrequency,
        [Translation("Tv")]
        Report_Measure_TidalVolume,
        [Translation("Ve")]
        Report_Measure_Ventilation,
        [Translation("VO2")]
        Report_Measure_OxygenConsumption,
        /// <summary>
        /// The by-weight member carries exactly the same text as the absolute one before it. The
        /// attribute string alone does not tell the two quantities apart, and each member keeps its
        /// own value, 28 and 29.
        /// </summary>
        [Translation("VO2")]
        Report_Measure_OxygenConsumptionByWeight,
        [Translation("VCO2")]
        Report_Measure_CarbonDioxideProduction,
        /// <summary>
        /// The by-weight variant is paired the same way as VO2: identical text, distinct member.
        /// Changing one string does not change its twin.
        /// </summary>
        [Translation("VCO2")]
        Report_Measure_CarbonDioxideProductionByWeight,
        [Translation("RER")]
        Report_Measure_RespiratoryExchangeRatio,
        [Translation("FeO2")]
        Report_Measure_FractionOfExpiredOxygen,
        [Translation("FeCO2")]
        Report_Measure_FractionOfExpiredCO2,
        [Translation("Pressure")]
        Report_Measure_AmbientPressure,
        /// <summary>
        /// "Temp" is also the text of Report_Measure_Temperature further down. Both members print
        /// the same label even though they are separate identifiers.
        /// </summary>
        [Translation("Temp")]
        Report_Measure_FlowSensorTemp,
        [Translation("HUM")]
        Report_Measure_OxygenSensorHumidity,
        [Translation("AMB O2")]
        Report_Measure_AmbientO2,
        [Translation("AMB CO2")]
        Report_Measure_AmbientCO2,
        [Translation("Ve/VO2")]
        Report_Measure_VentilationVO2,
        [Translation("EqO2")]
        Report_Measure_EqO2,
        [Translation("EqCO2")]
        Report_Measure_EqCO2,
        [Translation("HR")]
        Report_Measure_HeartRate,
        [Translation("RR")]
        Report_Measure_HeartRRInterval,
        [Translation("HRV")]
        Report_Measure_HeartRateVariability,
        [Translation("Speed")]
        Report_Measure_Speed,
        [Translation("RPM")]
        Report_Measure_Cadence,
        [Translation("Power")]
        Report_Measure_CyclingPower,
        [Translation("SmO2")]
        Report_Measure_SmO2,
        [Translation("THb")]
        Report_Measure_THb,
        /// <summary>
        /// The power-target and speed-target members share the text "Target". Either one yields the
        /// same label, and the two keep distinct values, 49 and 50.
        /// </summary>
        [Translation("Target")]
        Report_Measure_StepPowerIntensity,
        [Translation("Target")]
        Report_Measure_StepSpeedIntensity,
        [Translation("SpO2")]
        Report_Measure_SpO2,
        [Translation("Lactate")]
        Report_Measure_Lactate,
        [Translation("RPE")]
        Report_Measure_RPE,
        [Translation("Temp")]
        Report_Measure_Temperature,
        [Translation("TSI")]
        Report_Measure_TSI,
        [Translation("HbDiff")]
        Report_Measure_HbDiff,
        [Translation("MState")]
        Report_Measure_MuscleState,
        /// <summary>
        /// Body and skin temperature get one-word labels. The wider title "CORE Body Temperature"
        /// is a separate member among the plots.
        /// </summary>
        [Translation("Body")]
        Report_Measure_BodyTemperature,
        [Translation("Skin")]
        Report_Measure_SkinTemperature,
        [Translation("Calories")]
        Report_Measure_OxygenConsumptionCalorie,
        [Translation("Incline")]
        Report_Measure_Inclination,
        [Translation("CHO")]
        Report_Measure_CarbohydrateOxidation,
        [Translation("FAT")]
        Report_Measure_FatOxidation,
        /// <summary>
        /// The percent sign and space are literal parts of the stored text. Only the two oxidation
        /// percentage labels include them; the absolute labels above do not.
        /// </summary>
        [Translation("% CHO")]
        Report_Measure_PercentageCarbohydrateOxidation,
        [Translation("% FAT")]
        Report_Measure_PercentageFatOxidation,
        #endregion

        #region Report Plots
        /// <summary>
        /// Plot titles take values 68 through 78. The texts are stored exactly as shown, including
        /// "GasExchange" without a space, so whatever is displayed reproduces that spelling.
        /// </summary>
        [Translation("Metabolic")]
        Report_Plot_Metabolic,
        [Translation("Ventilation")]
        Report_Plot_Ventilation,
        [Translation("GasExchange")]
        Report_Plot_GasExchange,
        [Translation("Motion")]
        Report_Plot_Motion,
        [Translation("Oxygenation")]
        Report_Plot_Oxygenation,
        [Translation("Train.Red-Muscle-Oxygenation")]
        Report_Plot_TrainRedOxygenation,
        [Translation("CORE Body Temperature")]
        Report_Plot_CORE,
        [Translation("Performance Load vs Hr")]
        Report_Plot_LoadToHRPerformance,
        [Translation("Performance Load vs VO2")]
        Report_Plot_LoadToVo2Performance,
        /// <summary>
        /// The line chart and the pie chart variants have the same title text but different
        /// members. Code can keep the two plots apart by identifier while they show the same
        /// heading.
        /// </summary>
        [Translation("Substrate Utilization")]
        Report_Plot_SubstrateUtilization,
        [Translation("Substrate Utilization")]
        Report_Plot_SubstrateUtilizationPie,
        #endregion

        #region Reports (Default, Step Test, RMR)
        /// <summary>
        /// This region holds both the graded exercise test texts and, from Report_RMR_Title on, the
        /// metabolic report texts, with no inner region between them. Numbering continues from the
        /// plots, so Report_Default_Metric_Max is 79 and the step-test part ends at 184.
        /// </summary>
        [Translation("Max")]
        Report_Default_Metric_Max,
        [Translation("Min")]
        Report_Default_Metric_Min,
        [Translation("Avg")]
        Report_Default_Metric_Average,
        [Translation("Graded Exercise Test Report")]
        Report_StepTest_Title,
        /// <summary>
        /// This general failure message is a separate member from the specific warnings that
        /// follow. Each condition can be reported on its own identifier, and several warnings can
        /// be listed alongside it.
        /// </summary>
        [Translation("Unable to calculate training zones.")]
        Report_TrainingZone_Error,
        /// <summary>
        /// Each warning names one condition on the thresholds VT1 and VT2 in words only. Nothing
        /// here compares heart rates or times, so editing these strings changes only what is
        /// printed.
        /// </summary>
        [Translation("Heart rate for VT1 must be greater than zero.")]
        Report_TrainingZone_Warning_VT1Zero,
        [Translation("Heart rate for VT2 must be greater than zero.")]
        Report_TrainingZone_Warning_VT2Zero,
        [Translation("Heart rate for VT1 must be less than VT2.")]
        Report_TrainingZone_Warning_VT2LessThanVT1,
        [Translation("Difference in Heart rate of VT1 and VT2 is too small.")]
        Report_TrainingZone_Warning_VT2DeltaVT1,
        [Translation("Time of VT1 should be less than VT2.")]
        Report_TrainingZone_Warning_VT2TimeLessThenVT1Time,
        /// <summary>
        /// The bounds 40 to 220, 0 to 1000 and 0 to 100 are plain characters inside the message
        /// strings. Changing them alters the displayed wording but not any limit applied to data,
        /// because this enum carries no values of that kind.
        /// </summary>
        [Translation("Heart rates should be between 40 - 220 in all zones.")]
        Report_TrainingZone_Warning_TrainingZoneHeartRateOutOfRange,
        [Translation("Wattage should be between 0 - 1000 in all zones.")]
        Report_TrainingZone_Warning_TrainingZonePowerIntensityOutOfRange,
        [Translation("Speed should be between 0 - 100 in all zones")]
        Report_TrainingZone_Warning_TrainingZoneSpeedIntensityOutOfRange,
        [Translation("Heart rates should increase sequentially between all zones.")]
        Report_TrainingZone_Warning_TrainingZoneHeartRateIncreasingSequentially,
        /// <summary>
        /// The step count range appears only in the message text. The member has its own
        /// identifier, so it can be shown independently of the zone range warnings above it.
        /// </summary>
        [Translation("The athlete should complete 8-12 steps for optimal threshold and training zone detection.")]
        Report_TrainingZone_Warning_StepTestRecommendedStepCount,
        [Translation("Maximal Metrics")]
        Report_StepTest_MaximalMetrics_Title,
        [Translation("VO2max")]
        Report_StepTest_MaximalMetrics_VO2max_Title,
        [Translation("Heart Rate")]
        Report_StepTest_MaximalMetrics_HeartRate_Title,
        [Translation("Ventilation")]
        Report_StepTest_MaximalMetrics_Ventilation_Title,
        [Translation("Tidal Volume")]
        Report_StepTest_MaximalMetrics_TidalVolume_Title,
        [Translation("Respiratory")]
        Report_StepTest_MaximalMetrics_Respiratory_Title,
        [Translation("Frequency")]
        Report_StepTest_MaximalMetrics_Frequency_Title,
        [Translation("Power")]
        Report_StepTest_MaximalMetrics_Power_Title,
        [Translation("Speed")]
        Report_StepTest_MaximalMetrics_Speed_Title,
        /// <summary>
        /// Detail lines such as this one are full sentences stored as one attribute string each.
        /// Any translated replacement has to be one whole string as well, because the member maps
        /// to exactly one text.
        /// </summary>
        [Translation("Maximal metrics values are provided at the time of VO2Max.")]
        Report_StepTest_MaximalMetrics_Detail,
        [Translation("Ventilatory Thresholds")]
        Report_StepTest_VentilatoryThresholds_Title,
        [Translation("Heart Rate")]
        Report_StepTest_VentilatoryThresholds_HeartRate_Title,
        [Translation("Calories")]
        Report_StepTest_VentilatoryThresholds_Calories_Title,
        [Translation("Power")]
        Report_StepTest_VentilatoryThresholds_Power_Title,
        [Translation("Speed")]
        Report_StepTest_VentilatoryThresholds_Speed_Title,
        /// <summary>
        /// This single short placeholder text serves wherever the step-test pages have no value to
        /// show, and it has its own identifier.
        /// </summary>
        [Translation("N/A")]
        Report_StepTest_NA,
        [Translation("Ventilatory thresholds are transitions in breathing patterns.")]
        Report_StepTest_VentilatoryThresholds_Detail_One,
        [Translation("VT1 marks ventilation increasing faster than VO2.")]
        Report_StepTest_VentilatoryThresholds_Detail_Two,
        [Translation("VT2 is the point of sustainable output.")]
        Report_StepTest_VentilatoryThresholds_Detail_Three,
        [Translation("How Your VO2max Compares to Others")]
        Report_StepTest_VO2Scale_Title,
        [Translation("This scale shows how your VO2max compares to statistical norms for you to track changes over time.")]
        Report_StepTest_VO2Scale_Detail,
        [Translation("Training Zones")]
        Report_StepTest_TrainingZones_Title,
        /// <summary>
        /// Long explanatory paragraphs are stored as single strings with no placeholders. Passing
        /// them through string.Format needs no arguments, but any literal brace added to such a
        /// text would then have to be doubled.
        /// </summary>
        [Translation("Training Zones are calculated using your ventilatory thresholds to accurately determine your optimal training intensities, based on your unique physiology. If your thresholds cannot be found, Training Zones are calculated based on the relationship between your VO2, heart rate, and mechanical output.")]
        Report_StepTest_TrainingZones_Calculation_Title,
        [Translation("Analysis Validation - please review the following for more accurate calculations")]
        Report_StepTest_TrainingZones_Validation_Title,
        [Translation("Warm Up")]
        Report_StepTest_TrainingZones_WarmUp_Title,
        [Translation("Fat Burning")]
        Report_StepTest_TrainingZones_FatBurning_Title,
        [Translation("Endurance")]
        Report_StepTest_TrainingZones_Endurance_Title,
        [Translation("Vigorous")]
        Report_StepTest_TrainingZones_Vigorous_Title,
        [Translation("Maximal")]
        Report_StepTest_TrainingZones_Maximal_Title,
        [Translation("Heart Rate [bpm]")]
        Report_StepTest_TrainingZones_HeartRate_Title,
        [Translation("Calories [kcal/hr]")]
        Report_StepTest_TrainingZones_Calories_Title,
        [Translation("Power")]
        Report_StepTest_TrainingZones_Power_Title,
        [Translation("Speed")]
        Report_StepTest_TrainingZones_Speed_Title,
        /// <summary>
        /// The VO2 rating labels are declared from lowest to highest, so their values rise with the
        /// rating: VeryPoor is 127 and Superior is 132. Ordering comparisons between these members
        /// follow the rating, for example Fair (129) compares less than Good (130).
        /// </summary>
        [Translation("Very Poor")]
        Report_StepTest_VO2Scale_VeryPoor_Title,
        [Translation("Poor")]
        Report_StepTest_VO2Scale_Poor_Title,
        [Translation("Fair")]
        Report_StepTest_VO2Scale_Fair_Title,
        [Translation("Good")]
        Report_StepTest_VO2Scale_Good_Title,
        [Translation("Excellent")]
        Report_StepTest_VO2Scale_Excellent_Title,
        [Translation("Superior")]
        Report_StepTest_VO2Scale_Superior_Title,
        /// <summary>
        /// The scale's None label comes right after Superior with value 133. An ordering comparison
        /// therefore places it above every real rating, unlike the top-level None, which is 0.
        /// </summary>
        [Translation("None")]
        Report_StepTest_VO2Scale_None_Title,
        /// <summary>
        /// "Learn the Fundamentals" appears again as Report_RMR_Fundamentals_Title, and "Technical
        /// Details" likewise has a step-test and a metabolic member. Each page can change its
        /// heading without affecting the other.
        /// </summary>
        [Translation("Learn the Fundamentals")]
        Report_StepTest_Learn_Title,
        [Translation("Maximal Oxygen Consumption")]
        Report_StepTest_Maximal_Oxygen_Consumption_Title,
        [Translation("Maximal oxygen consumption (VO2max) describes the bodies' capacity to maximally uptake oxygen from the environment and use it in skeletal muscle during intense full-body exercise and is considered the gold-standard measurement for cardiorespiratory fitness.")]
        Report_StepTest_Maximal_Oxygen_Consumption_Detail,
        [Translation("What determines VO2max?")]
        Report_StepTest_What_determines_VO2max_Title,
        [Translation("When oxygen enters the body it enters through the lungs, and is loaded onto red blood cells, which are then pumped by the heart to muscles where oxygen is ultimately converted to water to synthesize energy for continued muscle contraction. Therefore, VO2max is determined by the integration of all the parts necessary for transport, delivery and utilization.  There are four main determinants of VO2max:")]
        Report_StepTest_What_determines_VO2max_Detail,
        /// <summary>
        /// The numbering "1)" through "4)" is part of each title string, not generated. Reordering
        /// how these titles are shown would leave the printed numbers as written here.
        /// </summary>
        [Translation("1) Pulmonary Diffusion Capacity")]
        Report_StepTest_Pulmonary_Title,
        [Translation("The ability of the lungs to uptake large volumes of air and exchange oxygen and carbon dioxide through the alveoli.")]
        Report_StepTest_Pulmonary_Detail,
        [Translation("2) Cardiac Output")]
        Report_StepTest_Cardic_Title,
        [Translation("The ability of the heart to pump large volumes of oxygenated blood.")]
        Report_StepTest_Cardic_Detail,
        [Translation("3) Oxygen Carrying Capacity of the Blood")]
        Report_StepTest_Blood_Title,
        [Translation("The amount of oxygen that can transported to the muscle.")]
        Report_StepTest_Blood_Detail,
        [Translation("4) Skeletal Muscle Oxygen Extraction")]
        Report_StepTest_Skeletal_Title,
        [Translation("The muscle's ability to uptake and utilize oxygen.")]
        Report_StepTest_Skeletal_Detail,
        [Translation("While a VO2max test does not determine which system is limiting performance, gaining an understanding of the physiology behind VO2max can help you make informed decisions for exercise prescription.")]
        Report_StepTest_VO2max_Detail,
        [Translation("Interpret Your Workout")]
        Report_StepTest_Interpret_Title,
        [Translation("How Your VO2 Compares to Others")]
        Report_StepTest_VO2Compares_Title,
        [Translation("Your measured VO2max is a gold-standard. Here we compare it across the population based on age, gender, and weight. Lower VO2max is associated with an increased risk of cardiovascular disease, while higher VO2max is associated with decreases in all-cause mortality.")]
        Report_StepTest_VO2Compares_Detail,
        [Translation("Good VO2max")]
        Report_StepTest_Good_VO2Max_Title,
        [Translation("A score of 99% means you're in the top 1% of your peers in terms of VO2max. A good VO2max correlates strongly with fitness capability and a reduction in all-cause mortality.")]
        Report_StepTest_Good_VO2Max_Detail,
        [Translation("Poor VO2max")]
        Report_StepTest_Poor_VO2Max_Title,
        [Translation("A score of 10% is low but it means you have plenty of room for improvement. Today is the best day to begin a new lifestyle.")]
        Report_StepTest_Poor_VO2Max_Detail,
        [Translation("Use Your Training Zones")]
        Report_StepTest_UseTrainingZones_Title,
        [Translation("Use these training zones to set the intensity of your regular workouts.Determining training zones from a VO2max test is much more accurate than doing so by estimation or with a fitness tracker.")]
        Report_StepTest_UseTrainingZones_Detail,
        [Translation("Technical Details")]
        Report_StepTest_Technical_Details_Title,
        /// <summary>
        /// This text describes a 60-second moving average in words only. The enum performs no
        /// averaging, so the sentence must be kept in step by hand with whatever produces the
        /// displayed numbers.
        /// </summary>
        [Translation("VO2max is the maximum value of the VO2 trend after applying a 60-second moving average. The same logic applies to the displayed heart rate and intensity values.")]
        Report_StepTest_Technical_Details_One,
        [Translation("When your ventilatory thresholds are detected, your Training Zones are optimized for you by using the thresholds to accurately identify the workloads which demarcate each zone. If your thresholds cannot be detected, Training Zones are calculated by the %VO2max method, which can be found in the ACSM Guidelines. This uses the linear relationship between your VO2, load, and heart rate.")]
        Report_StepTest_Technical_Details_Two,
        [Translation("Train Your VO2")]
        Report_StepTest_TrainVO2_Title,
        [Translation("Improve VO2max")]
        Report_StepTest_ImproveVO2_Title,
        [Translation("Wherever your VO2max falls in comparison to others, the good news is that it is highly trainable. Through concerted training, VO2max can be increased by 10 - 25%. Gradual introduction to the following workouts will lead to the most maintainable and consistent progress towards increasing your fitness.")]
        Report_StepTest_ImproveVO2_Detail,
        [Translation("There are a few different exercise modalities that have been shown to most effectively increase VO2max; these range from relatively short (30s) intense intervals, to longer (30min) less intense intervals.")]
        Report_StepTest_ImproveVO2_Detail_Two,
        [Translation("Sprint Interval Training (SIT)")]
        Report_StepTest_Sprint_Interval_Title,
        [Translation("Exercise in Zone 5 for 30s then rest for 2-4 minutes. Repeat this 4-6 times.")]
        Report_StepTest_Sprint_Interval_Detail,
        [Translation("High Intensity Interval Training (HIIT)")]
        Report_StepTest_High_Intensity_Title,
        [Translation("Exercise in Zone 3 or 4 for 3-5 minutes then rest for 3-5 minutes. Repeat this 3-5 times.")]
        Report_StepTest_High_Intensity_Detail,
        [Translation("Medium Intensity Continuous Training (MICT)")]
        Report_StepTest_Med_Intensity_Title,
        [Translation("Exercise steadily in Zone 2-3 for 20-45min.")]
        Report_StepTest_Med_Intensity_Detail,
        [Translation("Practical Recommendations")]
        Report_StepTest_Recommendations_Title,
        [Translation("Of the above training modalities start with the one you have done the LEAST. Slowly introduce 1-2 VO2max workouts into your weekly routine. Days before and after VO2max workouts should be VERY EASY recovery (i.e. Zone 1-2 ONLY). Follow this training plan for 4-6 weeks, then switch out the style of VO2max workout for another every 4-6 weeks. After each 4 to 6 week phase reassess VO2max to track your progress.")]
        Report_StepTest_Recommendations_Detail,
        [Translation("A proper training plan should also include strength training, proper warm-ups, and mobility.")]
        Report_StepTest_Recommendations_Detail_Two,
        [Translation("Workout Guidelines")]
        Report_StepTest_WorkoutGuidelines_Title,
        [Translation("Type")]
        Report_StepTest_WorkoutGuidelines_Type,
        [Translation("Frequency")]
        Report_StepTest_WorkoutGuidelines_Frequency,
        [Translation("Repetitions")]
        Report_StepTest_WorkoutGuidelines_Repetitions,
        [Translation("Duration")]
        Report_StepTest_WorkoutGuidelines_Duration,
        [Translation("Intensity")]
        Report_StepTest_WorkoutGuidelines_Intensity,
        [Translation("Rest")]
        Report_StepTest_WorkoutGuidelines_Rest,
        [Translation("Ratio")]
        Report_StepTest_WorkoutGuidelines_Ratio,
        /// <summary>
        /// These short strings serve as cells of the workout guidelines table, under the column
        /// headings declared just above. Each cell text has its own member, even where the wording
        /// is general.
        /// </summary>
        [Translation("3x per week")]
        Report_StepTest_WorkoutGuidelines_ThreeTimesWeekly,
        [Translation("All-out")]
        Report_StepTest_WorkoutGuidelines_AllOut,
        [Translation("As hard as possible")]
        Report_StepTest_WorkoutGuidelines_Hard_As_Possible,
        [Translation("Just over threshold")]
        Report_StepTest_WorkoutGuidelines_Over_Threshold,

        /// <summary>
        /// The metabolic report texts begin here with value 185 and run to 292 at the last member.
        /// They sit in the same region as the step-test texts, and only the Report_RMR_ prefix
        /// separates them.
        /// </summary>
        [Translation("Metabolic Report")]
        Report_RMR_Title,
        [Translation("Resting Energy Expenditure")]
        Report_RMR_REE_Title,
        [Translation("This is an objective measure of your daily energy expenditure at rest. You can master a healthy weight by monitoring your caloric intake.")]
        Report_RMR_REE_Details,
        [Translation("Your Metabolism [%]")]
        Report_RMR_YourMetabolism_Title,
        [Translation("This is how your metabolism compares to the average given your age, weight, height, and sex.")]
        Report_RMR_YourMetabolism_Details,
        /// <summary>
        /// The slow, normal and fast texts here have the same wording as the MetabolismScale
        /// members at the end and the heart-rate and HRV labels. They stay separate identifiers, so
        /// each scale can be reworded alone.
        /// </summary>
        [Translation("Slow")]
        Report_RMR_YourMetabolism_Slow,
        [Translation("Normal")]
        Report_RMR_YourMetabolism_Normal,
        [Translation("Fast")]
        Report_RMR_YourMetabolism_Fast,
        [Translation("Resting Heart Rate [bpm]")]
        Report_RMR_YourRestingHeartRate_Title,
        [Translation("Those who achieve a resting heart rate under 50 live the longest.")]
        Report_RMR_YourRestingHeartRate_Details,
        [Translation("Ideal")]
        Report_RMR_YourRestingHeartRate_Ideal,
        [Translation("Normal")]
        Report_RMR_YourRestingHeartRate_Normal,
        [Translation("Fast")]
        Report_RMR_YourRestingHeartRate_Fast,
        [Translation("Heart Rate Variability")]
        Report_RMR_YourHeartRateVariability_Title,
        [Translation("A higher HRV is associated with better health and fitness.")]
        Report_RMR_YourHeartRateVariability_Detail,
        [Translation("Compare with future scores")]
        Report_RMR_YourHeartRateVariability_Compare,
        [Translation("High HRV is better")]
        Report_RMR_YourHeartRateVariability_Rating,
        [Translation("Weight")]
        Report_RMR_YourWeight_Title,
        [Translation("Body Mass Index")]
        Report_RMR_YourBMI_Title,
        [Translation("Being overweight is associated with an increased risk of all-cause mortality.")]
        Report_RMR_YourBMI_Details,
        [Translation("Underweight")]
        Report_RMR_YourBMI_Underweight,
        [Translation("Healthy")]
        Report_RMR_YourBMI_Healthy,
        [Translation("Overweight")]
        Report_RMR_YourBMI_Overweight,
        [Translation("Obese")]
        Report_RMR_YourBMI_Obese,
        [Translation("Morbidly")]
        Report_RMR_YourBMI_Morbidly,
        [Translation("Fuel Sources")]
        Report_RMR_FuelSources_Title,
        /// <summary>
        /// This is a composite format string with two placeholders, fat calories in {0} and
        /// carbohydrate calories in {1}. string.Format with fewer than two arguments throws a
        /// FormatException, and extra arguments are ignored.
        /// </summary>
        [Translation("Your body burns {0} calories of fat, and {1} calories of carbs daily when at rest.")]
        Report_RMR_FuelSources_Detail,
        [Translation("Caloric Balance")]
        Report_RMR_CaloricBalance_Title,
        /// <summary>
        /// Only one placeholder is used. The calorie value is inserted with its default formatting,
        /// so no rounding happens inside the string itself.
        /// </summary>
        [Translation("You need to eat on average {0} calories to maintain your current weight.")]
        Report_RMR_CaloricBalance_MaintainWeight,
        /// <summary>
        /// {0:0.#} prints the calorie deficit with at most one decimal digit. 312.46 becomes
        /// "312.5", and 300 becomes "300" with no trailing ".0". {1} takes the goal weight and {2}
        /// the number of weeks, so three arguments are needed or string.Format throws.
        /// </summary>
        [Translation("ou need to eat {0:0.#} fewer calories than you burn daily to achieve your goal of weighing {1} in {2} weeks.")]
        Report_RMR_CaloricBalance_Other,
        [Translation("Current weight:")]
        Report_RMR_CaloricBalance_Weight_Title,
        [Translation("Goal weight:")]
        Report_RMR_CaloricBalance_GoalWeight_Title,
        [Translation("Weeks to attain:")]
        Report_RMR_CaloricBalance_Weeks_Title,
        [Translation("Weekly loss goal:")]
        Report_RMR_CaloricBalance_WeeklyGoal_Title,
        [Translation("Activity level:")]
        Report_RMR_CaloricBalance_ActivityLevel_Title,
        [Translation("You Burn")]
        Report_RMR_CaloricBalance_YouBurn_Title,
        /// <summary>
        /// A single placeholder is followed by the literal word. For example, a value of 2150
        /// formats as "2150 Calories".
        /// </summary>
        [Translation("{0} Calories")]
        Report_RMR_CaloricBalance_Calories_Title,
        [Translation("Total Daily Energy")]
        Report_RMR_CaloricBalance_TotalDailyEnergy_Title,
        [Translation("Expenditure")]
        Report_RMR_CaloricBalance_Expenditure_Title,
        /// <summary>
        /// From here the caloric balance strings are sentence fragments in pairs or triples, such
        /// as "Energy you exert in" followed by "staying active.". A translation has to keep each
        /// piece joinable with its neighbour, because each member holds only one piece.
        /// </summary>
        [Translation("Energy you exert in")]
        Report_RMR_CaloricBalance_EnergyYouExert_Title,
        [Translation("staying active.")]
        Report_RMR_CaloricBalance_StayingActive_Title,
        [Translation("Energy used by your")]
        Report_RMR_CaloricBalance_EnergyUsed_Title,
        [Translation("body at rest.")]
        Report_RMR_CaloricBalance_BodyAtRest_Title,
        [Translation("Goal Ingestion")]
        Report_RMR_CaloricBalance_GoalIngestion_Title,
        [Translation("Daily Caloric Intake")]
        Report_RMR_CaloricBalance_DailyCaloricIntake_Title,
        [Translation("You must consistently")]
        Report_RMR_CaloricBalance_YouMustConsistently_Title,
        [Translation("eat less than you burn")]
        Report_RMR_CaloricBalance_EatLessThanYouBurn_Title,
        [Translation("in order to lose weight.")]
        Report_RMR_CaloricBalance_ToLoseWeight_Title,
        [Translation("Learn the Fundamentals")]
        Report_RMR_Fundamentals_Title,
        [Translation("Energy Balance")]
        Report_RMR_Fundamentals_EnergyBalance_Title,
        [Translation("The primary determinant of weight management is energy balance. Energy balance describes the difference between energy consumed and energy burned, measured in calories. Measuring metabolic rate is the first step in managing energy balance.")]
        Report_RMR_Fundamentals_EnergyBalance_Details,
        [Translation("How is Energy Burned?")]
        Report_RMR_Fundamentals_EnergyBurned_Title,
        /// <summary>
        /// The formula text ends with a plus sign and continues in the Thermogenesis member that
        /// follows. The two members together form one displayed expression.
        /// </summary>
        [Translation("Expenditure[kcal] = RMR + Activity + Exercise +")]
        Report_RMR_Fundamentals_Expenditure_Title,
        [Translation("Thermogenesis from food")]
        Report_RMR_Fundamentals_Thermogenesis_Title,
        [Translation("Resting Metabolic Rate (RMR)")]
        Report_RMR_Fundamentals_RMR_Title,
        [Translation("Resting metabolic rate is the amount of energy your body would burn if you laid around all day. This measure is unique to each individual and is largely determined by lean muscle mass and organ function. Your unique RMR was measured today.")]
        Report_RMR_Fundamentals_RMR_Details,
        [Translation("Activity and Lifestyle")]
        Report_RMR_Fundamentals_Activity_Title,
        [Translation("Anything you do requires energy. How much you move on average throughout the day has the greatest effect on your caloric expenditure - even more than exercise.")]
        Report_RMR_Fundamentals_Activity_Details,
        [Translation("Exercise")]
        Report_RMR_Fundamentals_Exercise_Title,
        [Translation("While exercise does not typically make up a large proportion of the total calories burned,it does help to increase lean muscle mass which can increase your RMR over time.")]
        Report_RMR_Fundamentals_Exercise_Details,
        [Translation("Thermogenic Effect of Food")]
        Report_RMR_Fundamentals_Thermogenic_Title,
        [Translation("Your body burns a small amount of energy to digest the food you eat. This is the reason you must fast before measuring RMR.")]
        Report_RMR_Fundamentals_Thermogenic_Details,
        [Translation("How is Energy Consumed?")]
        Report_RMR_Fundamentals_EnergyConsumed_Title,
        [Translation("Consumption[kcal] = Food Eaten")]
        Report_RMR_Fundamentals_Consumption_Title,
        [Translation("The food you consume throughout the day constitutes your energy consumption and can be categorized as fats, carbohydrates, and proteins.")]
        Report_RMR_Fundamentals_Consumption_Details,
        [Translation("Interpret Your Metabolic Report")]
        Report_RMR_Interpret_Title,
        [Translation("How to Use the Caloric Balance")]
        Report_RMR_Interpret_HowToUse_Title,
        [Translation("Weight Loss")]
        Report_RMR_Interpret_WeightLoss_Title,
        [Translation("To lose weight, you must consume fewer calories than you burn. Depending on your weight loss goals it is generally safe to consume 250-750 fewer calories daily.")]
        Report_RMR_Interpret_WeightLoss_Details,
        [Translation("Weight Gain")]
        Report_RMR_Interpret_WeightGain_Title,
        [Translation("To gain weight, you must consume more calories than you burn. If your goals are to gain lean mass through proper exercise, then consuming 250-750 more calories than you burn will help you to effectively gain weight.")]
        Report_RMR_Interpret_WeightGain_Details,
        [Translation("Weight Maintenance")]
        Report_RMR_Interpret_WeightMaintenance_Title,
        [Translation("Eating at caloric maintenance causes no change in weight.")]
        Report_RMR_Interpret_WeightMaintenance_Details,
        [Translation("How Your Metabolism Compares")]
        Report_RMR_Interpret_Metabolism_Title,
        /// <summary>
        /// The backslash sequences put literal double quote characters into the text. They are C#
        /// string escapes, not part of the displayed wording.
        /// </summary>
        [Translation("Your measured metabolism is a \"gold standard\". Here we compare it to the general population given your weight, height, age and sex.")]
        Report_RMR_Interpret_Metabolism_Details,
        [Translation("Fast Metabolism")]
        Report_RMR_Interpret_FastMetabolism_Title,
        [Translation("A score of +10 means your metabolism is 10% faster than people similar to you.")]
        Report_RMR_Interpret_FastMetabolism_Details,
        [Translation("Slow Metabolism")]
        Report_RMR_Interpret_SlowMetabolism_Title,
        [Translation("A score of -10 means your metabolism is 10% slower than people similar to you.")]
        Report_RMR_Interpret_SlowMetabolism_Details,
        [Translation("Resting Heart Rate")]
        Report_RMR_Interpret_RHR_Title,
        [Translation("A resting heart rate under 50 beats per minute (BPM) is associated with the lowest risk of all-cause mortality. Risk of all-cause mortality increases two-fold at 80bpm.")]
        Report_RMR_Interpret_RHR_Details,
        [Translation("Heart Rate Variability (HRV)")]
        Report_RMR_Interpret_HRV_Title,
        [Translation("Heart Rate Variability describes the variation of time between heart beats. HRV depends on age, fitness, and mental state. As your fitness improves your HRV should increase.")]
        Report_RMR_Interpret_HRV_Details,
        [Translation("Ideal")]
        Report_RMR_Interpret_HRV_Ideal,
        [Translation("Normal")]
        Report_RMR_Interpret_HRV_Normal,
        [Translation("Fast")]
        Report_RMR_Interpret_HRV_Fast,
        [Translation("Body Mass Index")]
        Report_RMR_Interpret_BMI_Title,
        /// <summary>
        /// The formula is display text only. For example, 70 kg over 1.75 m squared gives 70 /
        /// 3.0625 ≈ 22.9, which the next member's text places in the 20 to 25 band.
        /// </summary>
        [Translation("BMI = weight[kg] / height[m] ^ 2")]
        Report_RMR_Interpret_BMI_Details_One,
        [Translation("BMI is an approximate measure of much weight someone is carrying relative to their height. BMI between 20 and 25 have been associated with lower risk of all-cause mortality. Very muscular people will score artificially high on the BMI scale.")]
        Report_RMR_Interpret_BMI_Details_Two,
        [Translation("Achieve Your Nutritional Goals")]
        Report_RMR_NutritionalGoals_Title,
        [Translation("Where to Start")]
        Report_RMR_NutritionalGoals_Details_One,
        [Translation("Weight management can be challenging and most often requires us to change the way we perceive food and exercise. Make slow changes and remember, whether you are gaining, losing or maintaining weight, it all comes back to energy balance; manage the calories consumed with the calories burned.")]
        Report_RMR_NutritionalGoals_Details_Two,
        [Translation("Proper weight management comes from adjusting both sides of the energy balance equation.")]
        Report_RMR_NutritionalGoals_Details_Three,
        [Translation("Scientists call the activity you do all day that aren't deliberate exercise non-exercise activity thermogenesis (NEAT). This activity includes walking from room to room, gardening and even fidgeting. NEAT typically accounts for 100 to 800 calories burned daily. The easiest way to change the number of calories you burn is to move more. Take the stairs instead of the elevator. Park your car further from work. Change seated meetings to walking meetings. If you are trying to increase caloric burn through exercise, the duration is just as important as the intensity.")]
        Report_RMR_NutritionalGoals_Details_Four,
        [Translation("If you are reducing calories to help with weight loss, make sure you are not sacrificing your protein. Follow nutritional guidelines to ensure you are supplying your body with the nutrients needed to keep your muscles healthy. Having muscle mass, also known as lean mass, is one of the keys to maintaining a higher metabolism. Following proper exercise guidelines, and the recommendations of your health professional will help you to increase and maintain muscle mass while safely pursuing your weight goals.")]
        Report_RMR_NutritionalGoals_Details_Five,
        [Translation("Technical Details")]
        Report_RMR_TechnicalDetails_Title,
        /// <summary>
        /// The equation names, the RQ value and the MET wording in these technical notes are fixed
        /// text. Nothing in the enum ties them to any calculation.
        /// </summary>
        [Translation("RMR is calculated using the Weir equation, assuming an RQ of 0.85.")]
        Report_RMR_TechnicalDetails_Details_One,
        [Translation("Predicted RMR used in the metabolic comparison uses the Mifflin St. Joer equation.")]
        Report_RMR_TechnicalDetails_Details_Two,
        [Translation("Activity level is calculated as a percent of your RMR. Each option makes an assumption of your average daily MET value:")]
        Report_RMR_TechnicalDetails_Details_Three,
        /// <summary>
        /// Each activity level text ends in a trailing space that is part of the stored string.
        /// Whatever text is appended after it, such as a MET value, appears separated by that
        /// space, and trimming the attribute string would run the two together.
        /// </summary>
        [Translation("Sedentary ")]
        Report_RMR_TechnicalDetails_Sedentary,
        [Translation("Light ")]
        Report_RMR_TechnicalDetails_Light,
        [Translation("Moderate ")]
        Report_RMR_TechnicalDetails_Moderate,
        [Translation("Very ")]
        Report_RMR_TechnicalDetails_Very,
        [Translation("Extra ")]
        Report_RMR_TechnicalDetails_Extra,
        /// <summary>
        /// The citation title inside this text is wrapped in escaped double quotes, so the
        /// displayed string contains literal quote marks around it.
        /// </summary>
        [Translation("Resting heart rate scale: \"Elevated resting heart rate, physical fitness and all-cause mortality\" by Magnus Thorsten Jensen et al.")]
        Report_RMR_TechnicalDetails_Details_Four,
        /// <summary>
        /// These three metabolism scale labels repeat the wording of the YourMetabolism members. As
        /// the last three members they hold values 290 through 292, and appending new members after
        /// them leaves every existing value unchanged.
        /// </summary>
        [Translation("Slow")]
        Report_RMR_MetabolismScale_Slow,
        [Translation("Normal")]
        Report_RMR_MetabolismScale_Normal,
        [Translation("Fast")]
        Report_RMR_MetabolismScale_Fast,
        #endregion
    }
}
