/*
 * Simulates a relay on a CAN29 device that keeps one position byte. In ProcessCommand, class 0x19
 * of sub-command 0x02 under command 0x53 stores the position and class 0x18 returns it. The device
 * id comes from a constructor and may be replaced in InitFromXML. InitFromXML also registers a
 * sub-descriptor.
 */
using System;
using System.Xml;
using System.Linq;
using log4net;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
  public class MTBRTSimRelaisCommands : IMTBSimCan29Component
  {
    #region Fields

    readonly MTBSimBaseCan29 simDevice;
    Byte deviceId;
    /// <summary>
    /// Starts at 1 and accepts any byte value, since no range check is made.
    /// </summary>
    private Byte position = 1;

    #endregion Fields

    #region Constructors

    public MTBRTSimRelaisCommands(MTBSimBaseCan29 simDevice, Byte deviceId)
    {
      this.simDevice = simDevice;
      this.deviceId = deviceId;
    }

    public MTBRTSimRelaisCommands(MTBSimBaseCan29 CSBase, String CanID, String Motorization, Int16 MaxPos)
    {
      this.simDevice = CSBase;
      // CanID is parsed as decimal, unlike InitFromXML, which reads hex: "10" gives 10 here and 16
      // there. Motorization and MaxPos are not used.
      this.deviceId = Byte.Parse(CanID);
    }

    public MTBRTSimRelaisCommands(MTBSimBaseCan29 simDevice)
    {
      // Leaves the device id at 0 until InitFromXML sets it from a CANId attribute.
      this.simDevice = simDevice;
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
      if (dataBytes != null && dataBytes.Length != 0 && this.deviceId == dataBytes[0])
      {
        switch (CmdNr)
        {
          case 0x53:
            switch (cmdSubNr)
            {
              // SetPos
              case 0x02:
                if (CmdClass == 0x19)
                {
                  // The second data byte is taken as the new position and echoed with the Error
                  // interrupt type.
                  Byte newPos = dataBytes[1];
                  this.position = newPos;
                  this.simDevice.Can29Answer((Int16)MTBCan29InterruptType.Error, CmdNr, cmdSubNr, procID, 0, new Object[] { this.deviceId, newPos });
                  return true;
                }
                else if (CmdClass == 0x18)
                {
                  // Returns the last stored position, or 1 if none has been set.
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

    public void InitFromXML(XmlNode node)
    {
      var wNode = node;
      if (node.ParentNode.Name != "Device")
      {
        // When the parent is not a Device element, the parent supplies the settings and its hex
        // CANId replaces the id.
        wNode = node.ParentNode;
        this.deviceId = Byte.Parse(node.ParentNode.Attributes["CANId"].InnerText, System.Globalization.NumberStyles.AllowHexSpecifier);
      }
      else
      {
        // Otherwise the first descendant of any kind whose CANId equals the id as two uppercase
        // hex digits is used; for example, id 5 searches for '05'.
        wNode = node.ParentNode.SelectSingleNode(".//node()[@CANId='" + this.deviceId.ToString("X2") + "']");
      }

      if (wNode.Attributes["DescriptorId"] != null)
      {
        // The hex DescriptorId is registered as a 'dev' plus decimal-id sub-descriptor, but only
        // if a MTBSimCan29DescriptorCommands component exists.
        var subDescriptorId = UInt16.Parse(wNode.Attributes["DescriptorId"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
        var commands = simDevice.Components.ToArray().FirstOrDefault(x => x is MTBSimCan29DescriptorCommands) as MTBSimCan29DescriptorCommands;
        if (commands != null)
          commands.Descriptor.SubDescriptors.Add(
            subDescriptorId,
            new MTBSimCan29Descriptor(
              "dev" + this.deviceId.ToString(),
              subDescriptorId,
              0x0,
              0x0, 0,
              new MTBSimCan29DescriptorEntry[] { new MTBSimCan29DescriptorEntry(0x16, MTBSimCan29DescriptorEntryDataFormat.Byte, 0x03),
                new MTBSimCan29DescriptorEntry(0x17, MTBSimCan29DescriptorEntryDataFormat.UShort, 0x10) },
              new MTBSimCan29Descriptor[] { }));
      }
    }

    #endregion Methods
  }
}
