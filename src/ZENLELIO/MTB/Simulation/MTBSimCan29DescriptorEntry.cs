namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// One entry of a CAN29 descriptor: its index, format and value.
    /// </summary>
    public class MTBSimCan29DescriptorEntry
    {
        #region Constructors

        /// <summary>
        /// Creates the entry.
        /// </summary>
        public MTBSimCan29DescriptorEntry(byte index, MTBSimCan29DescriptorEntryDataFormat format, object value)
        {
            Index = index;
            Format = format;
            Value = value;
        }

        #endregion

        #region Properties

        /// <summary>Index the entry is read with.</summary>
        public byte Index { get; private set; }

        /// <summary>How the value is sent.</summary>
        public MTBSimCan29DescriptorEntryDataFormat Format { get; private set; }

        /// <summary>The value.</summary>
        public object Value { get; private set; }

        #endregion
    }
}
