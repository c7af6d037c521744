/*
 * Declares a disposable monitor that starts and stops, reporting disconnection and register
 * changes through events.
 */
namespace Keysight.HiSlip.Client.Instruments
{
    using System;
    public interface IInstrumentMonitor : IDisposable
    {
        bool IsMonitoring { get; }

        void StartMonitoring();
        void StopMonitoring();

        event EventHandler Disconnected;

        event EventHandler<InstrumentRegisterModel> OnRegisterChange;
    }
}
