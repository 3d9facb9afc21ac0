/*
 * Simulates one CAN29 device, using 216 as the first base constructor argument, with a BIOS and a
 * command component registered on the base. Unlike its siblings, it handles incoming data messages
 * itself and hands them straight to its command component. StartSimulation opens the port the same
 * way as the siblings do.
 */
using CZCANSRVLib;
using System;

namespace ZENLELIO.MTB.Simulation
{
  public class MTBRTSimDeviceLSM800Main : MTBSimBaseCan29
  {
    protected MTBSimLSM800MainCommands m_Commands;
    protected MTBSimCan29BIOS m_Bios;

    /// <summary>
    /// The BIOS component is added first, then the command component that receives all data
    /// messages.
    /// </summary>
    public MTBRTSimDeviceLSM800Main(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
      : base(216, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits, RS232Parity, RS232StopBits)
    {
      this.m_Bios = new MTBSimCan29BIOS(this, "STM32F103", "01.000", "11/07/2012", "MCF RC1", "01.004", "10/02/2014", "MotorControl");
      this.AddComponent(this.m_Bios);
      this.m_Commands = new MTBSimLSM800MainCommands(this);
      this.AddComponent(this.m_Commands);
    }

    /// <summary>
    /// Does not call the base handler. Only data messages are processed, and any other message type
    /// is dropped. A DBNull payload becomes a null byte array, and any other payload must be a
    /// byte[] or the cast throws InvalidCastException.
    /// </summary>
    protected override void OnReceivedMsg(CZCom_MessageType type, short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, object data)
    {
      if (type != CZCom_MessageType.CZCom_MessType_Data)
        return;
      if (!System.DBNull.Value.Equals(data))
        this.m_Commands.ProcessCommand(DestAddr, SourceAddr, CmdClass, CmdNr, cmdSubNr, procID, (byte[]) data);
      else
        this.m_Commands.ProcessCommand(DestAddr, SourceAddr, CmdClass, CmdNr, cmdSubNr, procID, null);
    }

    /// <summary>
    /// The simulation object is connected and set to CAN2Echo first. RS232 then gets its serial
    /// settings and the baud rate, while TCP and other port types connect with the IP/USB address
    /// string.
    /// </summary>
    public override void StartSimulation()
    {
      this.m_SimClass.Connect(this.m_PortType, this.m_PortNumber, this.m_IPAddr_USB);
      this.m_SimClass.SimulationMode = CZCom_SimulationMode.CZCom_SimMode_CAN2Echo;
      if (this.m_PortType == CZCom_PortType.CZCom_PortType_RS232)
      {
        this.SimPort.bHandshake = this.m_bHandshake;
        this.SimPort.DataBits = (short) this.m_RS232DataBits;
        this.SimPort.Parity = (sbyte) this.m_RS232Parity;
        this.SimPort.StopBits = (short) this.m_RS232StopBits;
        this.SimPort.ConnectSync(this.m_CanProcID, this.m_PortType, this.m_PortNumber, this.m_Baudrate);
      }
      else if (this.m_PortType == CZCom_PortType.CZCom_PortType_IP_TCP)
        this.SimPort.ConnectSync(this.m_CanProcID, this.m_PortType, this.m_PortNumber, this.m_IPAddr_USB);
      else
        this.SimPort.ConnectSync(this.m_CanProcID, this.m_PortType, this.m_PortNumber, this.m_IPAddr_USB);
    }
  }
}
