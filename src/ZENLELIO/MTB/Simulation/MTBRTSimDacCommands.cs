/*
 * Simulates one DAC channel of a CAN29 device, identified by a one-byte id. It answers one
 * read-output command and one write-output command and keeps the output value in memory.
 * InitFromXML locates the channel's configuration element, which may replace the id. It picks a
 * random start value from an optional ADRange and can add a per-channel sub-descriptor to the
 * owning device's descriptor component. Until InitFromXML runs, the output is 0.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
    public class MTBRTSimDacCommands : IMTBSimCan29Component
    {
        private readonly MTBSimBaseCan29 simDevice;
        /// <summary>
        /// Not readonly: InitFromXML overwrites it from CANId when the channel element is the
        /// node's parent.
        /// </summary>
        private byte deviceId;

        /// <summary>
        /// Filled from ADRange Min and Max and used only to choose the initial random position.
        /// </summary>
        private short minPosition;
        private short maxPosition;

        /// <summary>
        /// Static, so every channel in the process draws its start value from one generator.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Current simulated output. The read command returns it and the write command replaces it.
        /// </summary>
        private short position;

        public MTBRTSimDacCommands(MTBSimBaseCan29 simDevice, byte deviceId)
        {
            this.simDevice = simDevice;
            this.deviceId = deviceId;
        }

        /// <summary>
        /// Leaves deviceId at 0. Under a Device element, InitFromXML would then look for
        /// CANId='00'.
        /// </summary>
        public MTBRTSimDacCommands(MTBSimBaseCan29 simDevice)
        {
            this.simDevice = simDevice;
        }

        /// <summary>
        /// Returns an empty root descriptor named Main with id 0x0000, no entries and no
        /// sub-descriptors.
        /// </summary>
        public static MTBSimCan29Descriptor CreateServoDefaultDescriptor()
        {
            return new MTBSimCan29Descriptor(
                "Main",
                0x0000,
                0,
                0x00,
                0,
                new MTBSimCan29DescriptorEntry[0],
                new MTBSimCan29Descriptor[0]
                );
        }

        public void LocksChanged(object locks)
        {
        }

        /// <summary>
        /// Returns true only when this channel answered. The first data byte must be this channel's
        /// id. Only command number 85 with sub-number 2 is recognized, where class 0x18 reads the
        /// output and class 0x19 writes it.
        /// </summary>
        public bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes)
        {
            // Null data, empty data or data for another id is left unhandled by returning false.
            if (dataBytes == null || dataBytes.Length == 0 || deviceId != dataBytes[0])
            {
                return false;
            }

            if (CmdNr == 85)
            {
                if (cmdSubNr == 2)
                {
                    // Replies with the id and the stored position without changing any state.
                    if (CmdClass == 0x18)
                    {
                        // 0 = cmdtype + devId 0x18 = MTBCan29Defs.paraDACGetOutput)
                        // 1..2 = value
                        simDevice.Can29Answer(
                            8, // 8 = one can puh
                            CmdNr, cmdSubNr, procID, 0, // destinationAddress = 0,
                            new object[] { deviceId, position }); // data
                        return true;
                    }

                    if (CmdClass == 0x19)
                    {
                        // 0 = devId
                        // 1..2 = value
                        var value = ZENLELIO.MTB.MicControl.MTBTool.ConvertCan29Short(dataBytes, 1);

                        // Stored exactly as received. minPosition and maxPosition are not applied
                        // here.
                        position = value;

                        // Replies with the id and the value just stored.
                        simDevice.Can29Answer(
                            0x9,
                            CmdNr, cmdSubNr, procID, 0, // destinationAddress = 0,
                            new object[] { deviceId, value }); // data
                        return true;
                    }
                }
            }           

            // Any other number, sub-number or class falls through as unhandled.
            return false;
        }

        public void StartSimulation()
        {
        }

        public void Dispose()
        {
        }

        public void InitFromXML(XmlNode node)
        {
            XmlNode subNode;
            // If the parent is not a Device element, the parent is the channel element itself, and
            // its hex CANId replaces deviceId (for example, '1A' becomes 26). Under Device, the id
            // set by the constructor is used to find the channel element instead.
            if (node.ParentNode.Name != "Device")
            {
                subNode = node.ParentNode;
                this.deviceId = byte.Parse(node.ParentNode.Attributes["CANId"].InnerText, NumberStyles.AllowHexSpecifier);
            }
            else
            {
                // The id is formatted as two uppercase hex digits, so id 2 matches CANId='02' but
                // not '2'. If nothing matches, subNode is null and the next line throws
                // NullReferenceException.
                subNode = node.ParentNode.SelectSingleNode(".//node()[@CANId='" + this.deviceId.ToString("X2") + "']");
            }

            var posRange = subNode.SelectSingleNode(".//ADRange");
            if (posRange != null)
            {
                minPosition = Convert.ToInt16(posRange.Attributes["Min"].Value);
                maxPosition = Convert.ToInt16(posRange.Attributes["Max"].Value);

                // Next excludes the upper bound, so Min=0 and Max=100 give a value from 0 to 99.
                // Equal bounds give Min, and Min greater than Max throws
                // ArgumentOutOfRangeException.
                position = (short)random.Next(minPosition, maxPosition);
            }

            if (subNode.Attributes["DescriptorId"] != null)
            {
                // Parsed as hex, so '10' becomes 16.
                var descriptorID = ushort.Parse(subNode.Attributes["DescriptorId"].Value, NumberStyles.AllowHexSpecifier);

                // Takes the first descriptor component already in the owning device's list. If
                // there is none, no sub-descriptor is added.
                var descriptorCommands = this.simDevice.Components.ToArray()
                            .FirstOrDefault(x => x is MTBSimCan29DescriptorCommands) as MTBSimCan29DescriptorCommands;

                if (descriptorCommands != null)
                {
                    // The sub-descriptor is keyed by DescriptorId and named 'dev' plus the id in
                    // decimal, for example 'dev2'.
                    descriptorCommands.Descriptor.SubDescriptors.Add(
                        descriptorID,
                        new MTBSimCan29Descriptor(
                            "dev" + this.deviceId,
                            descriptorID,
                            0,
                            0x00,
                            0,
                            new[]{
                                new MTBSimCan29DescriptorEntry(
                                    22,
                                    MTBSimCan29DescriptorEntryDataFormat.UInt16,
                                    3
                                ),
                                new MTBSimCan29DescriptorEntry(
                                    23,
                                    MTBSimCan29DescriptorEntryDataFormat.UInt32,
                                    16
                                )},
                            new MTBSimCan29Descriptor[0]));
                }
            }
        }
    }
}
