using System;
using System.Text;
using CZCANSRVLib;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Base of a simulated device on a serial line: collects the received text up to the terminator
    /// and hands each command to its components.
    /// </summary>
    public class MTBSimBaseString : MTBRTSimBase
    {
        #region Fields

        private readonly byte m_Terminator;
        private readonly CZComServer m_SimClass;
        private readonly CZComPort m_SimPort;
        private readonly CZCom_PortType m_PortType;
        private readonly int m_PortNumber;
        private readonly int m_Baudrate;
        private readonly string m_IPAddr_USB;
        private readonly StringBuilder m_Received;
        private short m_SourceAddr;
        private DateTime m_StartTime;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the device with the character that ends each line and its line's values.
        /// </summary>
        public MTBSimBaseString(sbyte terminator, CZCom_PortType portType, int portNumber, int baudRate, bool handShake,
            string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
        {
            m_Terminator = (byte)terminator;
            m_SimClass = new CZComServer();
            m_PortType = portType;
            m_PortNumber = portNumber;
            m_Baudrate = baudRate;
            m_IPAddr_USB = IPAddr_USB;
            m_Received = new StringBuilder();

            m_SimPort = new CZComPort();
            m_SimPort.bHandshake = handShake;
            m_SimPort.DataBits = (short)RS232DataBits;
            m_SimPort.Parity = (sbyte)RS232Parity;
            m_SimPort.StopBits = (short)RS232StopBits;
            m_SimPort.ReceivedMsg += SimPort_ReceivedMsg;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Seconds since the simulation started.
        /// </summary>
        public long OperatingSeconds
        {
            get { return (long)(DateTime.Now - m_StartTime).TotalSeconds; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Connects to the CAN server and the device's line.
        /// </summary>
        public override void StartSimulation()
        {
            m_SimClass.Connect(m_PortType, m_PortNumber, m_IPAddr_USB);
            m_SimClass.SimulationMode = CZCom_SimulationMode.maFullSimulation;
            m_SimPort.ConnectSync(0, m_PortType, m_PortNumber, m_PortType == CZCom_PortType.CZCom_PortType_RS232 ? (object)m_Baudrate : m_IPAddr_USB);
            m_StartTime = DateTime.Now;
        }

        /// <summary>
        /// Disconnects the device's line.
        /// </summary>
        public override void StopSimulation()
        {
            m_SimPort.Disconnect();
        }

        /// <summary>
        /// Sends the text and the terminator to the sender of the command in hand.
        /// </summary>
        public void StringAnswer(string answer, short procID)
        {
            byte[] text = Encoding.ASCII.GetBytes(answer + (char)m_Terminator);
            m_SimPort.SendMsg(m_SourceAddr, 0, 0, 0, procID, 0, text);
        }

        private void SimPort_ReceivedMsg(CZCom_MessageType type, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short procId, short errorCode, object data)
        {
            if (Convert.IsDBNull(data))
            {
                return;
            }

            m_SourceAddr = sourceAddr;
            m_Received.Append(Encoding.ASCII.GetString((byte[])data));
            string received = m_Received.ToString();
            int end;
            while ((end = received.IndexOf((char)m_Terminator)) >= 0)
            {
                string cmd = received.Substring(0, end);
                received = received.Substring(end + 1);
                m_Received.Clear().Append(received);
                foreach (object component in Components)
                {
                    IMTBSimStringComponent stringComponent = component as IMTBSimStringComponent;
                    if (stringComponent != null && stringComponent.ProcessCommand(cmd, procId))
                    {
                        break;
                    }
                }
            }
        }

        #endregion
    }
}
