/*
 * Builds a simulated CAN29 device with a BIOS component and five ADC components, but no descriptor
 * component. After the CAN address is set from configuration, each component is initialized with
 * the same node.
 */
using System.Xml;
using CZCANSRVLib;

namespace ZENLELIO.MTB.Simulation
{
    public class MTBRTSimDevice4CHOneWire : MTBSimBaseCan29
    {

        public MTBRTSimDevice4CHOneWire(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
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

            // One ADC component per id, 0x80 through 0x84, added in this order.
            byte[] adcsModbox = new[] {(byte)0x80, (byte)0x81, (byte)0x82, (byte)0x83, (byte)0x84};
            foreach (var adc in adcsModbox)
            {
                MTBRTSimAdcCommands adcComponent = new MTBRTSimAdcCommands(this, adc);
                AddComponent(adcComponent);
            }
        }

        public override void InitFromXML(XmlNode node)
        {
            base.InitFromXML(node);
            // The parent's CanNode, read as decimal, becomes the simulated port address before any
            // component reads its configuration.
            SimPort.SimAddress = short.Parse(node.ParentNode.Attributes["CanNode"].InnerText);
            foreach (IMTBSimComponent x in Components)
                x.InitFromXML(node);
        }
    }
}
