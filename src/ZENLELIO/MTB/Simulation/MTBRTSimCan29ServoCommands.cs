/*
 * Simulates a servo on a CAN29 device by configuring the MTBSimCAN29Servo base. The constructors
 * fill in the CanID, the motorization and the position limits. InitFromXML presets a very short
 * movement time and lets the base read its settings. It then overrides the limits from the
 * matching Component's ADRange and registers a sub-descriptor when that Component has a
 * DescriptorId.
 */
using System;
using System.Xml;
using ZENLELIO.MTB.MicControl;
using log4net;
using System.Linq;

namespace ZENLELIO.MTB.Simulation
{
  /// <summary>
  /// Klasse enthält den Servo Befehlssatz der Can2.0 Kommunikation
  /// </summary>
  public class MTBRTSimCan29ServoCommands : MTBSimCAN29Servo
  {
    #region Constructors
    /// <summary>
    /// Defaults to positions 1 to 100, motorization "2" and zero deviations, with the id as a
    /// decimal string.
    /// </summary>
    public MTBRTSimCan29ServoCommands(MTBSimBaseCan29 simDevice, Byte deviceId)
      : base(simDevice, deviceId.ToString(), "2", 1, 100, 0, 0)
    { }
    /// <summary>
    /// Same defaults as above, but with a caller-supplied position range.
    /// </summary>
    public MTBRTSimCan29ServoCommands(MTBSimBaseCan29 simDevice, Byte deviceId, Int16 minPosition, Int16 maxPosition)
      : base(simDevice, deviceId.ToString(), "2", minPosition, maxPosition, 0, 0)
    { }

    public MTBRTSimCan29ServoCommands(MTBSimBaseCan29 simDevice, String CanID,
                                                                 String Motorization,
                                                                 Int16 MinPos,
                                                                 Int16 MaxPos,
                                                                 Int16 TypicalDeviation,
                                                                 Int16 MaxDeviation)
    : base(simDevice, CanID, Motorization, MinPos, MaxPos, TypicalDeviation, MaxDeviation)
    { }
    public static MTBSimCan29Descriptor CreateServoDefaultDescriptor()
    {
      return new MTBSimCan29Descriptor("Main", 0, 0, 0, 0, new MTBSimCan29DescriptorEntry[] { }, new MTBSimCan29Descriptor[] { });
    }
    #endregion Constructors

    #region Methods
    public override void InitFromXML(XmlNode node)
    {
      // Set before base.InitFromXML, so the base call can read or replace it.
      this.m_TypMovementTime = 0.001;
      base.InitFromXML(node);

      // The Component is matched with XPath number(), so leading zeros in CANId still match the
      // decimal m_CanID.
      XmlNode ADRange = node.ParentNode.SelectSingleNode(".//Component[number(@CANId)='" + this.m_CanID + "']//ADRange");
      if (ADRange != null)
      {
        this.m_MinPos = System.Convert.ToInt16(ADRange.Attributes["Min"].Value);
        this.m_MaxPos = System.Convert.ToInt16(ADRange.Attributes["Max"].Value);
        // The current position is reset so that it lies inside the new range.
        this.m_ActPos = this.m_MinPos;
      }

      XmlNode descriptorNode = node.ParentNode.SelectSingleNode(".//Component[number(@CANId)='" + this.m_CanID + "']");
      // The sub-descriptor has the entries 0x16 (Byte, 0x03) and 0x17 (UShort, 0x10), which the
      // Peltier simulation also reports for objects 0x0110 and 0x0120.
      if (descriptorNode != null && descriptorNode.Attributes["DescriptorId"] != null)
      {
        var subDescriptorId = UInt16.Parse(descriptorNode.Attributes["DescriptorId"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
        var commands = m_CSBase.Components.ToArray().FirstOrDefault(x => x is MTBSimCan29DescriptorCommands) as MTBSimCan29DescriptorCommands;
        if (commands != null)
          commands.Descriptor.SubDescriptors.Add(
            subDescriptorId,
            new MTBSimCan29Descriptor(
              "dev" + this.m_CanID,
              subDescriptorId,
              0x0,
              0x0,
              0,
              new MTBSimCan29DescriptorEntry[] { new MTBSimCan29DescriptorEntry(0x16, MTBSimCan29DescriptorEntryDataFormat.Byte, 0x03),
                new MTBSimCan29DescriptorEntry(0x17, MTBSimCan29DescriptorEntryDataFormat.UShort, 0x10) },
              new MTBSimCan29Descriptor[] { }));
      }
    }
    #endregion Methods
  }
}
