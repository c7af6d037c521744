namespace Keysight.HiSlip.Client.Scpi
{
    /// <summary>
    /// SCPI registers.
    /// </summary>
    public enum SCPIRegisterId
    {
        /// <summary>
        /// Event register.
        /// </summary>
        ESR,

        /// <summary>
        /// Questionable register.
        /// </summary>
        QUES,

        /// <summary>
        /// Operational register.
        /// </summary>
        OPER,

        /// <summary>
        /// Status byte register.
        /// </summary>
        STB,
    }
}
