using CYMENIA.Common.Data;

namespace CYMENIA.Common.DataProcessing
{
  using System;

  public static class MeasurementDataProcessorFactory
  {
    public enum UseCase
    {
      LiveData,
      PlotData,
      MaximalData,
      WeightedMaximalData,
    }

    /// <summary>
    /// Returns null when a measurement type needs no smoothing for the use case, and callers then
    /// pass the data through unchanged.
    /// </summary>
    public static IMeasurementDataProcessor Create(MeasurementIdentifier id, UseCase usecase = UseCase.LiveData)
    {
      if (usecase == UseCase.MaximalData)
      {
        return CreateForMaximalData(id);
      }
      if (usecase == UseCase.WeightedMaximalData)
      {
        return CreateForWeightedMaximalData(id);
      }

      // Only the plot and live branches below use this flag; maximal use cases return before it is
      // read.
      bool isPeldeTixData = Data.TypeExtensions.MeasurementTypeDeviceType.DeviceType(id.Type) == DeviceType.PeldeTixUnit;

      // These plot cases are checked before the device check, so these types get this smoothing
      // even when they come from that device.
      if (usecase == UseCase.PlotData)
      {
        switch (id.Type)
        {
          case MeasurementType.Cadence:
          case MeasurementType.Speed:
          case MeasurementType.CyclingPower:
          case MeasurementType.HeartRateVariability:
          case MeasurementType.CarbohydrateOxidation:
          case MeasurementType.FatOxidation:
          case MeasurementType.CarbohydrateOxidationEnergy:
          case MeasurementType.FatOxidationEnergy:
            return new SimpleMovingAverageDataProcessor(id, 15);
          case MeasurementType.SmO2:
          case MeasurementType.THb:
          case MeasurementType.TSI:
          case MeasurementType.HbDiff:
            return new TimeWindowMovingAverageDataProcessor(id, TimeSpan.FromSeconds(10), 10);
        }
      }

      // For this device, plot data averages up to 8 samples within 30 s, and live data averages up
      // to 4 samples within 15 s.
      if (isPeldeTixData)
      {
        if (usecase == UseCase.PlotData)
        {
          return new TimeWindowMovingAverageDataProcessor(id, TimeSpan.FromSeconds(30), 8);
        }

        return new TimeWindowMovingAverageDataProcessor(id, TimeSpan.FromSeconds(15), 4);
      }

      switch (id.Type)
      {
        case MeasurementType.HeartRate:
          return new TimeWindowMovingAverageDataProcessor(id, TimeSpan.FromSeconds(5), 5);
        case MeasurementType.Cadence:
        case MeasurementType.Speed:
        case MeasurementType.CyclingPower:
        case MeasurementType.TSI:
        case MeasurementType.HbDiff:
        case MeasurementType.HeartRateVariability:
          return new TimeWindowMovingAverageDataProcessor(id, TimeSpan.FromSeconds(5), 5);
        default:
          return null;
      }
    }


    /// <summary>
    /// Oxygen and carbon dioxide use a 60-sample average. Oxidation and haemoglobin types return
    /// null and stay unsmoothed. Every other type uses a 15-sample average.
    /// </summary>
    public static IMeasurementDataProcessor CreateForMaximalData(MeasurementIdentifier id)
    {
      switch (id.Type)
      {
        // V'O2 and V'CO2
        case MeasurementType.OxygenConsumption:
        case MeasurementType.CarbonDioxideProduction:
          return new SimpleMovingAverageDataProcessor(id, 60);
        // C', F', HbT, SmO2, TSI, HbDiff
        case MeasurementType.CarbohydrateOxidation:
        case MeasurementType.FatOxidation:
        case MeasurementType.THb:
        case MeasurementType.SmO2:
        case MeasurementType.TSI:
        case MeasurementType.HbDiff:
          return null;
        default:
          return new SimpleMovingAverageDataProcessor(id, 15);
      }
    }

    /// <summary>
    /// Creates an <see cref="IMeasurementDataProcessor"/> that is used to process maximal test measurement data.
    /// <para/>
    /// The length of time that data is averaged for maximal tests is dependent on the type of data that is being processed.
    ///
    /// Vo2 and VCo2 have a specific length of time they should be averaged over and a set processor is used. This processor
    /// is primarily designed for processing of data with a single value over a time period and is therefore used to process
    /// data such as heart rate in addition to vo2 and vco2.
    /// 
    /// Data that does not need to be processed returns null.     
    /// </summary>
    public static IMeasurementDataProcessor CreateForWeightedMaximalData(MeasurementIdentifier id)
    {
      // Samples that carry a weight count in proportion to it within the 60 s window, unlike the
      // sample-count average used for maximal data.
      switch (id.Type)
      {
        case MeasurementType.OxygenConsumption:
        case MeasurementType.CarbonDioxideProduction:
          return new TimeWeightedMovingAverageDataProcessor(id, TimeSpan.FromSeconds(60));
        case MeasurementType.CarbohydrateOxidation:
        case MeasurementType.FatOxidation:
        case MeasurementType.THb:
        case MeasurementType.SmO2:
        case MeasurementType.TSI:
        case MeasurementType.HbDiff:
          return null;
        default:
          return new SimpleMovingAverageDataProcessor(id, 15);
      }
    }
  }
}
