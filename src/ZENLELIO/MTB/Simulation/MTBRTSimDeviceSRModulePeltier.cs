/*
 * Simulates a CAN29 module with the same structure as the main module simulator but its own
 * command component and base address. The constructor registers a BIOS core and the command
 * component. Every data message is forwarded to the component, with a DBNull payload turned into
 * null. StartSimulation connects the simulation object in full simulation mode before it opens the
 * port for the configured port type. Whether the component answered a message is not checked.
 */
using System;
using System.Linq;

using ZENLELIO.MTB.MicControl;

using CZCANSRVLib;

namespace ZENLELIO.MTB.Simulation
{
#pragma warning disable 1591
    public class MTBRTSimDeviceSRModulePeltier : MTBSimBaseCan29
    {
        #region protected members
        /// <summary>
        /// Created in the constructor and registered with the base; it never handles messages
        /// itself here.
        /// </summary>
        protected MTBSimCan29BIOS m_Bios = null;
        /// <summary>
        /// Receives every data message from OnReceivedMsg, so the constructor must create it before
        /// any message can arrive.
        /// </summary>
        protected MTBRTSimDeviceSRModulePeltierCommands m_Commands = null;
        #endregion protected members

        #region public methods
        public MTBRTSimDeviceSRModulePeltier(CZCANSRVLib.CZCom_PortType portType, int portNumber,
             int baudRate, bool handShake, String IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(0xed, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits,
            RS232Parity, RS232StopBits)
        {
            m_Bios = new MTBSimCan29BIOS(this, "STM32F103", "01.000", "11/07/2012", "MCF RC1", "01.004", "10/02/2014", "MotorControl");
            AddComponent(m_Bios);

            m_Commands = new MTBRTSimDeviceSRModulePeltierCommands(this);
            AddComponent(m_Commands);
        }
        #endregion public methods

        #region SimPort event handler
        /* This method will be called for every received message from SimPort
           Take care that your processing handling does not block this method */
        protected override void OnReceivedMsg(CZCANSRVLib.CZCom_MessageType type, short DestAddr, short SourceAddr,
                    short CmdClass, short CmdNr, short cmdSubNr, short procID, object data)
        {
            // Any message type other than data is ignored and gets no answer.
            if (type == CZCANSRVLib.CZCom_MessageType.CZCom_MessType_Data)
            {
                // The payload object is cast to a byte array only when it is not DBNull; otherwise
                // the component gets null and uses axis 0.
                if (!System.DBNull.Value.Equals(data))
                {
                    byte[] buffer = (byte[])data;
                    m_Commands.ProcessCommand(DestAddr, SourceAddr, CmdClass, CmdNr, cmdSubNr, procID, buffer);
                }
                else
                {
                    m_Commands.ProcessCommand(DestAddr, SourceAddr, CmdClass, CmdNr, cmdSubNr, procID, null);
                }
            }
        }
        #endregion SimPort event handler

        #region public methods
        public override void StartSimulation()
        {
            // Connect and the switch to full simulation happen before ConnectSync, so the port
            // opens on a simulation object that is already set up.
            m_SimClass.Connect(m_PortType, m_PortNumber, m_IPAddr_USB);
            m_SimClass.SimulationMode = CZCANSRVLib.CZCom_SimulationMode.maFullSimulation;

            // RS232 connections need handshake, data bits, parity and stop bits on the port before
            // ConnectSync, which then receives the baud rate. The casts narrow the stored integers
            // to the port's property types.
            if (m_PortType == CZCANSRVLib.CZCom_PortType.CZCom_PortType_RS232)
            {
                this.SimPort.bHandshake = m_bHandshake;
                this.SimPort.DataBits = (short)m_RS232DataBits;
                this.SimPort.Parity = (sbyte)m_RS232Parity;
                this.SimPort.StopBits = (short)m_RS232StopBits;
                this.SimPort.ConnectSync(m_CanProcID, m_PortType, m_PortNumber, m_Baudrate);
            }
            else if (m_PortType == CZCANSRVLib.CZCom_PortType.CZCom_PortType_IP_TCP)
            {
                // For TCP the address string replaces the baud rate in ConnectSync; every other
                // port type is connected the same way.
                this.SimPort.ConnectSync(m_CanProcID, m_PortType, m_PortNumber, m_IPAddr_USB);
            }
            else
            {
                this.SimPort.ConnectSync(m_CanProcID, m_PortType, m_PortNumber, m_IPAddr_USB);
            }
        }
        #endregion public methods
    }
#pragma warning restore 1591
}
