using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// A simulated device as the host creates, starts and stops it.
    /// </summary>
    public interface IMTBSimDevice
    {
        /// <summary>
        /// Reads the device's configuration; node's parent is the device's element.
        /// </summary>
        void InitFromXML(XmlNode node);

        /// <summary>
        /// Connects the device to its port, after which it answers the commands sent to it.
        /// </summary>
        void StartSimulation();

        /// <summary>
        /// Disconnects the device from its port.
        /// </summary>
        void StopSimulation();

        /// <summary>
        /// Frees the device and its components.
        /// </summary>
        void Dispose();
    }
}
