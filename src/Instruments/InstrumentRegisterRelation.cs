namespace Keysight.HiSlip.Client.Instruments
{
    using System;
    /// <summary>
    /// Links a parent register to a child register through a nonzero bit mask; two relations are
    /// equal when parent, child and mask all match.
    /// </summary>
    public sealed class InstrumentRegisterRelation : IEquatable<InstrumentRegisterRelation>
    {
        /// <summary>
        /// Indicated that a register's value has effect on the STB register (Status Byte register)  
        /// </summary>
        public const uint StbToOper = 0b0000_0000_1000_0000;

        /// <summary>
        /// Indicated that a register's value has effect on the STB register (Status Byte register)  
        /// </summary>
        public const uint StbToQues = 0b0000_0000_0000_1000;

        /// <summary>
        /// Indicates that a standard register's value has effect on the STB register (Status Byte register)  
        /// </summary>
        public const uint StbToEsr = 0b0000_0000_0010_0000;

        /// <summary>
        /// Indicates that OPER and QUES registers are affected by STB register value
        /// </summary>
        public const uint StbToOperAndQues = StbToOper | StbToQues;

        public string ParentName { get; }

        public string ChildName { get; }

        /// <summary>
        /// Represents the type of relation, how the parent register bit must be read, e.g
        /// StbToOper |StbToEsr means that parent register value is determined  indirecly from OPER and edial indicate that the first 2 bits must be readed and so on.
        /// </summary>
        public uint RelationMask { get; }

        /// <summary>
        /// Defines the indirect relationship between two registers.
        /// </summary>
        /// <param name="parent"> The register's name which defines the address where to read</param>
        /// <param name="child"> The register master register name </param>
        /// <param name="relation"> How the relation has effect.</param>
        public InstrumentRegisterRelation(string parent, string child, uint relation)
        {
            // id the parent name is equal to the child's name SCPI :OPER,:OPER
            if (parent == child)
            {
                // Names are compared with ordinal string equality, so names that differ only in
                // case are still accepted.
                throw new ArgumentException(
                    "Parent and child registers cannot have the same name " + parent);
            }

            if (relation == 0)
            {
                throw new ArgumentException("RelationMask cannot be 0", nameof(relation));
            }

            this.ParentName = parent;
            this.ChildName = child;
            this.RelationMask = relation;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as InstrumentRegisterRelation);
        }

        public bool Equals(InstrumentRegisterRelation other)
        {
            return other != null &&
                   this.ParentName == other.ParentName &&
                   this.ChildName == other.ChildName &&
                   this.RelationMask == other.RelationMask;
        }

        public override int GetHashCode()
        {
            // Throws NullReferenceException when either name is null, because the constructor
            // never checks for null.
            return this.ParentName.GetHashCode() ^ this.ChildName.GetHashCode() ^ this.RelationMask.GetHashCode();
        }
    }
}
