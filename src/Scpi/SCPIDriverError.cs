namespace Keysight.HiSlip.Client.Scpi
{
    /// <summary>
    /// Errors that can occur during SCPI driver operation.
    /// </summary>
    public enum SCPIDriverError
    {
        /// <summary>
        /// Error type Unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Error type Disconnected.
        /// </summary>
        Disconnected,

        /// <summary>
        /// Error type Disposed.
        /// </summary>
        Disposed,

        /// <summary>
        /// Error type CommandError.
        /// </summary>
        CommandError,

        /// <summary>
        /// Error type DeviceError.
        /// </summary>
        DeviceError,

        /// <summary>
        /// Error type Busy.
        /// </summary>
        Busy,

        /// <summary>
        /// Error type CommunicationError.
        /// </summary>
        CommunicationError,

        /// <summary>
        /// Error type ExecutionError.
        /// </summary>
        ExecutionError,

        /// <summary>
        /// Error type QueryError.
        /// </summary>
        QueryError,

        /// <summary>
        /// Error type UnrecoverableError.
        /// </summary>
        UnrecoverableError,
    }
}
