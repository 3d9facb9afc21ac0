using System;
using System.Text;
using System.Xml;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Answers a CAN29 module's descriptor read (command 21, subcommand 4, class 24) from its descriptor tree.
    /// </summary>
    public class MTBSimCan29DescriptorCommands : IMTBSimCan29Component
    {
        #region Fields

        private readonly MTBSimBaseCan29 m_CSBase;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the descriptor read of the module CSBase.
        /// </summary>
        public MTBSimCan29DescriptorCommands(MTBSimBaseCan29 CSBase, MTBSimCan29Descriptor descriptor)
        {
            m_CSBase = CSBase;
            Descriptor = descriptor;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The module's main descriptor.
        /// </summary>
        public MTBSimCan29Descriptor Descriptor { get; private set; }

        #endregion

        #region IMTBSimCan29Component Members

        /// <summary>
        /// Answers a read of descriptor id (u16) and entry index (byte) with the request, the entry's type byte
        /// and its value; an entry not in the tree is answered with the request and 0.
        /// </summary>
        public bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes)
        {
            if (CmdNr != 21 || cmdSubNr != 4 || CmdClass != 24)
            {
                return false;
            }

            MTBSimCan29Descriptor descriptor = Find(Descriptor, MTBTool.ConvertCan29UShort(dataBytes, 0));
            if (descriptor != null)
            {
                foreach (MTBSimCan29DescriptorEntry entry in descriptor.Entries)
                {
                    if (entry.Index == dataBytes[2])
                    {
                        m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, dataBytes, EntryData(entry));
                        return true;
                    }
                }
            }
            m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, dataBytes, (byte)0);
            return true;
        }

        /// <summary>
        /// Nothing to do.
        /// </summary>
        public void LocksChanged(object locks)
        {
        }

        /// <summary>
        /// Nothing to do.
        /// </summary>
        public void StartSimulation()
        {
        }

        /// <summary>
        /// Nothing to configure: the components register their sub-descriptors.
        /// </summary>
        public void InitFromXML(XmlNode node)
        {
        }

        /// <summary>
        /// Nothing to free.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Private methods

        private static MTBSimCan29Descriptor Find(MTBSimCan29Descriptor descriptor, ushort id)
        {
            if (descriptor.Id == id)
            {
                return descriptor;
            }
            foreach (MTBSimCan29Descriptor subDescriptor in descriptor.SubDescriptors.Values)
            {
                MTBSimCan29Descriptor found = Find(subDescriptor, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static byte[] EntryData(MTBSimCan29DescriptorEntry entry)
        {
            switch (entry.Format)
            {
                case MTBSimCan29DescriptorEntryDataFormat.Byte:
                    return MTBTool.ConvertCan29Data((byte)MTBTool.Descriptor_Type.BYTE, Convert.ToByte(entry.Value));
                case MTBSimCan29DescriptorEntryDataFormat.UShort:
                case MTBSimCan29DescriptorEntryDataFormat.UInt16:
                    return MTBTool.ConvertCan29Data((byte)MTBTool.Descriptor_Type.INT, Convert.ToUInt16(entry.Value));
                case MTBSimCan29DescriptorEntryDataFormat.UInt32:
                    return MTBTool.ConvertCan29Data((byte)MTBTool.Descriptor_Type.DATE, Convert.ToUInt32(entry.Value));
                default:
                    return MTBTool.ConvertCan29Data((byte)MTBTool.Descriptor_Type.STRING, Encoding.ASCII.GetBytes(Convert.ToString(entry.Value)));
            }
        }

        #endregion
    }
}
