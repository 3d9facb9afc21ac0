using System.Collections.Generic;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// A CAN29 descriptor: entries read by index, and sub-descriptors keyed by their descriptor id.
    /// </summary>
    public class MTBSimCan29Descriptor
    {
        #region Constructors

        /// <summary>
        /// Creates the descriptor; its name and the three header values are taken as given, no read answers them.
        /// </summary>
        public MTBSimCan29Descriptor(string name, ushort id, ushort vendor, byte version, ushort product,
            MTBSimCan29DescriptorEntry[] entries, MTBSimCan29Descriptor[] subDescriptors)
        {
            Id = id;
            Entries = entries;
            SubDescriptors = new Dictionary<ushort, MTBSimCan29Descriptor>();
            foreach (MTBSimCan29Descriptor subDescriptor in subDescriptors)
            {
                SubDescriptors.Add(subDescriptor.Id, subDescriptor);
            }
        }

        #endregion

        #region Properties

        /// <summary>Descriptor id it is read with.</summary>
        public ushort Id { get; private set; }

        /// <summary>Its entries.</summary>
        public MTBSimCan29DescriptorEntry[] Entries { get; private set; }

        /// <summary>Its sub-descriptors, keyed by descriptor id.</summary>
        public Dictionary<ushort, MTBSimCan29Descriptor> SubDescriptors { get; private set; }

        #endregion
    }
}
