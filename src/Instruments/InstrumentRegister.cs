using System;

namespace Keysight.HiSlip.Client.Instruments
{
    /// <summary>
    /// Instrument register information class, include the correct commands to query register values
    /// </summary>
    public class InstrumentRegister :  IEquatable<InstrumentRegister>
    {
        #region Register Known Types

        /// <summary>
        /// Event status enable register name
        /// </summary>
        public const string ESR = "ESR";
        /// <summary>
        /// Operation event enable register name
        /// </summary>
        public const string OPER = "OPER";
        /// <summary>
        /// Operation condition enable register name
        /// </summary>
        public const string OPER_COND = "OPER_COND";
        /// <summary>
        /// Questionable event enable register name
        /// </summary>
        public const string QUES = "QUES";

        /// <summary>
        /// Questionable condition enable register name
        /// </summary>
        public const string QUES_COND = "QUES_COND";

        /// <summary>
        /// Service request enable register name
        /// </summary>
        public const string STB = "STB";

        #endregion

        #region Public Properties

        /// <summary>
        /// Register name, can be ESR, OPER, OPER_COND, QUES, QUES_COND or STB
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Register mask, to activate/deactive interrupts
        /// </summary>
        public uint Mask { get; }
        /// <summary>
        /// Current register value
        /// </summary>
        public uint Value { get; set; }
        /// <summary>
        /// Command used to set the register mask
        /// </summary>
        public string MaskCommand { get; }
        /// <summary>
        /// Command used to retrieve the values
        /// </summary>
        public string ValueQuery { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// Initializates a new instance of the class, setting the instrument register data
        /// </summary>
        /// <param name="name">Register name</param>
        /// <param name="mask">Register mask</param>
        /// <param name="maskCommand">Command used to set the register mask</param>
        /// <param name="valueQuery">Command to query the register value</param>
        /// <param name="val">Register value</param>
        public InstrumentRegister(string name, uint mask, string maskCommand, string valueQuery, uint val = 0)
        {
            Name = name;
            Mask = mask;
            Value = val;
            MaskCommand = maskCommand;
            ValueQuery = valueQuery;
        }

        /// <summary>
        /// Equal comparator
        /// </summary>
        /// <param name="obj">Object compared</param>
        /// <returns>True if the object is InstrumentRegister instance and has the same values. False in other case</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as InstrumentRegister);
        }

        /// <summary>
        /// Equal comparator
        /// </summary>
        /// <param name="other">InstrumentRegister object to compare</param>
        /// <returns>True if the object is type with the same values. False in other case</returns>
        public bool Equals(InstrumentRegister other)
        {
            return other != null &&
                Name == other.Name &&
                Mask == other.Mask &&
                Value == other.Value &&
                MaskCommand == other.MaskCommand &&
                ValueQuery == other.ValueQuery;
        }

        /// <summary>
        /// OPER_COND and QUES_COND share the enable command with OPER and QUES. They differ only in
        /// the value query.
        /// </summary>
        public static InstrumentRegister CreateRegister(string name, uint mask)
        {
            switch(name)
            {
                case ESR:
                    return new InstrumentRegister(name, mask, "*ESE", "*ESR?");
                case OPER:
                    return new InstrumentRegister(name, mask, ":STAT:OPER:ENAB", ":STATus:OPER:EVENt?");
                case QUES:
                    return new InstrumentRegister(name, mask, ":STAT:QUES:ENAB", ":STATus:QUES:EVENt?");
                case STB:
                    return new InstrumentRegister(name, mask, "*SRE", "*STB?");
                case OPER_COND:
                    return new InstrumentRegister(name, mask, ":STAT:OPER:ENAB", ":STATus:OPER:COND?");
                case QUES_COND:
                    return new InstrumentRegister(name, mask, ":STAT:QUES:ENAB", ":STATus:QUES:COND?");
                default:
                    throw new ArgumentException("Unknown instrument register name");
            }
        }

        #endregion
    }
}
