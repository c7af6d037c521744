/*
 * Marks an enum field with the SCPI text that Parser writes for it and matches against replies.
 */
namespace Keysight.HiSlip.Client.Instruments
{
    using System;

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ScpiEnumAttribute : Attribute
    {
        public ScpiEnumAttribute(string value)
        {
            this.Value = value;
        }

        public string Value { get; }
    }
}
