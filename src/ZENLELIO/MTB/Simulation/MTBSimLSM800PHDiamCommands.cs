/*
 * Simulates a device on a 29-bit CAN bus by answering the commands passed to ProcessCommand, and
 * sends every reply through the base object given to the constructor. Each call is matched on
 * command number, subcommand and class. A match builds a reply, sends it with m_CSBase.Can29Answer
 * and returns true; a command that matches nothing returns false. There are three groups: a
 * device-information table of fixed values, commands 80 and 81 whose wheel position and monitor
 * bytes for submodule 0x02 are kept in fields between calls, and a fixed per-submodule value for
 * command 0x56 subcommand 0x20. The lifecycle methods are empty, so all state comes from the field
 * initializers, the constructor and later set requests.
 */
using System;
using System.Text;
using System.Xml;
using ZENLELIO.MTB.Simulation;
using ZENLELIO.MTB.MicControl;


namespace ZENLELIO.MTB.Simulation
{
      /// <summary>
      /// Holds the base simulator used for replies, plus the state that set requests to commands 80
      /// and 81 change; a new instance starts with wheel position 1 and five zeroed monitor bytes.
      /// </summary>
      public class MTBSimLSM800PHDiamCommands : IMTBSimCan29Component
    {
        //******************************************************************
        //field declaration

        private MTBSimBaseCan29 m_CSBase;
        private byte[] MonitorStateDA_1 = new byte[5];
	    /// <summary>
	    /// These five bytes are returned by subcommand 0x1F reads for submodule 0x02. They start
	    /// all zero, and a set replaces the whole array with the incoming data array.
	    /// </summary>
	    private byte[] MonitorStateDA_2 = new byte[5];
        /// <summary>
        /// Index 1 holds the wheel position read and written for submodule 0x02. The constructor
        /// sets indexes 0 and 1 to 1, and index 2 keeps its default of 0.
        /// </summary>
        private Int16[] PosServoWheelDA = new Int16[3];

        //******************************************************************
        //Interface declaration			

        public MTBSimLSM800PHDiamCommands(MTBSimBaseCan29 CSBase)
        {
            // Every reply is sent through this object, so it must be non-null before
            // ProcessCommand answers anything.
            m_CSBase = CSBase;
            // A wheel-position read made before any set therefore answers 1.
            PosServoWheelDA[0] = 1;
            PosServoWheelDA[1] = 1;
        }

        #region IMTBSimCan29Component Members

        public virtual void LocksChanged(object locks)
        {
        }

        #endregion

        #region IMTBSimComponent Members

        public virtual void Dispose()
        {

        }

        /// <summary>
        /// No XML settings are read, so a configured simulation starts from the same state as a
        /// freshly constructed one.
        /// </summary>
        public virtual void InitFromXML(XmlNode node)
        {
        }

        public virtual void StartSimulation()
        {
        }

        #endregion

        #region IMTBSimCan29Component Members


