/*
 * Simulates a Peltier module on a CAN29 bus by answering fixed command numbers from tables.
 * Hardware-info requests return ASCII strings. One unit-settings request echoes its byte, and a
 * parameter request stores or returns target temperatures or constants. Object-dictionary reads
 * return values encoded by MTBTool.ConvertCan29Data. The two target temperatures are the only
 * mutable state. Set requests answer with the Error interrupt type and get requests with the Event
 * type. ProcessCommand returns false for any command it does not handle.
 */
using System;
using System.Text;
using System.Xml;

using log4net;

using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
  /// <summary>
  /// Klasse enthält Kommandos die von einem Peltiermodul für den SR Mod in der MTBTool realTime.xml genutzt werden
  /// </summary>
  public class MTBRTSimDeviceSRModulePeltierCommands : IMTBSimCan29Component
  {
    #region Fields
    private MTBSimBaseCan29 m_CSBase;
    /// <summary>
    /// Both targets start at 1000 / 10 = 100 and change only through a parameter set request with
    /// id 1 or 2.
    /// </summary>
    private Int16 m_TargetTempPeltier1 = 1000 / 10;
    private Int16 m_TargetTempPeltier2 = 1000 / 10;
    #endregion Fields

    #region Constructors
    public MTBRTSimDeviceSRModulePeltierCommands(MTBSimBaseCan29 CSBase)
    {
      this.m_CSBase = CSBase;
    }
    #endregion Constructors

    #region Methods
    public virtual void LocksChanged(object locks)
    { }
    public virtual bool ProcessCommand(Int16 DestAddr, Int16 SourceAddr, Int16 CmdClass, Int16 CmdNr, Int16 cmdSubNr, Int16 procID, Byte[] dataBytes)
    {
      // The first data byte selects the parameter or unit; it stays 0 when no data is sent.
      Byte id = 0; if (dataBytes != null) { id = dataBytes[0]; }
      Int16 errorCode = 0;

      // List of Hardware Infos
      if (CmdNr == 0x02)
      {
        Byte[] ret = null;
        // Only command class 0x18 produces a reply. An unlisted sub-number leaves ret null, so the
        // method falls through and returns false.
        if (CmdClass == 0x18)
        {
          switch (cmdSubNr)
          {
            case 0x04:
              ret = Encoding.ASCII.GetBytes("STM32F103");
              break;
            case 0x05:
              ret = Encoding.ASCII.GetBytes("01.000");
              break;
            case 0x06:
              ret = Encoding.ASCII.GetBytes("11/07/2012");
              break;
            case 0x07:
              ret = Encoding.ASCII.GetBytes("01.004");
              break;
            case 0x08:
              ret = Encoding.ASCII.GetBytes("10/02/2014");
              break;
            case 0x09:
              ret = Encoding.ASCII.GetBytes("MotorControl");
              break;
            case 0x0A:
              ret = Encoding.ASCII.GetBytes("MCF RC1");
              break;
            case 0x0E:
              ret = Encoding.ASCII.GetBytes("MotorControl");
              break;
            case 0x0F:
              ret = Encoding.ASCII.GetBytes("12345678");
              break;
          }
        }
        if (ret != null)
        {
          // The string bytes are sent as the only answer value.
          m_CSBase.Can29Answer((Int16)MTBCan29InterruptType.Event, CmdNr, cmdSubNr, procID, errorCode, new Object[] { ret });
          return true;
        }
      }
      // Unit Settings
      else if (CmdNr == 0x53)
      {
        // The answer echoes the id and the second data byte without storing anything.
        if (cmdSubNr == 0x02 && CmdClass == 0x19)
        {
          m_CSBase.Can29Answer((Int16)MTBCan29InterruptType.Error, CmdNr, cmdSubNr, procID, errorCode, new Object[] { id, dataBytes[1] });
          return true;
        }
      }
      // Unit Settings
      else if (CmdNr == 0x55)
      {
        if (cmdSubNr == 0x02)
        {
          // Set Param
          if (CmdClass == 0x19)
          {
            // The value is decoded from data offset 1, right after the id byte, and echoed in the
            // answer whatever the id.
            Int16 value = MTBTool.ConvertCan29Short(dataBytes, 1);
            // Only ids 1 and 2 are stored. Any other id sets error code 9 but still gets an
            // answer.
            if (id == 1)
            {
              m_TargetTempPeltier1 = MTBTool.ConvertCan29Short(dataBytes, 1);
            }
            else if (id == 2)
            {
              m_TargetTempPeltier2 = MTBTool.ConvertCan29Short(dataBytes, 1);
            }
            else
            {
              errorCode = 9;
            }

            // The answer uses the Error interrupt type, like the other set answers in these
            // simulations.
            m_CSBase.Can29Answer((Int16)MTBCan29InterruptType.Error, CmdNr, cmdSubNr, procID, errorCode, new Object[] { id, value });
            return true;
          }
          // Get Param
          else if (CmdClass == 0x18)
          {
            // Ids 1 and 8 both return the first target and ids 2 and 9 the second, so a set
            // through id 1 shows up in both reads.
            Int16 value = 0;
            switch (id)
            {
              case 0x01:
                value = m_TargetTempPeltier1; break;
              case 0x02:
                value = m_TargetTempPeltier2; break;
              case 0x03:
                value = 830; break;
              case 0x04:
                value = 830; break;
              case 0x05:
                value = 3300; break;
              case 0x06:
                value = 3100; break;
              case 0x07:
                value = 3200; break;
              case 0x08:
                value = m_TargetTempPeltier1; break;
              case 0x09:
                value = m_TargetTempPeltier2; break;
              case 0x0A:
                value = 350; break;
              case 0x0B:
                value = 12000; break;
              case 0x0C:
                value = 12000; break;
              case 0x0E:
                value = 270; break;
              case 0x0F:
                value = 270; break;
              case 0x10:
                value = 2500; break;
              case 0x11:
                value = 2600; break;
              // Ids outside the table, including 0x0D and anything above 0x11, return value 0 with
              // error code 9.
              default:
                errorCode = 9;
                break;
            }


            // An answer is sent for every id, so this branch always returns true.
            m_CSBase.Can29Answer((Int16)MTBCan29InterruptType.Event, CmdNr, cmdSubNr, procID, errorCode, new object[] { id, value });
            return true;
          }

        }
      }
      else if (CmdNr == 0x15)
      {
        if (cmdSubNr == 0x04 && CmdClass == 0x18)
        {
          // The object index is the 16-bit value at offset 0, and the sub-index is the third data
          // byte.
          UInt16 objectIndex = MTBTool.ConvertCan29UShort(dataBytes, 0);
          Byte objectSubIndex = dataBytes[2];

          Byte[] retData = null;
          // Each table entry is a leading type byte and a value. 0x01 goes with ASCII strings,
          // 0x03 with a byte, 0x05 with a UInt16 and 0x07 with a UInt32.
          switch (objectIndex)
          {
            case 0x01:
              switch (objectSubIndex)
              {
                case 0x01:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("SV-Peltier-HS") });
                  break;
                case 0x02:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x05, (UInt16)0x01 });
                  break;
                case 0x03:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x05, (UInt16)0x01 });
                  break;
                case 0x04:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0xED });
                  break;
                case 0x05:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x00 });
                  break;
                case 0x06:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x05, (UInt16)0x00 });
                  break;
                case 0x07:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x05, (UInt16)0x01 });
                  break;
                case 0x08:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("ED_SV-Peltier_SR_V01") });
                  break;
                case 0x09:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x07, (UInt32)20140425 });
                  break;
                case 0x10:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("12345678") });
                  break;
                case 0x11:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("000000-0000-000") });
                  break;
                case 0x12:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("STM32F103") });
                  break;
                case 0x13:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x00 });
                  break;
                case 0x14:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x01 });
                  break;
                case 0x20:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x00 });
                  break;
                case 0x21:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x01 });
                  break;
                case 0x22:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x01 });
                  break;
                case 0x23:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x00 });
                  break;
                case 0x24:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x00 });
                  break;
                case 0x25:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x00 });
                  break;
                case 0x26:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x01 });
                  break;
                case 0x27:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x00 });
                  break;
                case 0x30:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x07, (UInt32)0x100 });
                  break;
                case 0x31:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x07, (UInt32)0x800 });
                  break;
                case 0x32:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x07, (UInt32)0x800 });
                  break;
                case 0x33:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x07, (UInt32)0x00 });
                  break;
                case 0x40:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("RTX51 Tiny") });
                  break;
                case 0x41:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("V2.02-SFR_Koop") });
                  break;
                case 0x42:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("") });
                  break;
                case 0x43:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("") });
                  break;
                case 0x44:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("") });
                  break;
                case 0x45:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("MCF RC1") });
                  break;
                case 0x46:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("01.000") });
                  break;
                case 0x47:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("11/07/2012") });
                  break;
                case 0x48:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("MotorControl") });
                  break;
                case 0x49:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("01.004") });
                  break;
                case 0x4A:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x01, Encoding.ASCII.GetBytes("10/02/2014") });
                  break;
                case 0x4B:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x00 });
                  break;
              }
              break;
            // Objects 0x0110 and 0x0120 mirror the 0x16 and 0x17 entries that the other components
            // register as sub-descriptors.
            case 0x0110:
              switch (objectSubIndex)
              {
                case 0x16:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x03 });
                  break;
                case 0x17:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x05, (UInt16)0x10 });
                  break;
              }
              break;
            case 0x0120:
              switch (objectSubIndex)
              {
                case 0x16:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x03, (Byte)0x03 });
                  break;
                case 0x17:
                  retData = MTBTool.ConvertCan29Data(new Object[] { (Byte)0x05, (UInt16)0x10 });
                  break;
              }
              break;
          }

          // ReadObject Dictionary
          if (retData != null)
          {
            // The answer starts with the whole request data, so the caller can match the object
            // index and sub-index.
            m_CSBase.Can29Answer((Int16)MTBCan29InterruptType.Event, CmdNr, cmdSubNr, procID, errorCode, new Object[] { dataBytes, retData });
            return true;
          }
          else
          {
            // An unknown object or sub-index still gets an Event answer, with a single 0x00 byte
            // in place of data.
            m_CSBase.Can29Answer((Int16)MTBCan29InterruptType.Event, CmdNr, cmdSubNr, procID, errorCode, new Object[] { dataBytes, (Byte)0x00 });
            return true;
          }
        }
      }

      // Reached for any command number, sub-number or class not handled above.
      return false;
    }
    public virtual void StartSimulation()
    { }
    public virtual void Dispose()
    { }
    public virtual void InitFromXML(XmlNode node)
    {
    }

    #endregion Methods
  }
}
