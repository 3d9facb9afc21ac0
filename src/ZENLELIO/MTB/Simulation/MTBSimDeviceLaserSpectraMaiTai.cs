/*
 * Simulates two laser devices that each speak a line-based text protocol, with a line feed as the
 * line terminator. Each constructor passes the connection settings to the string simulation base,
 * creates one laser component bound to itself, and registers that component. InitFromXML
 * initializes the base first and then passes the same XML node to every registered component that
 * implements IMTBSimComponent.
 */
using System;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    public class MTBSimDeviceLaserSpectraMaiTai : MTBSimBaseString
    {
        private MTBSimLaserSpectraMaiTai m_Device;

        public MTBSimDeviceLaserSpectraMaiTai(CZCANSRVLib.CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB,
            int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(
          // LF terminates lines
          (sbyte)'\x0A',
          // parameters for the connection type
          portType, portNumber, baudRate, handShake, IPAddr_USB,
          RS232DataBits, RS232Parity, RS232StopBits)
        {
            // register simulated components here
            m_Device = new MTBSimLaserSpectraMaiTai(this);
            // Registering the component puts it in base.Components, which is the list InitFromXML
            // walks to pass on the configuration.
            base.AddComponent(m_Device);
        }

        public override void InitFromXML(XmlNode node)
        {
            // initialize base (creates type)
            base.InitFromXML(node);

            // initialize components
            foreach (Object c in base.Components)
            {
                // Components are enumerated as plain objects, so only entries that implement
                // IMTBSimComponent receive the node and any others are skipped.
                if (c is IMTBSimComponent)
                {
                    (c as IMTBSimComponent).InitFromXML(node);
                }
            }
        }
    }

    /// <summary>
    /// Hardware simulation for the Spectra InSight DeepSee
    /// </summary>
    public class MTBSimDeviceLaserSpectraInSightDeepSee : MTBSimBaseString
    {
        private MTBSimLaserSpectraInSightDeepSee m_Device;

        public MTBSimDeviceLaserSpectraInSightDeepSee(CZCANSRVLib.CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB,
            int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(
          // LF terminates lines
          (sbyte)'\x0A',
          // parameters for the connection type
          portType, portNumber, baudRate, handShake, IPAddr_USB,
          RS232DataBits, RS232Parity, RS232StopBits)
        {
            m_Device = new MTBSimLaserSpectraInSightDeepSee(this);
            // Same registration as for the Mai Tai device, so this component is also reached by
            // the InitFromXML loop below.
            base.AddComponent(m_Device);
        }

        public override void InitFromXML(XmlNode node)
        {
            // initialize base (creates type)
            base.InitFromXML(node);

            // initialize components
            foreach (Object c in base.Components)
            {
                if (c is IMTBSimComponent)
                {
                    (c as IMTBSimComponent).InitFromXML(node);
                }
            }
        }
    }
}
