// Stand-in for the CAN server's COM library (CZCANSRVLib): a port on one of the server's buses.
// A message goes to the other ports on the same bus whose SimAddress is its destination, at once and
// on the sender's thread; hosts and tests talk to the devices through this same class.
using System;

namespace CZCANSRVLib
{
    /// <summary>
    /// A port that sends and receives messages on a bus of the CAN server.
    /// </summary>
    public class CZComPort
    {
        #region Fields

        private System.Collections.Generic.List<CZComPort> m_Bus;

        #endregion

        #region Properties

        /// <summary>
        /// Address of this port on its bus: the messages sent to it arrive here.
        /// </summary>
        public short SimAddress { get; set; }

        /// <summary>
        /// Number of the bus this port is connected to (its port number).
        /// </summary>
        public int BusNumber { get; private set; }

        /// <summary>
        /// Serial line: use handshake.
        /// </summary>
        public bool bHandshake { get; set; }

        /// <summary>
        /// Serial line: data bits.
        /// </summary>
        public short DataBits { get; set; }

        /// <summary>
        /// Serial line: parity.
        /// </summary>
        public sbyte Parity { get; set; }

        /// <summary>
        /// Serial line: stop bits.
        /// </summary>
        public short StopBits { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised for each message that this port receives.
        /// </summary>
        public event CZComReceivedMsgHandler ReceivedMsg;

        #endregion

        #region Methods

        /// <summary>
        /// Connects this port to the bus of that port type and number; the baud rate or address of the
        /// line is taken as given, since no line is behind it.
        /// </summary>
        public void ConnectSync(short procId, CZCom_PortType portType, int portNumber, object baudRateOrAddress)
        {
            Disconnect();
            m_Bus = CZComServer.GetBus(portType, portNumber);
            lock (m_Bus)
            {
                m_Bus.Add(this);
            }
            BusNumber = portNumber;
        }

        /// <summary>
        /// Leaves the bus.
        /// </summary>
        public void Disconnect()
        {
            if (m_Bus != null)
            {
                lock (m_Bus)
                {
                    m_Bus.Remove(this);
                }
                m_Bus = null;
            }
        }

        /// <summary>
        /// Sends a message from this port's address to the ports on its bus at destAddr.
        /// </summary>
        public void SendMsg(short destAddr, short cmdClass, short cmdNr, short cmdSubNr, short procId, short errorCode, byte[] data)
        {
            if (m_Bus == null)
            {
                throw new InvalidOperationException("Port is not connected.");
            }

            CZComPort[] receivers;
            lock (m_Bus)
            {
                receivers = m_Bus.FindAll(p => p != this && p.SimAddress == destAddr).ToArray();
            }

            foreach (CZComPort receiver in receivers)
            {
                CZComReceivedMsgHandler handler = receiver.ReceivedMsg;
                if (handler != null)
                {
                    object copy = (data == null || data.Length == 0) ? (object)DBNull.Value : data.Clone();
                    handler(CZCom_MessageType.CZCom_MessType_Data, destAddr, SimAddress, cmdClass, cmdNr, cmdSubNr, procId, errorCode, copy);
                }
            }
        }

        #endregion
    }
}
