/*
 * Builds a simulated CAN29 device with a BIOS, a descriptor from the servo default, and two
 * MTBRTSimCan29ServoCommands motors. InitFromXML sets the port address and then configures the
 * components in the order added.
 */
using CZCANSRVLib;
using log4net;
using System.Xml.XPath;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    public class MTBRTSimDeviceServos : MTBSimBaseCan29
    {
        public MTBRTSimDeviceServos(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(0,
            portType, portNumber, 
            baudRate, handShake, 
            IPAddr_USB, 
            RS232DataBits, RS232Parity, RS232StopBits)
        {            
            MTBSimCan29BIOS bios = new MTBSimCan29BIOS(this, "X86-Esther", "01.000", "02/16/2010", "AT2_BIOS Sim", "01.001", "02/16/2010", "AT2_ApoTome Sim");            
            AddComponent(bios);
            MTBSimCan29DescriptorCommands descriptor = new MTBSimCan29DescriptorCommands(this, MTBRTSimServoCommands.CreateServoDefaultDescriptor());
            AddComponent(descriptor);
            // Motor ids 1 and 2, each a separate component.
            MTBRTSimCan29ServoCommands motor = new MTBRTSimCan29ServoCommands(this, 1);
            AddComponent(motor);
            MTBRTSimCan29ServoCommands motor2 = new MTBRTSimCan29ServoCommands(this, 2);
            AddComponent(motor2);
        }

        public override void InitFromXML(XmlNode node)
        {
            base.InitFromXML(node);
            // A missing or non-decimal CanNode stops configuration before any component is
            // initialized.
            SimPort.SimAddress = short.Parse(node.ParentNode.Attributes["CanNode"].InnerText);
            foreach (IMTBSimComponent x in Components)
                x.InitFromXML(node);            
        }
    }
}
