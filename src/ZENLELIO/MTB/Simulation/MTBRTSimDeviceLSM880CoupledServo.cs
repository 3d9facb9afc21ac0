/*
 * Builds a simulated CAN29 device with a BIOS that reports its own identification strings, a
 * descriptor from the servo default, and two MTBRTSimCan29ServoCommands motors. InitFromXML sets
 * the CAN address and then forwards the node to every component in the order added.
 */
using System.Xml;
using CZCANSRVLib;

namespace ZENLELIO.MTB.Simulation
{
    public class MTBRTSimDeviceLSM880CoupledServo : MTBSimBaseCan29
    {
         public MTBRTSimDeviceLSM880CoupledServo(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(0,
        portType, portNumber,
        baudRate, handShake,
        IPAddr_USB, 
        RS232DataBits, RS232Parity, RS232StopBits)
        {
            MTBSimCan29BIOS bios = new MTBSimCan29BIOS(
                this,
                "C8051F045", 
                "01.004", 
                "01/30/2017", 
                "CZ-CAN29,8Bit Sim", 
                "01.038", 
                "01/30/2017", 
                "MC-1-2-SM Sim");                
            AddComponent(bios);

            MTBSimCan29DescriptorCommands descriptor = new MTBSimCan29DescriptorCommands(this,
                MTBRTSimServoCommands.CreateServoDefaultDescriptor());
            AddComponent(descriptor);

            // The two motors use ids 0x01 and 0x02. Each is a separate component with its own
            // state.
            MTBRTSimCan29ServoCommands motor1 = new MTBRTSimCan29ServoCommands(this, 0x01);
            AddComponent(motor1);

            MTBRTSimCan29ServoCommands motor2 = new MTBRTSimCan29ServoCommands(this, 0x02);
            AddComponent(motor2);
        }

        public override void InitFromXML(XmlNode node)
        {
            base.InitFromXML(node);
            // Parsed as a decimal short from the parent's CanNode, before any component reads its
            // configuration.
            SimPort.SimAddress = short.Parse(node.ParentNode.Attributes["CanNode"].InnerText);
            foreach (IMTBSimComponent x in Components)
                x.InitFromXML(node);
        }
    }
}
