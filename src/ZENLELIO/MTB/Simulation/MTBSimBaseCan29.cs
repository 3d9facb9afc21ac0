using System;
using CZCANSRVLib;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Base of a simulated CAN29 module: connects to its port through the CAN server, hands each
    /// received command to its components and sends their answers.
    /// </summary>
    public class MTBSimBaseCan29 : MTBRTSimBase
    {
        #region Fields

        /// <summary>The CAN server.</summary>
        protected CZComServer m_SimClass;
        /// <summary>Port type of the module's line.</summary>
        protected CZCom_PortType m_PortType;
        /// <summary>Port number of the module's line.</summary>
        protected int m_PortNumber;
        /// <summary>Baud rate of a serial line.</summary>
        protected int m_Baudrate;
        /// <summary>Handshake on a serial line.</summary>
        protected bool m_bHandshake;
        /// <summary>IP address or USB number of the line.</summary>
        protected string m_IPAddr_USB;
        /// <summary>Data bits of a serial line.</summary>
        protected int m_RS232DataBits;
        /// <summary>Parity of a serial line.</summary>
        protected int m_RS232Parity;
        /// <summary>Stop bits of a serial line.</summary>
        protected int m_RS232StopBits;
        /// <summary>Process id the module connects its port with.</summary>
        protected short m_CanProcID;

        /// <summary>The module's port; its SimAddress is the module's CAN address.</summary>
        public CZComPort SimPort;

        private short m_SourceAddr;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the module with its CAN address (0 where InitFromXML sets it) and its line's values.
        /// </summary>
        public MTBSimBaseCan29(short canAddress, CZCom_PortType portType, int portNumber, int baudRate, bool handShake,
            string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
        {
            m_SimClass = new CZComServer();
            m_PortType = portType;
            m_PortNumber = portNumber;
            m_Baudrate = baudRate;
            m_bHandshake = handShake;
            m_IPAddr_USB = IPAddr_USB;
            m_RS232DataBits = RS232DataBits;
            m_RS232Parity = RS232Parity;
            m_RS232StopBits = RS232StopBits;

            SimPort = new CZComPort();
            SimPort.SimAddress = canAddress;
            SimPort.ReceivedMsg += SimPort_ReceivedMsg;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Connects to the CAN server and the module's port, then starts each component.
        /// </summary>
        public override void StartSimulation()
        {
            m_SimClass.Connect(m_PortType, m_PortNumber, m_IPAddr_USB);
            m_SimClass.SimulationMode = CZCom_SimulationMode.CZCom_SimMode_CAN2Echo;
            if (m_PortType == CZCom_PortType.CZCom_PortType_RS232)
            {
                SimPort.bHandshake = m_bHandshake;
                SimPort.DataBits = (short)m_RS232DataBits;
                SimPort.Parity = (sbyte)m_RS232Parity;
                SimPort.StopBits = (short)m_RS232StopBits;
                SimPort.ConnectSync(m_CanProcID, m_PortType, m_PortNumber, m_Baudrate);
            }
            else
            {
                SimPort.ConnectSync(m_CanProcID, m_PortType, m_PortNumber, m_IPAddr_USB);
            }

            foreach (object component in Components)
            {
                IMTBSimCan29Component can29Component = component as IMTBSimCan29Component;
                if (can29Component != null)
                {
                    can29Component.StartSimulation();
                }
            }
        }

        /// <summary>
        /// Disconnects the module's port.
        /// </summary>
        public override void StopSimulation()
        {
            SimPort.Disconnect();
        }

        /// <summary>
        /// Answers the sender of the message in hand.
        /// </summary>
        public void Can29Answer(short CmdClass, short CmdNr, short cmdSubNr, short procID, short errorCode, params object[] data)
        {
            Can29Send(m_SourceAddr, CmdClass, CmdNr, cmdSubNr, procID, errorCode, data);
        }

        /// <summary>
        /// Sends a message of the module's own to the address DestAddr.
        /// </summary>
        public void Can29Send(short DestAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, short errorCode, params object[] data)
        {
            SimPort.SendMsg(DestAddr, CmdClass, CmdNr, cmdSubNr, procID, errorCode, MTBTool.ConvertCan29Data(data));
        }

        /// <summary>
        /// Handles a received message: hands its bytes (null when it has none) to each CAN29 component
        /// in the order added, until one answers it.
        /// </summary>
        protected virtual void OnReceivedMsg(CZCom_MessageType type, short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, object data)
        {
            byte[] dataBytes = Convert.IsDBNull(data) ? null : (byte[])data;
            foreach (object component in Components)
            {
                IMTBSimCan29Component can29Component = component as IMTBSimCan29Component;
                if (can29Component != null && can29Component.ProcessCommand(DestAddr, SourceAddr, CmdClass, CmdNr, cmdSubNr, procID, dataBytes))
                {
                    return;
                }
            }
        }

        private void SimPort_ReceivedMsg(CZCom_MessageType type, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short procId, short errorCode, object data)
        {
            m_SourceAddr = sourceAddr;
            OnReceivedMsg(type, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, procId, data);
        }

        #endregion
    }
}
