using System;
using System.Diagnostics;
using System.Linq;


namespace Keysight.HiSlip.Client.Instruments
{
    /// <summary>
    /// The instrument monitor used in sequencer
    /// </summary>
    public class HiSlipInstrumentMonitor : IInstrumentMonitor, IDisposable
    {
        /// <summary>
        /// The default timeout for register read operation
        /// </summary>
        private const int DefaultTimeout = 4000;

        /// <summary>
        /// Register model retrieved from this monitor connection
        /// </summary>
        private readonly InstrumentRegisterModel clientRegisterModel;

        /// <summary>
        /// HiSlip driver connection used to read the register status
        /// </summary>
        private IHiSlipDriver monitorConnection;
        private bool disposed;

        /// <summary>
        /// Instrument monitor using HiSlip connection
        /// </summary>
        /// <param name="monitor">HiSlip driver connection</param>
        /// <param name="model">The register model describe all registers and relationships for the instrument</param>
        public HiSlipInstrumentMonitor(IHiSlipDriver monitor, InstrumentRegisterModel model)
        {
            // Check parameters
            monitorConnection = monitor ?? throw new ArgumentNullException(nameof(monitor));
            clientRegisterModel = model ?? throw new ArgumentNullException(nameof(model));

            IsMonitoring = false;
        }

        /// <summary>
        /// True if monitor is still working, false otherwise
        /// </summary>
        public bool IsMonitoring { get; private set; }

        /// <summary>
        /// Disconnect event, triggered if the device is shutdown abruptly
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Triggered if register values changed
        /// </summary>
        public event EventHandler<InstrumentRegisterModel> OnRegisterChange;

        /// <summary>
        /// The the device monitor and start monitoring interrupts
        /// </summary>
        /// <exception cref="BrokenPipeHiSlipException">In case the connection is lost with the instrument</exception>
        public void StartMonitoring()
        {
            // This does nothing if the driver is already connected, so IsMonitoring stays
            // unchanged.
            if (!monitorConnection.Connected)
            {
                monitorConnection.Connect();
                try
                {
                    InitializeRegisterModel();

                    // The enable masks are written after the first full register read, so the
                    // starting values are taken before any service requests are enabled.
                    monitorConnection.Write(clientRegisterModel.CreateStatusEventConfigurationCommand(), 500);
                }
                catch
                {
                    // Disconnected again, so that the next call repeats the whole setup.
                    monitorConnection.Disconnect();
                    throw;
                }

                // Removing the handler before adding it keeps one subscription when monitoring is
                // restarted.
                monitorConnection.AsyncMessageEvent -= MonitorAction;
                monitorConnection.AsyncMessageEvent += MonitorAction;

                IsMonitoring = true;
            }
        }

        /// <summary>
        /// Stops to retrieve device interrupts
        /// </summary>
        public void StopMonitoring()
        {
            monitorConnection.AsyncMessageEvent -= MonitorAction;
            monitorConnection.Disconnect();
            IsMonitoring = false;
        }

        /// <summary>
        /// Process all inbound interrupts
        /// In case of instrument disconnection triggers Disconnected event
        /// If interrupt is notifying a register change triggers OnRegisterChange event
        /// </summary>
        /// <param name="eventCode">Event happened</param>
        /// <param name="eventData">Data passed in the event</param>
        private void MonitorAction(HiSlipEventCode eventCode, params Object[] eventData)
        {
            switch (eventCode)
            {
                case HiSlipEventCode.EventServiceRequest:
                    NotifyChanges();
                break;

                case HiSlipEventCode.EventDisconnected:
                case HiSlipEventCode.EventInterrupted:
                    Trace.TraceError(String.Format("HislipInstrumentMonitor::MonitorAction() {0}:{1} EventCode: {2}",
                                                    monitorConnection.Address,
                                                    monitorConnection.Device,
                                                    eventCode));
                    // Stop runs before Disconnected is raised, so subscribers see IsMonitoring as
                    // false.
                    this.StopMonitoring();
                    if (this.Disconnected != null)
                    {
                        this.Disconnected(this, null);
                    }
                    break;

                default:
                    // Any other event code throws from inside the driver's event callback.
                    throw new Scpi.SCPIException(Scpi.SCPIDriverError.Unknown, "Received unknown event code from HiSlipDriver");
            }
        }

