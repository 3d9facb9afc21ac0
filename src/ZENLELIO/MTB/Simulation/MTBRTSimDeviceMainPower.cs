/*
 * Builds a simulated CAN29 device with a BIOS, a descriptor, seven shutter components and eight
 * ADC components. InitFromXML sets the CAN address and then configures them in the order they were
 * added.
 */
using CZCANSRVLib;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    public class MTBRTSimDeviceMainPower : MTBSimBaseCan29
    {
        public MTBRTSimDeviceMainPower(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(0,
        portType, portNumber,
        baudRate, handShake,
        IPAddr_USB, 
        RS232DataBits, RS232Parity, RS232StopBits)
        {  
            MTBSimCan29BIOS bios = new MTBSimCan29BIOS(this,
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

            // Shutter ids 1 through 7, one component each.
            for (byte i = 0x1; i <= 0x7; i++)
            {
                MTBRTSimShutterCommands shutter = new MTBRTSimShutterCommands(this, i);
                AddComponent(shutter);
            }

            // An int array cast to byte per element. All values are below 256, so each id is kept,
            // for example 48 stays 48.
            var adcs = new[] { 0, 1, 2, 3, 48, 49, 50, 0x80 };
            foreach (var adc in adcs)            
            {
                MTBRTSimAdcCommands adcComponent = new MTBRTSimAdcCommands(this, (byte)adc);
                AddComponent(adcComponent);
            }
        }

        public override void InitFromXML(XmlNode node)
        {
            base.InitFromXML(node);
            // Reads the parent's CanNode as decimal before the components are initialized.
            SimPort.SimAddress = short.Parse(node.ParentNode.Attributes["CanNode"].InnerText);
            foreach (IMTBSimComponent x in Components)
                x.InitFromXML(node);
        }
    }
}
