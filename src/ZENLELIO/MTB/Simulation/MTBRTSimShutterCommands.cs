/*
 * Simulates a shutter on a CAN29 device for a fixed device id. Under command 0x52, sub-command
 * 0x01 returns a constant 16-bit value. Sub-command 0x02 stores a position byte with class 0x19
 * and returns it with class 0x18. InitFromXML does nothing.
 */
using System;
using System.Xml;
using log4net;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
  public class MTBRTSimShutterCommands : IMTBSimCan29Component
  {
    #region Fields
    readonly MTBSimBaseCan29 simDevice;
    readonly Byte deviceId;
    /// <summary>
    /// Starts at 1; any byte value is accepted.
    /// </summary>
    private Byte position = 1;

    #endregion Fields

    #region Constructors

    public MTBRTSimShutterCommands(MTBSimBaseCan29 simDevice, Byte deviceId)
    {
      this.simDevice = simDevice;
      this.deviceId = deviceId;
    }

    #endregion Constructors

    #region Methods

    public static MTBSimCan29Descriptor CreateServoDefaultDescriptor()
    {
      return new MTBSimCan29Descriptor("Main", 0, 0, 0, 0, new MTBSimCan29DescriptorEntry[] { }, new MTBSimCan29Descriptor[] { });
    }

    public void LocksChanged(Object locks)
    { }

    public bool ProcessCommand(Int16 DestAddr, Int16 SourceAddr, Int16 CmdClass, Int16 CmdNr, Int16 cmdSubNr, Int16 procID, Byte[] dataBytes)
    {
      // Only requests whose first data byte equals this device id are handled; null or empty data
      // and other ids return false.
      if (dataBytes != null && dataBytes.Length != 0 && this.deviceId == dataBytes[0])
      {
        switch (CmdNr)
        {
          case 0x52:
            switch (cmdSubNr)
            {
              case 0x01:
                if (CmdClass == 0x18)
                {
                  // The constant is returned on every call and depends on no state.
                  this.simDevice.Can29Answer((Int16)MTBCan29InterruptType.Event, CmdNr, cmdSubNr, procID, 0, new Object[] { this.deviceId, (UInt16)0x0B25 });
                  return true;
                }
                break;
              // SetPos
              case 0x02:
                if (CmdClass == 0x19)
                {
                  // The second data byte becomes the position and is echoed with the Error
                  // interrupt type, as in the relay simulation.
                  Byte newPos = dataBytes[1];
                  this.position = newPos;
                  this.simDevice.Can29Answer((Int16)MTBCan29InterruptType.Error, CmdNr, cmdSubNr, procID, 0, new Object[] { this.deviceId, newPos });
                  return true;
                }
                else if (CmdClass == 0x18)
                {
                  this.simDevice.Can29Answer((Int16)MTBCan29InterruptType.Event, CmdNr, cmdSubNr, procID, 0, new Object[] { this.deviceId, this.position });
                  return true;
                }
                break;
            }
            break;
        }
      }
      return false;
    }

    public void StartSimulation()
    {
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Left empty: the readonly device id is set only by the constructor.
    /// </summary>
    public void InitFromXML(XmlNode node)
    {
    }

    #endregion Methods
  }
}
