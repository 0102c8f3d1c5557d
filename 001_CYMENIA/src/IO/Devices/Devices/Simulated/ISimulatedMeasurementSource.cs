/*
 * Simulated measurement source, handed a SimulatedServiceHandler on each OnNext call.
 */
namespace CYMENIA.IO.Devices.Devices.Simulated
{
    public interface ISimulatedMeasurementSource
    {
        void OnNext(SimulatedServiceHandler handler);
    }
}
