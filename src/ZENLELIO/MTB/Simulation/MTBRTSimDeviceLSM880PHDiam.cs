/*
 * Simulates a CAN29 device that has a BIOS core, a default servo descriptor and one servo command
 * set, all registered with the base in the constructor. InitFromXML configures the base, sets the
 * CAN address and then passes the same node on to the servo component.
 */
using System;

using ZENLELIO.MTB.MicControl;

using CZCANSRVLib;

namespace ZENLELIO.MTB.Simulation
{
#pragma warning disable 1591
    public class MTBRTSimDeviceLSM880PHDiam : MTBSimBaseCan29
    {
        private MTBSimCan29BIOS bios;
        private readonly MTBRTSimCan29ServoCommands diam;
        private MTBSimCan29DescriptorCommands descriptor;

        #region Constructor
        public MTBRTSimDeviceLSM880PHDiam(CZCANSRVLib.CZCom_PortType portType, int portNumber,
            int baudRate, bool handShake, String IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(0x00, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits,
            RS232Parity, RS232StopBits)
        {
            //create needed BIOS core
            bios = new MTBSimCan29BIOS(this, "STM32F103", "01.000", "11/07/2012", "MCF RC1", "01.004", "10/02/2014", "MotorControl");
            AddComponent(bios);

            // create descriptor
            descriptor = new MTBSimCan29DescriptorCommands(this, MTBRTSimServoCommands.CreateServoDefaultDescriptor());
            AddComponent(descriptor);

            diam = new MTBRTSimCan29ServoCommands(this, 1);
            AddComponent(diam);
        }
        #endregion Constructor

        #region public methods

        /// <summary>
        /// Init: CanAddress
        /// </summary>
        /// <param name="node"></param>
        public override void InitFromXML(System.Xml.XmlNode node)
        {
            base.InitFromXML(node);
            // The address comes from the CanNode attribute of the parent element, not of the node
            // itself. If the attribute is missing, reading InnerText throws; if the text is not a
            // 16-bit integer, short.Parse throws.
            SimPort.SimAddress = short.Parse(node.ParentNode.Attributes["CanNode"].InnerText);
            diam.InitFromXML(node);
        }
        #endregion public methods
    }
#pragma warning restore 1591
}
