/*
 * Simulates a laser module main controller with two components: a BIOS identity and a command
 * handler, passing 163 to the base constructor. OnReceivedMsg sends data messages to the handler
 * and ignores every other message type. StartSimulation connects the client side, switches the
 * server into simulation mode and then connects the simulated port. The port type decides which
 * settings are applied before that connection.
 */
using System;
using CZCANSRVLib;
namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Summary description for MTBRTSimDeviceLasermodule800Main.
    /// </summary>
    public class MTBRTSimDeviceLasermodule800Main : MTBSimBaseCan29
    {
        /// <summary>
        /// Kept as fields so subclasses can reach them; both are also registered through
        /// AddComponent.
        /// </summary>
        protected MTBSimCan29BIOS m_Bios;
        /// <summary>
        /// Every data message goes straight to this handler, rather than through the generic
        /// component list.
        /// </summary>
        protected MTBSimLasermoduleM800MainCommands m_Commands;

        public MTBRTSimDeviceLasermodule800Main(CZCom_PortType portType, int portNumber, int baudRate, Boolean handShake, String IPAddr_USB, int RS232DataBits = 8, int RS232Parity = 0, int RS232StopBits = 0)
            : base(163, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits, RS232Parity, RS232StopBits)
        {
            // create all valid simulation component Instances
            m_Bios = new MTBSimCan29BIOS(this,
                "STM32F103", "01.000", "11/07/2012", "MCF RC1",
                "01.004", "10/02/2014", "MotorControl");
            AddComponent(m_Bios);

            m_Commands = new MTBSimLasermoduleM800MainCommands(this);
            AddComponent(m_Commands);
        }

        protected override void OnReceivedMsg(CZCom_MessageType type, short DestAddr,
            short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, object data)
        {
            // Only data messages are forwarded; all other message types are dropped without a
            // reply.
            if (type == CZCom_MessageType.CZCom_MessType_Data)
            {
                // A DBNull payload is passed on as null, which the handler treats as an empty
                // request with SimNr 0.
                if(!Convert.IsDBNull(data))
                {
                    // A non-DBNull payload is cast directly to a byte array; any other payload
                    // type throws InvalidCastException here.
                    Byte[] bData = (Byte[])data;
                    m_Commands.ProcessCommand(DestAddr, SourceAddr, CmdClass, CmdNr, cmdSubNr, procID, bData);
                }
                else
                {
                    m_Commands.ProcessCommand(DestAddr, SourceAddr, CmdClass, CmdNr, cmdSubNr, procID, null);
                }
            }
        }

        // many device types need some detailed init within their sim classes
        public override void StartSimulation()
        {
            // now connect the client side to the scilla server
            m_SimClass.Connect(m_PortType, m_PortNumber, m_IPAddr_USB);

            // now activate the server
            m_SimClass.SimulationMode = CZCom_SimulationMode.CZCOM_MODE_SIM;

            // create the simulation port ('connect' that's this part 
            if (m_PortType == CZCom_PortType.CZCOM_PORT_CAN)
            {
                // Handshake and serial framing settings reach the port only for the CAN port type,
                // and they must be set before ConnectSync; the CAN connect is also the only one
                // that passes the baud rate.
                SimPort.bHandshake = this.m_bHandshake;
                SimPort.DataBits = (short)this.m_RS232DataBits;
                SimPort.Parity = (sbyte)this.m_RS232Parity;
                SimPort.StopBits = (short)this.m_RS232StopBits;
                SimPort.ConnectSync(m_CanProcID, m_PortType, m_PortNumber, m_Baudrate);
            }
            else if (m_PortType == CZCom_PortType.CZCom_PortType_IP_TCP)
            {
                // The TCP branch and the fallback below make the same call, passing the IP/USB
                // string where CAN passes the baud rate.
                SimPort.ConnectSync(m_CanProcID, m_PortType, m_PortNumber, m_IPAddr_USB);
            }
            else
            {
                SimPort.ConnectSync(m_CanProcID, m_PortType, m_PortNumber, m_IPAddr_USB);
            }
        }
    }
}
