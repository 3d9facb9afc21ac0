/*
 * Builds a simulated CAN29 device with a BIOS, a descriptor from the servo default, and two
 * MTBRTSimCan29ServoCommands motors. The BIOS and both motors are also kept in fields. InitFromXML
 * sets the port address and then hands the node to each component in the order added.
 */
using CZCANSRVLib;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    public class MTBRTSimDevicePinholeSR : MTBSimBaseCan29
    {     
        #region private members 

        /// <summary>
        /// Also present in Components, which is what InitFromXML and Dispose walk.
        /// </summary>
        private MTBSimCan29BIOS bios;
        /// <summary>
        /// Readonly and assigned once in the constructor. The same object is in Components.
        /// </summary>
        private readonly MTBRTSimCan29ServoCommands motor1;
        private readonly MTBRTSimCan29ServoCommands motor2;

        #endregion //private members

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="portType">port type</param>
        /// <param name="portNumber">port number  </param>
        /// <param name="baudRate"> baud rate</param>
        /// <param name="handShake">use handshake </param>
        /// <param name="IPAddr_USB"> ip-address or Usb number on the Host</param>
        /// <param name="RS232DataBits">data bits</param>
        /// <param name="RS232Parity">parity </param>
        /// <param name="RS232StopBits">stop bits</param>
        public MTBRTSimDevicePinholeSR(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(0,
        portType, portNumber, 
        baudRate, handShake,
        IPAddr_USB, 
        RS232DataBits, RS232Parity, RS232StopBits)
        {        
            bios = new MTBSimCan29BIOS(this,
                "X86-Esther",
                "01.000",
                "02/16/2010",
                "AT2_BIOS Sim",
                "01.001",
                "02/16/2010",
                "AT2_ApoTome Sim");
            AddComponent(bios);
            MTBSimCan29DescriptorCommands descriptor = new MTBSimCan29DescriptorCommands(this,
                MTBRTSimServoCommands.CreateServoDefaultDescriptor());
            AddComponent(descriptor);
            // Motor ids 0x01 and 0x02.
            motor1 = new MTBRTSimCan29ServoCommands(this, 0x01);
            AddComponent(motor1);
            motor2 = new MTBRTSimCan29ServoCommands(this, 0x02);
            AddComponent(motor2);
        }

        public override void InitFromXML(XmlNode node)
        {
            base.InitFromXML(node);
            // A missing or non-decimal CanNode throws before any component is configured.
            SimPort.SimAddress = short.Parse(node.ParentNode.Attributes["CanNode"].InnerText);
            foreach (IMTBSimComponent x in Components)
                x.InitFromXML(node);
        }
    }
}
