/*
 * Simulates a CAN servo that answers commands for one device id, and a pinhole device that
 * assembles BIOS, servo, descriptor and ADC components. MTBRTSimServoCommands.ProcessCommand
 * accepts only commands whose first data byte is its id. It replies through the owning
 * MTBSimBaseCan29's Can29Answer and keeps position, maximum and a monitor byte block as its state.
 * InitFromXML reads the position range from the configuration and registers a per-device
 * sub-descriptor in the first MTBSimCan29DescriptorCommands component the owner holds, so that
 * component must already be added when InitFromXML runs. The pinhole device adds all its
 * components in its constructor and initialises them from XML afterwards.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using ZENLELIO.MTB.MicControl;
using CZCANSRVLib;

namespace ZENLELIO.MTB.Simulation
{
    #region Simulation of RT-Servo Commands

    public class MTBRTSimServoCommands : IMTBSimCan29Component, IMTBSimComponent
    {
        #region Simulation of RT-Servo Commands

        /// <summary>
        /// The device whose Can29Answer sends every reply and whose Components list is searched for
        /// the descriptor component.
        /// </summary>
        private readonly MTBSimBaseCan29 simDevice;
        /// <summary>
        /// Id matched against the first data byte of every command; every reply also starts with
        /// it.
        /// </summary>
        private readonly byte deviceId;
        private UInt16 minPosition;
        private UInt16 maxPosition;
        /// <summary>
        /// Last position written by sub-command 2 of class 25; InitFromXML resets it to the
        /// configured minimum.
        /// </summary>
        private UInt16 position;
        
        /// <summary>
        /// Five zero bytes until a class 25 write of sub-command 31 replaces the array with the
        /// written bytes, whose length then sets what a class 24 read returns.
        /// </summary>
        private byte[] monitorState = new byte[5];
        
        public MTBRTSimServoCommands(MTBSimBaseCan29 simDevice, byte deviceId)
        {
            this.simDevice = simDevice;
            this.deviceId = deviceId;
        }

        /// <summary>
        /// The Int16 limits are reinterpreted as unsigned, so -1 becomes 65535; position stays 0
        /// until InitFromXML sets it.
        /// </summary>
        public MTBRTSimServoCommands(MTBSimBaseCan29 simDevice, byte deviceId, Int16 minPosition, Int16 maxPosition)
        {
            this.simDevice = simDevice;
            this.deviceId = deviceId;
            this.minPosition = (ushort) minPosition;
            this.maxPosition = (ushort) maxPosition;
        }

        /// <summary>
        /// Root descriptor named "Main" with no entries and no sub-descriptors; servo components
        /// add their sub-descriptors to it during InitFromXML.
        /// </summary>
        public static MTBSimCan29Descriptor CreateServoDefaultDescriptor()
        {
            return new MTBSimCan29Descriptor("Main", 0x0, 0, 0, 0x0,
                                             new MTBSimCan29DescriptorEntry[]
                                                 {
                                                     
                                                 },
                                                 new MTBSimCan29Descriptor[]
                                                 {
                                                     
                                                 });
        }
      
      

        #region IMTBSimCan29Component Members

        public void LocksChanged(object locks)
        {
            // nothing todo
        }

        /// <summary>
        /// Returns true only for a command this component answers or accepts; false lets the owner
        /// try other components. Only command numbers 80 and 81 are handled. Reads of command class
        /// 24 get answer class 8, writes of class 25 get answer class 9, and class 27 on
        /// sub-commands 0 and 5 is accepted without any reply.
        /// </summary>
        public bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, Byte[] dataBytes)
        {
            // The first data byte carries the target device id; an empty payload or another id is
            // left to other components.
            if (dataBytes == null|| dataBytes.Length == 0 || deviceId!=dataBytes[0])
            {
                return false;
            }
            if (CmdNr == 80 || CmdNr == 81)
            {
                switch (cmdSubNr)
                {
                    // Sub-commands 3, 4, 6 and 7 are not handled and end with false.
                    case 3:
                        break;                        
                    case 4:
                        break;                        
                    case 6:
                        break;                        
                    case 7:
                        break;
                    case 0:
                        if (CmdClass == 25)
                        {
                            // A fixed status of 1 is reported for every class 25 request on
                            // sub-command 0.
                            short status = 1;
                            this.simDevice.Can29Answer(9, CmdNr, cmdSubNr, procID, 0,  new object[] { deviceId, status });
                            return true;
                        }
                        else if (CmdClass == 27)
                        {
                            return true;
                        }
                        break;
                    case 1:
                        if (CmdClass == 24)
                        {
                            // Constant value reported for every class 24 read of sub-command 1.
                            UInt16 value = 2853;
                            this.simDevice.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, new object[] { deviceId,  value });
                            return true;
                        }
                        break;
                    case 2:
                        if (CmdClass == 25)
                        {
                            // The new position is read from the payload starting at byte 1, right
                            // after the device id, and is echoed back in the reply.
                            UInt16 value = ZENLELIO.MTB.MicControl.MTBTool.ConvertCan29UShort(dataBytes, 1);
                            this.position = value;
                            this.simDevice.Can29Answer(9, CmdNr, cmdSubNr, procID, 0, new object[] { deviceId, value });
                            return true;
                        }
                        else if (CmdClass == 24)
                        {
                            this.simDevice.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, new object[] { deviceId, this.position });
                            return true;
                        }
                        break;
                    case 5:
                        if (CmdClass == 25)
                        {
                            // Class 25 on sub-command 5 reports the stored position without
                            // changing it.
                            this.simDevice.Can29Answer(9, CmdNr, cmdSubNr, procID, 0, new object[] { deviceId, this.position });
                            return true;
                        }
                        else if (CmdClass == 27)
                        {
                            return true;
                        }
                        break;
                    case 8:
                        if (CmdClass == 24)
                        {
                            // Answers with maxPosition, which is 0 unless the four-argument
                            // constructor or InitFromXML set it.
                            this.simDevice.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, new object[] { deviceId, this.maxPosition });
                            return true;
                        }
                        break;
                    case 31:
                        
                        if (CmdClass == 24)
                        {
                            
                            this.simDevice.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, new object[] { deviceId, this.monitorState });
                                                        
                            return true;
                        }
                        else if (CmdClass == 25)
                        {
                            // Everything after the id byte becomes the new monitor block, e.g.
                            // payload {id, 1, 2, 3} stores {1, 2, 3}.
                            this.monitorState = dataBytes.Skip(1).ToArray();

                            this.simDevice.Can29Answer(9, CmdNr, cmdSubNr, procID, 0, new object[] { deviceId, this.monitorState });

                            return true;

                        }
                        break;

                    default:
                        break;
                }
            }

            return false;
        }

        public void StartSimulation()
        {
            // nothing todo
        }

        public void Dispose()
        {
            // nothing todo
        }

        public void InitFromXML(XmlNode node)
        {
            // number(@CANId) compares numerically, so an attribute "01" matches device id 1; the
            // search covers every descendant Component element of the parent node.
            XmlNode xADRangeNode = node.ParentNode.SelectSingleNode(".//Component[number(@CANId)='" + deviceId + "']//ADRange");
            if(xADRangeNode!=null)
            {
                this.minPosition = Convert.ToUInt16(xADRangeNode.Attributes["Min"].Value);
                this.maxPosition = Convert.ToUInt16(xADRangeNode.Attributes["Max"].Value);
                // Position starts at the configured minimum.
                this.position = this.minPosition;
            }

            XmlNode xDescriptorNode = node.ParentNode.SelectSingleNode(".//Component[number(@CANId)='" + deviceId + "']");
            if (xDescriptorNode != null && xDescriptorNode.Attributes["DescriptorId"] != null)
            {
                // DescriptorId is parsed as bare hexadecimal, so "1A" gives 26; a "0x" prefix
                // would not parse.
                UInt16 descrIdServo = UInt16.Parse(xDescriptorNode.Attributes["DescriptorId"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);

                // Takes the first descriptor component present in the owner; if there is none, no
                // sub-descriptor is registered.
                var descCmd = simDevice.Components.ToArray().FirstOrDefault(x => x is MTBSimCan29DescriptorCommands) as MTBSimCan29DescriptorCommands;
                if (descCmd != null)
                {


                    // The sub-descriptor is keyed by the parsed id and named "dev" plus the device
                    // id, e.g. "dev1".
                    descCmd.Descriptor.SubDescriptors.Add(descrIdServo, new MTBSimCan29Descriptor("dev" + deviceId, descrIdServo, 0, 0, 0,
                        new MTBSimCan29DescriptorEntry[]
                        {
                        
                            new MTBSimCan29DescriptorEntry(22, MTBSimCan29DescriptorEntryDataFormat.Byte, 3),
                            new MTBSimCan29DescriptorEntry(23, MTBSimCan29DescriptorEntryDataFormat.UInt16, 16)
                        
                        },
                        new MTBSimCan29Descriptor[]
                        {
                        }));
                }
            }
            
           
        }

        #endregion

        #endregion
    }

    #endregion

    /// <summary>
    /// Simulated pinhole device on CAN that assembles its components in a fixed order in the
    /// constructor.
    /// </summary>
    public class MTBRTSimDeviceLSM880Pinhole : MTBSimBaseCan29
    {
        private MTBSimCan29BIOS bios;
        private MTBSimCan29DescriptorCommands descriptor;
        private readonly MTBRTSimCan29ServoCommands servoX;
        private readonly MTBRTSimCan29ServoCommands servoY;

        public MTBRTSimDeviceLSM880Pinhole(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(0, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits, RS232Parity, RS232StopBits)
        {
            // Fixed identity strings reported by the BIOS component.
            this.bios = new MTBSimCan29BIOS(this, "STM32F103", "01.000", "11/07/2012", "MCF RC1", "01.004", "10/02/2014", "MotorControl");
            AddComponent(this.bios);

            this.servoX = new MTBRTSimCan29ServoCommands(this, 1);
            AddComponent(this.servoX);

            this.servoY = new MTBRTSimCan29ServoCommands(this, 2);
            AddComponent(this.servoY);

            // The descriptor component starts with the empty default root, which servo components
            // may extend during InitFromXML.
            this.descriptor = new MTBSimCan29DescriptorCommands(this, MTBRTSimServoCommands.CreateServoDefaultDescriptor());
            AddComponent(this.descriptor);

            // ADC components for ids 1, 2 and 128.
            AddComponent(new MTBRTSimAdcCommands(this, 1));
            AddComponent(new MTBRTSimAdcCommands(this, 2));
            AddComponent(new MTBRTSimAdcCommands(this, 128));
        }

        public override void InitFromXML(XmlNode node)
        {
            base.InitFromXML(node);
            // The CAN address comes from the CanNode attribute of the parent element, parsed as a
            // short.
            SimPort.SimAddress = short.Parse(node.ParentNode.Attributes["CanNode"].InnerText);
            // Every component receives the same node, so lookups relative to node.ParentNode all
            // search the same configuration.
            foreach (IMTBSimComponent component in Components)
            {
                component.InitFromXML(node);
            }
        }
    }
}
