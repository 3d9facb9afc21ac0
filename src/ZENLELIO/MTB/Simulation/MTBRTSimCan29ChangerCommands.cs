/*
 * Simulates a changer on a CAN29 device by configuring the MTBSimCAN29Changer base. The movement
 * time is preset and the base reads its own settings first. The XML Component element whose CANId
 * matches m_CanID then supplies the position count, the motorization and an optional
 * sub-descriptor.
 */
using System;
using System.Xml;
using ZENLELIO.MTB.MicControl;
using log4net;
using System.Linq;

namespace ZENLELIO.MTB.Simulation
{
  /// <summary>
  /// Klasse enthält den Changer Befehlssatz der Can2.0 Kommunikation
  /// </summary>
  public class MTBRTSimCan29ChangerCommands : MTBSimCAN29Changer
  {
    #region Constructors
    /// <summary>
    /// The device id becomes the decimal CanID string; the remaining fixed arguments are passed
    /// unchanged to the base constructor.
    /// </summary>
    public MTBRTSimCan29ChangerCommands(MTBSimBaseCan29 simDevice, Byte deviceId)
       : base(simDevice, deviceId.ToString(), "2", 2)
    { }
    public static MTBSimCan29Descriptor CreateDefaultDescriptor()
    {
      return new MTBSimCan29Descriptor("Main", 0, 0, 0, 0, new MTBSimCan29DescriptorEntry[] { }, new MTBSimCan29Descriptor[] { });
    }
    public override void InitFromXML(XmlNode node)
    {
      // Assigned before base.InitFromXML, so the base call can read or replace it.
      this.m_TypMovementTime = 0.2;
      base.InitFromXML(node);

      // XPath number() compares numerically, so CANId '05' matches m_CanID '5', while a hex value
      // such as '0A' becomes NaN and never matches.
      XmlNode NumberOfPositions = node.ParentNode.SelectSingleNode(".//Component[number(@CANId)='" + this.m_CanID + "']//NumberOfPositions");
      if (NumberOfPositions != null)
      {
        this.m_MaxPos = System.Convert.ToInt16(NumberOfPositions.InnerText);
        // After a new position count is read, the current position restarts at the minimum.
        this.m_ActPos = this.m_MinPos;
      }
      XmlNode Motorization = node.ParentNode.SelectSingleNode(".//Component[number(@CANId)='" + this.m_CanID + "']//Motorization");
      if (Motorization != null)
      {
        this.m_Motorization = Motorization.InnerText;
      }
      // The same Component element supplies a hex DescriptorId, registered as in the servo and ADC
      // components.
      XmlNode descriptorNode = node.ParentNode.SelectSingleNode(".//Component[number(@CANId)='" + this.m_CanID + "']");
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
    #endregion Constructors
  }
}
