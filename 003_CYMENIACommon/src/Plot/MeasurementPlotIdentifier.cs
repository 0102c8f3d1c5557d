/*
 * Identifies which kind of measurement plot this is; Other = 0 is the default, and values 1–11
 * name specific plots.
 */
namespace CYMENIA.Common.Plot {
    public enum MeasurementPlotIdentifier {
        Other = 0,
        Metabolic = 1,
        Ventilation = 2,
        GasExchange = 3,
        Motion = 4,
        Oxygenation = 5,
        TrainRedOxygenation = 6,
        CORE = 7,
        LoadToHRPerformance = 8,
        LoadToVo2Performance = 9,
        SubstrateUtilization = 10,
        SubstrateUtilizationPie = 11
    }
}
