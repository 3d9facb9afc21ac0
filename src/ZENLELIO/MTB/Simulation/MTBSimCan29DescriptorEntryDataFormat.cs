namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// How a descriptor entry's value is sent.
    /// </summary>
    public enum MTBSimCan29DescriptorEntryDataFormat
    {
        /// <summary>One byte (type byte 3).</summary>
        Byte,
        /// <summary>Two bytes (type byte 5).</summary>
        UShort,
        /// <summary>Two bytes (type byte 5).</summary>
        UInt16,
        /// <summary>Four bytes (type byte 7).</summary>
        UInt32,
        /// <summary>ASCII text (type byte 1).</summary>
        String
    }
}
