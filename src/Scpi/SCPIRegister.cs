using System;

namespace Keysight.HiSlip.Client.Scpi
{
    /// <summary>
    /// Representate of the instrument SCPI status register (Event or cond)
    /// </summary>
    class SCPIRegister
    {
        private uint regValue;
        private bool condAvailable;
        private bool eventAvailable;

        /// <summary>
        /// The status register value
        /// </summary>
        internal uint Value
        {
            get { return regValue; }
        }

        /// <summary>
        /// Status register updated
        /// </summary>
        internal bool Updated { get; private set; }

        /// <summary>
        /// Command to read the value from an instrument
        /// </summary>
        internal string Command { get; private set; }

        /// <summary>
        /// Initializes the object that represent the status register
        /// </summary>
        /// <param name="eventQuery">The query to read the event status register or null</param>
        /// <param name="condQuery">The query to read the conditions status register or null</param>
        public SCPIRegister(string eventQuery, string condQuery)
        {
            // Reset runs before validation, so the value and the Updated latch are set even when
            // the constructor then throws.
            Reset();

            if (string.IsNullOrEmpty(eventQuery) && string.IsNullOrEmpty(condQuery))
            {
                throw new ArgumentException("eventQuery and condQuery are null");
            }

            if (string.IsNullOrEmpty(eventQuery))
            {
                Command = condQuery;
                eventAvailable = false;
                condAvailable = true;
            }
            else if (string.IsNullOrEmpty(condQuery))
            {
                Command = eventQuery;
                eventAvailable = true;
                condAvailable = false;
            }
            else
            {
                // With both queries, one combined command is sent and the reply carries two values
                // joined by ';'.
                Command = eventQuery + ";" + condQuery;
                eventAvailable = true;
                condAvailable = true;
            }
        }

        /// <summary>
        /// Sets the register value
        /// Updated flag is set to true
        /// </summary>
        /// <param name="value">Register value</param>
        public void SetValue(uint value)
        {
            // Only the first value after a Reset is kept; later values are dropped without any
            // error.
            if (!Updated)
            {
                Updated = true;
                regValue = value;
            }
        }

        /// <summary>
        /// Parsing register value
        /// Updated flag is set to true
        /// </summary>
        /// <param name="value">Retreived string value</param>
        public void SetValue(string value)
        {
            if (!Updated)
            {
                // Updated is set before parsing, so a reply that fails to parse still latches the
                // register and leaves the value partly written.
                Updated = true;

                if (eventAvailable && condAvailable)
                {
                    // In a combined reply only the text after the first ';' is parsed. For "12;34"
                    // the stored value is 34.
                    int i = value.IndexOf(';');
                    // A missing ';' or a ';' as the last character leaves no second value to
                    // parse.
                    if ((-1 == i) || ((value.Length-1) == i))
                    {
                        throw new FormatException("Error parsing register " + Command + " (index). Value = <" + value + ">");
                    }
                    if (!uint.TryParse(value.Substring(i + 1), out regValue))
                    {
                        throw new FormatException("Error parsing register " + Command + " (to uint). Value = <" + value + ">");
                    }
                }
                else if (!uint.TryParse(value, out regValue))
                {
                    throw new FormatException("Error parsing register " + Command + " (to uint 1 register). Value = <" + value + ">");
                }
            }
        }

        /// <summary>
        /// Sets the register value to zero
        /// Updated flage is set to false
        /// </summary>
        internal void Reset()
        {
            regValue = 0;
            Updated = false;
        }
    }
}
