/*
 * Simulates a port expander on a CAN29 device. ProcessCommand answers three sub-commands of
 * command 0x54 for the configured device id. The first two return random 32-bit values, and the
 * third returns four zero bytes. Nothing is stored between calls. InitFromXML does nothing, so the
 * id is fixed by the constructor.
 */
using System;
using System.Xml;
using log4net;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
  public class MTBRTSimPortExpanderCommands : IMTBSimCan29Component
  {
    #region Fields

    readonly MTBSimBaseCan29 simDevice;
    readonly Byte deviceId;
    /// <summary>
    /// Each instance has its own generator, used only for the values of sub-commands 0x01 and 0x02.
    /// </summary>
    private readonly Random random = new Random();

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MTBRTSimPortExpanderCommands"/> class.
    /// </summary>
    public MTBRTSimPortExpanderCommands(MTBSimBaseCan29 simDevice, Byte deviceId)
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
          case 0x54:
            switch (cmdSubNr)
            {
              case 0x01:
                // GetPNP - CurrentPos
                if (CmdClass == 0x18)
                {
                  // Random.Next yields 0 to Int32.MaxValue - 1, so the top bit of the UInt32 is
                  // never set.
                  UInt32 position = (UInt32)random.Next();
                  this.simDevice.Can29Answer((Int16)MTBCan29InterruptType.Event, CmdNr, cmdSubNr, procID, 0, new Object[] { this.deviceId, position });
                  return true;
                }
                break;
              case 0x02:
                // SetPNP - StartPos
                if (CmdClass == 0x18)
                {
                  // Same as sub-command 0x01: a fresh random value, with nothing recorded.
                  UInt32 position = (UInt32)random.Next();
                  this.simDevice.Can29Answer((Int16)MTBCan29InterruptType.Event, CmdNr, cmdSubNr, procID, 0, new Object[] { this.deviceId, position });
                  return true;
                }
                break;
              case 0x1F:
                // GetPos
                if (CmdClass == 0x19)
                {
                  // Class 0x19 answers with the Error interrupt type and class 0x18 with the Event
                  // type, both carrying four zero bytes after the id.
                  Byte[] answerData = new Byte[4];
                  this.simDevice.Can29Answer((Int16)MTBCan29InterruptType.Error, CmdNr, cmdSubNr, procID, 0, new Object[] { this.deviceId, answerData });
                  return true;
                }
                else if (CmdClass == 0x18)
                {
                  Byte[] answerData = new Byte[4];
                  this.simDevice.Can29Answer((Int16)MTBCan29InterruptType.Event, CmdNr, cmdSubNr, procID, 0, new Object[] { this.deviceId, answerData });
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
    /// Left empty: the readonly device id comes from the constructor alone.
    /// </summary>
    public void InitFromXML(XmlNode node)
    {
    }

    #endregion Methods
  }
}