        /// <summary>
        /// Read the entire register model tree from the instrument
        /// </summary>
        private void InitializeRegisterModel()
        {
            if (clientRegisterModel != null)
            {
                clientRegisterModel.Reset();
                FillRegisterModelBranch(clientRegisterModel.RegisterModelTree, monitorConnection, true);
            }
        }

        /// <summary>
        /// Update entire tree to, retrieve new values from the instrument
        /// fires OnRegisterChange event
        /// </summary>
        private void NotifyChanges()
        {
            if (clientRegisterModel != null)
            {
                // Values are cleared first. Registers not re-read because their parent bits were
                // clear report zero.
                clientRegisterModel.Reset();
                FillRegisterModelBranch(clientRegisterModel.RegisterModelTree, monitorConnection);

                OnRegisterChange?.Invoke(this, clientRegisterModel);
            }
        }

        /// <summary>
        /// Recursive method to retrieve all registers value from the instrument
        /// </summary>
        /// <param name="node">Actual node to retrieve the register value</param>
        /// <param name="connection">HiSlip connection instance</param>
        /// <param name="forceRead">True forces the read of all registers. False will read only triggered registers</param>
        private static void FillRegisterModelBranch(InstrumentRegisterModel.TreeNode node, IHiSlipDriver connection, bool forceRead = false)
        {
            // Check parameter
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            try
            {
                // The lock on the driver covers the root read and all child reads, so each refresh
                // of the tree is not interleaved with another refresh.
                lock (connection)
                {
                    var answer = connection.WriteAndRead(node.RegisterInfo.ValueQuery, DefaultTimeout);
                    // uint.Parse throws on a malformed reply. The exception is traced and
                    // rethrown.
                    node.RegisterInfo.Value = uint.Parse(answer);

                    FillChilds(node, connection, forceRead);
                }

            }
            catch (Exception genEx)
            {
                Trace.TraceError(String.Format("HislipInstrumentMonitor::fillRegisterModelBranch() {0}:{1} Unhanded exception: {2}",
                                               connection.Address,
                                               connection.Device,
                                               genEx));
                throw;
            }
        }

        /// <summary>
        /// Auxiliar method to retrieve all registers under a node
        /// </summary>
        /// <param name="node">The node tree to retrieve the child values</param>
        /// <param name="connection">HiSlip connection</param>
        /// <param name="forceRead">True forces the read of all registers. False will read only triggered registers</param>
        private static void FillChilds(InstrumentRegisterModel.TreeNode node, IHiSlipDriver connection, bool forceRead)
        {
            // Unless forceRead is set, a child is read only when the parent value shares a bit
            // with the child's relation mask.
            var subChilds = forceRead ? node.Childs : node.Childs.Where(c => (node.RegisterInfo.Value & c.ParentRelationMask) != 0).ToList();
            if (subChilds.Any())
            {
                // The child queries are sent as one ';'-joined query. The replies must come back
                // in the same order, because they are matched by index.
                var values = connection.WriteAndRead(string.Join(";", subChilds.Select(c => c.RegisterInfo.ValueQuery)), DefaultTimeout).Split(';');
                for (int i = 0; i < subChilds.Count; i++)
                {
                    subChilds[i].RegisterInfo.Value = uint.Parse(values[i]);

                    FillChilds(subChilds[i], connection, forceRead);
                }

            }
        }

        /// <summary>
        /// Dispose all not used resources and make sure the connection is disconnected
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose all not used resources and make sure the connection is disconnected
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The driver is disposed only on an explicit Dispose call. Event handlers are not
                // removed here.
                if (disposing)
                {
                    monitorConnection.Dispose();
                    monitorConnection = null;
                }

                disposed = true;
            }
        }
    }
}
