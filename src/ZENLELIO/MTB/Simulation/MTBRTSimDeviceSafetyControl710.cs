/*
 * Builds a simulated CAN29 device with a BIOS, a descriptor carrying one extra sub-descriptor,
 * four port expanders, three relays and thirteen ADCs. InitFromXML sets the CAN address and then
 * configures every component in insertion order.
 */
using System;
using System.Xml;
using CZCANSRVLib;

namespace ZENLELIO.MTB.Simulation
{
    public class MTBRTSimDeviceSafetyControl710 : MTBSimBaseCan29
    {
        public MTBRTSimDeviceSafetyControl710(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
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
            // Adds sub-descriptor 1, named 'dev' with a single string entry, to the root at
            // construction time. This happens before the descriptor component joins the list.
            descriptor.Descriptor.SubDescriptors.Add(1, new MTBSimCan29Descriptor("dev", 0x0001, 0, 0x00, 0, new[] { 
                            new MTBSimCan29DescriptorEntry(129, MTBSimCan29DescriptorEntryDataFormat.String, "123456890")}, new MTBSimCan29Descriptor[0]));

            AddComponent(descriptor);

            // Port expander ids 1 through 4.
            for (byte i = 1; i <= 4; i++)
            {
                MTBRTSimPortExpanderCommands portExpander = new MTBRTSimPortExpanderCommands(this, i);
                AddComponent(portExpander);
            }

            // Relay ids 1 through 3.
            for (byte i = 1; i <= 3; i++)
            {
                MTBRTSimRelaisCommands relais = new MTBRTSimRelaisCommands(this, i);
                AddComponent(relais);
            }

            // Thirteen ADC ids in decimal, one component each, added in this order.
            byte[] adcs = new byte[] {17, 18, 19, 20, 21, 22, 33, 34, 35, 49, 50, 65, 66 };
            foreach(var adc in adcs)
            {
                MTBRTSimAdcCommands adcComponent = new MTBRTSimAdcCommands(this, adc);
                AddComponent(adcComponent);
            }
        }

        public override void InitFromXML(XmlNode node)
        {
            base.InitFromXML(node);
            // A missing or non-decimal CanNode throws, and no component is configured.
            SimPort.SimAddress = short.Parse(node.ParentNode.Attributes["CanNode"].InnerText);
            foreach (IMTBSimComponent x in Components)
                x.InitFromXML(node); 
        }
    }
}
