using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// A part of a simulated device.
    /// </summary>
    public interface IMTBSimComponent
    {
        /// <summary>
        /// Reads the component's configuration; node is the one handed to the device.
        /// </summary>
        void InitFromXML(XmlNode node);

        /// <summary>
        /// Frees the component.
        /// </summary>
        void Dispose();
    }
}
