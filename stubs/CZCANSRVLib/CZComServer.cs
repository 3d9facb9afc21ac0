// Stand-in for the CAN server's COM library (CZCANSRVLib): the server object that a simulated device
// connects to. It keeps one bus per port type and number for the whole process; the ports connected
// with the same port type and number form that bus.
using System.Collections.Generic;

namespace CZCANSRVLib
{
    /// <summary>
    /// The CAN server as a simulated device sees it.
    /// </summary>
    public class CZComServer
    {
        #region Fields

        private static readonly Dictionary<string, List<CZComPort>> m_Buses = new Dictionary<string, List<CZComPort>>();

        #endregion

        #region Properties

        /// <summary>
        /// Mode the server runs in for this client.
        /// </summary>
        public CZCom_SimulationMode SimulationMode { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Connects the client side to the server's bus of that port type and number.
        /// </summary>
        public void Connect(CZCom_PortType portType, int portNumber, string address)
        {
            GetBus(portType, portNumber);
        }

        /// <summary>
        /// The bus of a port type and number, made when first asked for.
        /// </summary>
        internal static List<CZComPort> GetBus(CZCom_PortType portType, int portNumber)
        {
            string key = (int)portType + ":" + portNumber;
            lock (m_Buses)
            {
                List<CZComPort> bus;
                if (!m_Buses.TryGetValue(key, out bus))
                {
                    bus = new List<CZComPort>();
                    m_Buses.Add(key, bus);
                }
                return bus;
            }
        }

        #endregion
    }
}
