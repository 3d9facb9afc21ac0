using System.Xml;
using CZCANSRVLib;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Hardware simulation for the Coherent Chameleon Discovery, dual version with GDD, on a serial line.
    /// </summary>
    public class MTBSimDeviceLaserCoherentChameleonDiscoveryDual : MTBSimBaseString
    {
        private MTBSimLaserCoherentChameleonDiscoveryDual m_Device;

        /// <summary>
        /// Creates the laser with its line's values; LF ends each line.
        /// </summary>
        public MTBSimDeviceLaserCoherentChameleonDiscoveryDual(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(10, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits, RS232Parity, RS232StopBits)
        {
            // The laser, dual version with GDD, is the only component of this device.
            this.m_Device = new MTBSimLaserCoherentChameleonDiscoveryDual(this);
            AddComponent(this.m_Device);
        }

        /// <summary>
        /// Initializes the laser from its configuration.
        /// </summary>
        public override void InitFromXML(XmlNode node)
        {
            // The base initializes first. Only components implementing IMTBSimComponent get the
            // node; others are skipped.
            base.InitFromXML(node);
            foreach (object component in Components)
            {
                if (component is IMTBSimComponent)
                {
                    (component as IMTBSimComponent).InitFromXML(node);
                }
            }
        }
    }
}
