/*
 * Builds a simulated CAN device from four components, added in this order: a BIOS identity, a
 * descriptor table taken from the servo default descriptor, one servo command set on channel 1,
 * and an ADC command set created with 128. InitFromXML first runs the base initialisation. It then
 * sets the simulated port address from the CanNode attribute of the node's parent, and finally
 * passes the same node to every registered component.
 */
using System;
using System.Xml;
using CZCANSRVLib;
namespace ZENLELIO.MTB.Simulation
{
    public class MTBRTSimDeviceArgonFilter : MTBSimBaseCan29
    {
        MTBSimCan29BIOS bios;
        MTBSimCan29DescriptorCommands descriptor;
        readonly MTBRTSimServoCommands wheel;

        public MTBRTSimDeviceArgonFilter(CZCom_PortType portType, int portNumber, int baudRate, Boolean handShake, String IPAddr_USB, int RS232DataBits = 8, int RS232Parity = 0, int RS232StopBits = 0)
            : base(0, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits, RS232Parity, RS232StopBits)
        {
            bios = new MTBSimCan29BIOS(this,
                "X86-Esther", "01.000", "02/16/2010", "AT2_BIOS Sim",
                "01.001", "02/16/2010", "AT2_ApoTome Sim");
            AddComponent(bios);
            descriptor = new MTBSimCan29DescriptorCommands(this, MTBRTSimServoCommands.CreateServoDefaultDescriptor());
            AddComponent(descriptor);
            // The field keeps this servo channel after construction; it is also in the component
            // list, so it receives InitFromXML like the rest.
            wheel = new MTBRTSimServoCommands(this, 1);
            AddComponent(wheel);
            AddComponent(new MTBRTSimAdcCommands(this, 128));
        }

        public override void InitFromXML(XmlNode node)
        {
            // The base runs first, so the CanNode address assigned afterwards replaces any address
            // the base may have set from the node.
            base.InitFromXML(node);

            // overwrite the componentID of node to get the correct address for this device!
            SimPort.SimAddress = Int16.Parse(node.ParentNode.Attributes["CanNode"].InnerText);

            // Components see the node only after the address is set, and in the order they were
            // added in the constructor.
            foreach (IMTBSimComponent comp in Components)
            {
                comp.InitFromXML(node);
            }
        }
    }
};