              /// <summary>
              /// Checks the groups in a fixed order. It returns true once a reply is sent, or when
              /// a class 0x1B request is accepted without a reply. Any request with no matching
              /// branch returns false and sends nothing, and so does any submodule 0x01 request to
              /// commands 80 or 81. dataBytes[0] is read as the submodule byte before any group is
              /// chosen.
              /// </summary>
              public virtual  bool ProcessCommand(Int16 DestAddr, Int16 SourceAddr, Int16 CmdClass, Int16 CmdNr, Int16 cmdSubNr, Int16 procID, byte[] dataBytes)
                {



                {
                    byte subModule = 0;
                    // With null data the submodule stays 0, which is none of the values 0x01,
                    // 0x02, 0x03 or 0x80 tested below.
                    if (dataBytes != null)
                    {
                        //byte is used here as it is used by Zenlelio DLL as well. If the simulation should work with both interfaces 
                        //(DLL and CAN) it must be type byte here, too.
                        subModule = dataBytes[0];
                    }
                    // This error code goes out with every reply. It stays 0 unless a command 80/81
                    // request names a submodule other than 0x02, which sets it to 0x09.
                    Int16 err = 0;

                    //Status
                    //The CAN-29bit status command is not supported by the ZbObjCS-Lib, so no answer is sent when simulated.

                    //DeviceInformation
                    if (CmdNr == 0x15 && cmdSubNr == 0x04 && CmdClass == 0x18)
                    {
                        // Bytes 0 and 1 pick the information group and byte 2 the entry within it,
                        // so this branch reads three data bytes. Byte 0 is also in subModule, but
                        // that value is not used here.
                        UInt16 item = MTBTool.ConvertCan29UShort(dataBytes, 0);
                        byte idx = dataBytes[2];
                        // The answer stays null when the group or entry is not listed below, which
                        // selects the fallback reply after the switch.
                        byte[] answer = null;
                        // Every entry answers a fixed value. In this table the first argument of
                        // ConvertCan29Data goes with the value's type: 1 with ASCII text, 3 with a
                        // byte, 5 with a ushort and 7 with a uint.
                        switch (item)
                        {
                            case 0x0001:
                                switch (idx)
                                {
                                    case 0x01:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("LSM 800-PinholeDiameter"));
                                        break;
                                    case 0x02:
                                        answer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
                                        break;
                                    case 0x03:
                                        answer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
                                        break;
                                    case 0x04:
                                        // MTBSimLSM800SRCommands answers 0xDB for this same entry,
                                        // so a host reading it sees a different byte for the two
                                        // simulated devices.
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)0xDA);
                                        break;
                                    case 0x05:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
                                        break;
                                    case 0x06:
                                        answer = MTBTool.ConvertCan29Data((byte)5, (ushort)0);
                                        break;
                                    case 0x07:
                                        answer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
                                        break;
                                    case 0x08:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("DA_LSM 800_Pinhole_o-EF1_V01"));
                                        break;
                                    case 0x09:
                                        answer = MTBTool.ConvertCan29Data((byte)7, 20140425u);
                                        break;
                                    case 0x10:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("12345678"));
                                        break;
                                    case 0x11:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("000000-0000-000"));
                                        break;
                                    case 0x12:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("STM32F103"));
                                        break;
                                    case 0x13:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
                                        break;
                                    case 0x14:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
                                        break;
                                    case 0x20:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
                                        break;
                                    case 0x21:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
                                        break;
                                    case 0x22:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
                                        break;
                                    case 0x23:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
                                        break;
                                    case 0x24:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
                                        break;
                                    case 0x25:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
                                        break;
                                    case 0x26:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
                                        break;
                                    case 0x27:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
                                        break;
                                    case 0x30:
                                        answer = MTBTool.ConvertCan29Data((byte)7, 256u);
                                        break;
                                    case 0x31:
                                        answer = MTBTool.ConvertCan29Data((byte)7, 2048u);
                                        break;
                                    case 0x32:
                                        answer = MTBTool.ConvertCan29Data((byte)7, 2048u);
                                        break;
                                    case 0x33:
                                        answer = MTBTool.ConvertCan29Data((byte)7, 0u);
                                        break;
                                    case 0x40:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("RTX51 Tiny"));
                                        break;
                                    case 0x41:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("V2.02-SFR_Koop"));
                                        break;
                                    case 0x42:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes(""));
                                        break;
                                    case 0x43:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes(""));
                                        break;
                                    case 0x44:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes(""));
                                        break;
                                    case 0x45:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("MCF RC1"));
                                        break;
                                    case 0x46:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("01.000"));
                                        break;
                                    case 0x47:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("11/07/2012"));
                                        break;
                                    case 0x48:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("MotorControl"));
                                        break;
                                    case 0x49:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("01.004"));
                                        break;
                                    case 0x4A:
										answer = MTBTool.ConvertCan29Data((byte)1, System.Text.ASCIIEncoding.ASCII.GetBytes("10/02/2014"));
                                        break;
                                    case 0x4B:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
                                        break;
                                }
                                break;
                            // Groups 0x0110 and 0x0120 answer identically: entry 0x16 gives byte
                            // 3, entry 0x17 gives ushort 16, and any other entry falls back to the
                            // single byte 0.
                            case 0x0110:
                                switch (idx)
                                {
                                    case 0x16:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)3);
                                        break;
                                    case 0x17:
                                        answer = MTBTool.ConvertCan29Data((byte)5, (ushort)16);
                                        break;
                                }
                                break;
                            case 0x0120:
                                switch (idx)
                                {
                                    case 0x16:
                                        answer = MTBTool.ConvertCan29Data((byte)3, (byte)3);
                                        break;
                                    case 0x17:
                                        answer = MTBTool.ConvertCan29Data((byte)5, (ushort)16);
                                        break;
                                }
                                break;
                        }
                        // An unknown group or entry is still answered, with the single byte 0 in
                        // place of a value. The request data is passed to Can29Answer in both
                        // cases.
                        if (answer != null)
                            m_CSBase.Can29Answer(0x08, CmdNr, cmdSubNr, procID, err, dataBytes, answer);
                        else
                            m_CSBase.Can29Answer(0x08, CmdNr, cmdSubNr, procID, err, dataBytes, (byte)0);
                        return true;
                    }



                    //******************************************************************************
                    //************************************************************************** PINHOLE

                    //********************** DEZENTRIERUNG
				
                    if (((CmdNr == 80) || (CmdNr == 81)))
                    {

                        //uniwheel 1
                            if (subModule == 0x01)
                            {
                                // A submodule 0x01 request gets no reply and reports itself
                                // unhandled, whatever its subcommand or class.
                                return false;                //ignore this
                            }
                      // Subcommands 0x03, 0x04, 0x06 and 0x07, and any class a case does not
                      // handle, leave this switch. CmdNr is 80 or 81 here, while the next check
                      // needs 0x56 (86), so the method then returns false.
                      switch (cmdSubNr)
                            {
                                    //GET_PINHOLE_PARFOCAL
                                case 0x03:
                                    break;

                                case 0x04:
                                    break;

                                case 0x06:
                                    break;

                                case 0x07:
                                    break;

                                //GET_PINHOLE_UNIWHEEL
                                case 0x00:
                                    // Throughout this switch, class 0x19 requests are answered
                                    // with code 0x09 and class 0x18 requests with code 0x08.
                                    if (CmdClass == 0x19)
                                    {
                                        // The position answered here is always 1 and is not
                                        // stored, whatever the data holds.
                                        Int16 pos = 1;
                                        m_CSBase.Can29Answer(0x09, CmdNr, cmdSubNr, procID, err, subModule, pos);
                                        return true;
                                    }
                                    else if (CmdClass == 0x1B)
                                    {
                                        // A class 0x1B request is accepted and reported handled,
                                        // but no reply is sent.
                                        return true;
                                    }

                                    else
                                        break;

                                //GET_PINHOLE_VERSION
                                case 0x01:
                                    {
                                        if (CmdClass == 0x18)
                                        {
                                            // The same version value is answered for every
                                            // submodule except 0x01, with err 0.
                                            UInt16 answer = 0xB25;
                                            m_CSBase.Can29Answer(0x08, CmdNr, cmdSubNr, procID, err, subModule, answer);
                                            return true;

                                        }
                                        else
                                            break;

                                    }

                                //GET_PINHOLE_WHEEL
                                case 0x02:
                                    {
                                        Int16 pos;
                                        if (CmdClass == 0x19)
                                        {
                                            // The position is read starting at data byte 1, after
                                            // the submodule byte. For submodule 0x02 it is kept in
                                            // PosServoWheelDA[1] for later reads.
                                            pos = MTBTool.ConvertCan29Short(dataBytes, 1);
                                            if (subModule == 0x02)
                                                PosServoWheelDA[0x01] = pos;

                                            else
                                                err = 0x09;
                                            // For other submodules the reply carries err 0x09, but
                                            // it still echoes the requested position, which was
                                            // not stored.
                                            m_CSBase.Can29Answer(0x09, CmdNr, cmdSubNr, procID, err, subModule, pos);
                                            return true;
                                        }
                                        else if (CmdClass == 0x18)
                                        {
                                            // For example, submodule 0x02 answers 1 before any set
                                            // and 5 after a set to 5. Other submodules answer 0
                                            // with err 0x09.
                                            pos = 0x0000;
                                            if (subModule == 0x02)
                                                pos = PosServoWheelDA[0x01];

                                            else
                                                err = 0x09;
                                            m_CSBase.Can29Answer(0x08, CmdNr, cmdSubNr, procID, err, subModule, pos);
                                            return true;
                                        }
                                        else
                                            break;

                                    }

                                case 0x05:
                                    {
                                        if (CmdClass == 0x19)
                                        {
                                            // Class 0x19 here answers the stored position without
                                            // reading or changing it, so any data after the
                                            // submodule byte is ignored.
                                            Int16 answer = 0x0000;
                                            if (subModule == 0x02)
                                                answer = PosServoWheelDA[0x01];
                                            else
                                                err = 0x09;
                                            m_CSBase.Can29Answer(0x09, CmdNr, cmdSubNr, procID, err, subModule, answer);
                                            return true;
                                        }
                                        else if (CmdClass == 0x1B)
                                        {
                                            return true;
                                        }
                                        else
                                            break;

                                    }

                                case 0x08:
                                    {
                                        // This subcommand answers only class 0x18; other classes
                                        // fall out of the switch and return false.
                                        if (CmdClass == 0x18)
                                        {
                                            UInt16 answer = 0x0000;
                                            // Submodule 0x02 answers the fixed value 8, and the
                                            // other submodules answer 0 with err 0x09.
                                            if (subModule == 0x02)
                                                answer = 0x0008;
                                            else
                                                err = 0x09;
                                            m_CSBase.Can29Answer(0x08, CmdNr, cmdSubNr, procID, err, subModule, answer);
                                            return true;
                                        }
                                        else
                                            break;

                                    }

                                case 0x1F:
                                    {
                                        if (CmdClass == 0x18)
                                        {
                                            //uniwheel 2
                                            byte[] answer = new byte[4];

                                            // Submodule 0x02 answers the stored monitor bytes.
                                            // Other submodules get four zero bytes and err 0x09.
                                            if (subModule == 0x02)
                                                answer = MonitorStateDA_2;
                                            else
                                                err = 0x09;
                                            m_CSBase.Can29Answer(0x08, CmdNr, cmdSubNr, procID, err, subModule, answer);
                                            return true;
                                        }
                                        //set pinhole monitor state
                                        else if (CmdClass == 0x19)
                                        {
                                            //uniwheel 2
                                            if (subModule == 0x02)
                                                MonitorStateDA_2 = dataBytes;
                                            else
                                                err = 0x09;
                                            // The incoming array itself is stored, submodule byte
                                            // included, not a copy. A later read therefore returns
                                            // exactly the data of the last set, whatever its
                                            // length. The reply echoes the data even when err is
                                            // 0x09.
                                            m_CSBase.Can29Answer(0x09, CmdNr, cmdSubNr, procID, err, subModule, dataBytes);
                                            return true;
                                        }
                                        else
                                            break;
                                    }


                            }
                    }
                    //THIS IS THE PINHOLE DIAMETER MOTOR (NOT THE WHEELS)
                    if ((CmdNr == 0x56) && (cmdSubNr == 0x20) && (CmdClass == 0x18))
                    {
                        // Submodules with no case here, anything but 0x01, 0x02, 0x03 and 0x80,
                        // answer 0. err stays 0 in every case; for example, submodule 0x03 answers
                        // 5000.
                        Int16 monupper = 0x0000;
                        switch (subModule)
                        {
                            //NoPH
                            case 0x01:
                                monupper = 24000;
                                break;
                            //1AU

                            case 0x02:
                                monupper = 3300;
                                break;
                            //Large

                            case 0x03:
                                monupper = 5000;
                                break;
                            //NoPH detectable

                            case 0x80:
                                monupper = 3700;
                                break;

                        }
                        m_CSBase.Can29Answer(0x08, CmdNr, cmdSubNr, procID, err, subModule, monupper);
                        return true;

                    }

                }

                // Reached by every request no branch answered, including the command 80/81
                // subcommands that only break.
                return false;
            }




        #endregion
    }
}
