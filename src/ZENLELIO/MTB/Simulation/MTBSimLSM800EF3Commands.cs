/*
 * Simulates one device's CAN29 command handling, answering on the D9 channel-mode commands.
 * ProcessCommand takes each decoded command, sends any reply through the MTBSimBaseCan29 instance
 * passed to the constructor, and reports whether the command was handled. Identify requests are
 * answered from fixed tables selected by identifier and sub-identifier. The channel-mode commands
 * keep per-instance state for axis 2, a stored position and a monitoring byte array. A status read
 * returns constants per axis. The other interface members are empty, so no initialization order is
 * required.
 */
using System;
using System.Text;
using ZENLELIO.MTB;
using ZENLELIO.MTB.Simulation;
using ZENLELIO.MTB.MicControl;
using MTBCAN.net;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Has no background work; its fields change only while ProcessCommand handles a command.
    /// </summary>
    public class MTBSimLSM800EF3Commands : IMTBSimCan29Component
    {
        /// <summary>
        /// Reply code used with Can29Answer for read replies (CMD_ACK requests), identify answers
        /// included.
        /// </summary>
        private const short AnswerGet = 8;
        /// <summary>
        /// Reply code used with Can29Answer for write replies (CMD_SETGET requests).
        /// </summary>
        private const short AnswerSet = 9;

        /// <summary>
        /// Sends every reply; assigned once in the constructor.
        /// </summary>
        private MTBSimBaseCan29 m_CSBase;
        /// <summary>
        /// Sets the starting positions, so an axis-2 position read before any write returns 1
        /// rather than 0.
        /// </summary>
        public MTBSimLSM800EF3Commands(MTBSimBaseCan29 CSBase)
        {
            m_CSBase = CSBase;
            PosServoWheelD9[0] = 1;
            PosServoWheelD9[1] = 1;
        }

        /// <summary>
        /// Only index 1 is used, holding the position of axis 2.
        /// </summary>
        private Int16[] PosServoWheelD9 = new Int16[3];
        private Byte[] MonitorStateD9_1 = new Byte[5];
        /// <summary>
        /// Monitoring bytes of axis 2, five zeros at first; a write swaps in the received array
        /// itself, whose first byte is the axis number.
        /// </summary>
        private Byte[] MonitorStateD9_2 = new Byte[5];

        #region IMTBSimCan29Component Member

        /// <summary>
        /// Lock changes have no effect on any answer below.
        /// </summary>
        public virtual void LocksChanged(object locks)
        {
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Takes no configuration from XML; answers come from code constants and the fields above.
        /// </summary>
        public virtual void InitFromXML(XmlNode node)
        { }

        /// <summary>
        /// Nothing to start, since each reply is sent synchronously from ProcessCommand.
        /// </summary>
        public virtual void StartSimulation()
        {}

        /// <summary>
        /// Matches on CmdNr, then on sub-number and command class, and never looks at the
        /// addresses. It returns true after sending a reply, or after absorbing an error-class
        /// message for power status or sub-number 5. Anything unmatched returns false.
        /// </summary>
        public virtual bool ProcessCommand(short DestAddr, short SourceAddr,
            short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes)
        {
            Byte Axis = 0;
            // Byte 0 of the payload is the axis for channel-mode and status commands; a null
            // payload leaves axis 0, which hits no axis-specific case.
            if (dataBytes != null) Axis = dataBytes[0];
            // Reply error code; an axis check below may set it to ERR_CODE_INVALID_VALUE,
            // otherwise it stays 0.
            Int16 Err = 0;
            if (CmdNr == (short)MTBCAN29.MCF_IDENTIFY)//get id infos
            {
                // Only get-info reads are answered; other identify sub-numbers or classes reach
                // the final return false.
                if ((cmdSubNr == (short)MTBCAN29.IDENTIFY_GET_INFO) && (CmdClass == (short)MTBCAN29.CMD_ACK))
                {
                    // Bytes 0 and 1 give the 16-bit identifier of the requested item and byte 2
                    // its sub-identifier.
                    UInt16 Id = MTBTool.ConvertCan29UShort(dataBytes, 0);
                    Byte IdSub = dataBytes[2];
                    // Remains null for any identifier or sub-identifier not covered, which leads
                    // to the dummy answer below.
                    byte[] retvalue=null;
                    // Every entry returns a constant packed with a data-type code by
                    // ConvertCan29Data, independent of any field, so the same request always gets
                    // the same bytes.
                    switch (Id)
                    {
                        case (ushort)MTBCAN29.IDENT_MODULE:
                            switch (IdSub)
                            {
                                case (Byte)MTBCAN29.DEV_INFO_NAME:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("LSM 800-NTF2"));//string typ 
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_ADDR_TYPE:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)5, (UInt16)1);//ui_16 typ 
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_FW_TYPE:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)5, (UInt16)1);//ui_16 typ 
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_SW_TYPE:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)217);//ui_8 typ 
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_SUBDEVICE_COUNT:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)0);//uint8  
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_PROT_SUPP:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)5, (UInt16)0);//uint16  
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_NRCHANNELS:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)5, (UInt16)1);//uint16  
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_SW_VERSION_INT:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("D9_LSM 800-SBS2-SP_EF3_V01"));//string typ 
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_BUILT:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_32, (UInt32)20140425);//uint32
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_SERIAL:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("12345678"));//string typ 
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_VALUES:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("000000-0000-000"));//string typ 
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_BOARD_TYPE:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("STM32F103"));//string typ 
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_RUN_LEVEL:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)0);//ui_8 typ 
                                    break;
                                case (Byte)MTBCAN29.DEV_INFO_HAS_DEBUG:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)1);//uint8
                                    break;
                                // These numbered sub-identifiers have no named constants; each
                                // yields the constant and data-type code written on its line.
                                case 32:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)0);//uint8
                                    break;
                                case 33:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)1);//uint8
                                    break;
                                case 34:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)1);//uint8
                                    break;
                                case 35:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)0);//uint8
                                    break;
                                case 36:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)0);//uint8
                                    break;
                                case 37:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)0);//uint8
                                    break;
                                case 38:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)1);//uint8
                                    break;
                                case 39:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)0);//uint8
                                    break;
                                case 48:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_32, (UInt32)256);//uint32
                                    break;
                                case 49:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_32, (UInt32)2048);//uint32
                                    break;
                                case 50:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_32, (UInt32)2048);//uint32
                                    break;
                                case 51:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_32, (UInt32)0);//uint32
                                    break;
                                case 64:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("RTX51 Tiny"));//string typ 
                                    break;
                                case 65:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("V2.02-SFR_Koop"));//string typ 
                                    break;
                                case 66:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes(""));//string typ 
                                    break;
                                case 67:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes(""));//string typ 
                                    break;
                                case 68:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes(""));//string typ  
                                    break;
                                case 69:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("MCF RC1"));//string typ 
                                    break;
                                case 70:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("01.000"));//string typ 
                                    break;
                                case 71:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("11/07/2012"));//string typ 
                                    break;
                                case 72:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("MotorControl"));//string typ 
                                    break;
                                case 73:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("01.004"));//string typ 
                                    break;
                                case 74:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_STR, System.Text.Encoding.ASCII.GetBytes("10/02/2014"));//string typ 
                                    break;
                                case 75:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)0);//uint8
                                    break;
                            }
                            break;
                        // Identifiers 0x110 and 0x120 answer identically: sub-identifier 22 yields
                        // the byte 3, 23 yields the UInt16 value 16, and anything else gets the
                        // dummy answer.
                        case 0x110:
                            switch (IdSub)
                            {
                                case 22:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)3);//uint8  
                                    break;
                                case 23:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)5, (UInt16)16);//uint16  
                                    break;
                            }
                            break;
                        case 0x120:
                            switch (IdSub)
                            {
                                case 22:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)MTBCAN29.DATA_TYPE_UI_8, (byte)3);//uint8  
                                    break;
                                case 23:
                                    retvalue = MTBTool.ConvertCan29Data((Byte)5, (UInt16)16);//uint16  
                                    break;
                            }
                            break;
                    }
                    // The request bytes go to Can29Answer together with the packed value; the
                    // error code on this path is always 0.
                    if (retvalue != null)
                    {
                        //Answer identify request
                        m_CSBase.Can29Answer(AnswerGet, CmdNr, cmdSubNr, procID, Err, dataBytes, retvalue);
                        return true;
                    }
                    else
                    {
                        //both can have dummy value
                        m_CSBase.Can29Answer(AnswerGet, CmdNr, cmdSubNr, procID, Err, dataBytes, (byte)0);
                        return true;
                    }
                }
            }
            else if ((CmdNr == (short)MTBCAN29.D9_OBJON_COMP_SET_CHMODE) || (CmdNr == (short)MTBCAN29.D9_OBJON_COMP_SET_CHMODE_RET))
            {
                // Every channel-mode command for axis 1 returns false before the sub-number is
                // checked; other axes besides 2 are answered below, mostly with an error.
                if (Axis == 1)
                {
                    return false;
                }
                // Sub-numbers 3, 4, 6, 7 and unlisted ones leave the switch and end at return
                // false.
                switch (cmdSubNr)
                {
                    case 3:
                    case 4:
                    case 6:
                    case 7:
                        //not implemented
                        break;
                    case (short)MTBCAN29.OBJ_ON_RECORD_POWER_STATUS:
                        // Any axis except 1 gets switched on (1) as the answer to a power-status
                        // write, with no error and no state change. An error-class message gets no
                        // reply but still returns true.
                        if (CmdClass == (short)MTBCAN29.CMD_SETGET)
                        {
                            Int16 SwitchedOn = 1;
                            m_CSBase.Can29Answer(AnswerSet, CmdNr, cmdSubNr, procID, Err, Axis, SwitchedOn);
                            return true;
                        }
                        else if (CmdClass == (short)MTBCAN29.CMD_ERR)
                        {
                            //others are not allowed to start a axis
                            return true;
                        }
                        break;
                    case (short)MTBCAN29.OBJ_ON_RECORD_CAN_BAUD_POS:
                        if (CmdClass == (short)MTBCAN29.CMD_ACK)
                        {
                            // Combines high byte 0x0B and low byte 0x25: 0x0B00 + 0x25 = 0x0B25,
                            // which is 2853, sent with no error for every axis except 1.
                            UInt16 Baud = 0x25 + (0x0B << 8);
                            m_CSBase.Can29Answer(AnswerGet, CmdNr, cmdSubNr, procID, Err, Axis, Baud);
                            return true;
                        }
                        break;
                    case (short)MTBCAN29.OBJ_ON_RECORD_POS:
                        if (CmdClass == (short)MTBCAN29.CMD_SETGET)
                        {
                            // The signed 16-bit position starts at byte 1, following the axis
                            // byte.
                            Int16 D9Pos = MTBTool.ConvertCan29Short(dataBytes, 1);
                            // Only axis 2 keeps the value. Writing 300 for axis 2 stores 300 in
                            // PosServoWheelD9[1] and echoes 300 with error 0. Writing it for axis
                            // 0 stores nothing and echoes 300 with ERR_CODE_INVALID_VALUE.
                            if (Axis == 2)
                                PosServoWheelD9[1] = D9Pos;
                            else
                                Err = (short)MTBCAN29.ERR_CODE_INVALID_VALUE;
                            m_CSBase.Can29Answer(AnswerSet, CmdNr, cmdSubNr, procID, Err, Axis, D9Pos);
                            return true;
                        }
                        else if (CmdClass == (short)MTBCAN29.CMD_ACK)
                        {
                            // A read reports the stored axis-2 position, which is 1 before any
                            // write; other axes receive 0 plus the error.
                            Int16 D9Pos = 0;
                            if (Axis == 2)
                                D9Pos = PosServoWheelD9[1];
                            else
                                Err = (short)MTBCAN29.ERR_CODE_INVALID_VALUE;
                            m_CSBase.Can29Answer(AnswerGet, CmdNr, cmdSubNr, procID, Err, Axis, D9Pos);
                            return true;
                        }
                        break;
                    // Sub-number 5 ignores the written payload and answers with the current axis-2
                    // position, leaving the stored value as it was.
                    case 5:
                        if (CmdClass == (short)MTBCAN29.CMD_SETGET)
                        {
                            //others are not allowed to set a axis
                            Int16 D9Pos = 0;
                            if (Axis == 2)
                                D9Pos = PosServoWheelD9[1];
                            else
                                Err = (short)MTBCAN29.ERR_CODE_INVALID_VALUE;
                            m_CSBase.Can29Answer(AnswerSet, CmdNr, cmdSubNr, procID, Err, Axis, D9Pos);
                            return true;
                        }
                        else if (CmdClass == (short)MTBCAN29.CMD_ERR)
                        {
                            // An error-class message here gets no reply but counts as handled.
                            return true;
                        }
                        break;
                    case (short)MTBCAN29.OBJ_ON_RECORD_POS_NR_REACHED:
                        if (CmdClass == (short)MTBCAN29.CMD_ACK)
                        {
                            // Axis 2 always reports 8, regardless of the stored position; other
                            // axes report 0 with an error.
                            UInt16 NrReached = 0;
                            if (Axis == 2)
                                NrReached = 8;//posno ios 1 bit -> 2^3 = 8
                            else
                                Err = (short)MTBCAN29.ERR_CODE_INVALID_VALUE;
                            m_CSBase.Can29Answer(AnswerGet, CmdNr, cmdSubNr, procID, Err, Axis, NrReached);
                            return true;
                        }
                        break;
                    case (short)MTBCAN29.OBJ_ON_RECORD_MONITORING_STEP1:
                        if (CmdClass == (short)MTBCAN29.CMD_ACK)
                        {
                            // Axes other than 2 get this new four-byte zero array plus the error;
                            // axis 2 gets the stored array, which holds five bytes before the
                            // first write.
                            Byte[] MonitorState=new Byte[4];
                            if (Axis == 2)
                                MonitorState = MonitorStateD9_2;
                            else
                                Err = (short)MTBCAN29.ERR_CODE_INVALID_VALUE;
                            m_CSBase.Can29Answer(AnswerGet, CmdNr, cmdSubNr, procID, Err, Axis, MonitorState);
                            return true;
                        }
                        else if (CmdClass == (short)MTBCAN29.CMD_SETGET)
                        {
                            // For axis 2 the received array itself becomes the stored state, axis
                            // byte included, so the next read returns those exact bytes; all axes
                            // get their bytes echoed.
                            if (Axis == 2)
                                MonitorStateD9_2 = dataBytes;
                            else
                                Err = (short)MTBCAN29.ERR_CODE_INVALID_VALUE;
                            m_CSBase.Can29Answer(AnswerSet, CmdNr, cmdSubNr, procID, Err, Axis, dataBytes);
                            return true;
                        }
                        break;
                }
            }
            else if ((CmdNr == (short)MTBCAN29.D9_OBJON_COMP_STATUS) && (cmdSubNr == (short)MTBCAN29.OBJ_ON_RECORD_STATUS) && (CmdClass == (short)MTBCAN29.CMD_ACK))
            {
                // Axis 1 is accepted here, unlike on the channel-mode path. Constants per axis:
                // 24000 for 1, 3300 for 2, 5000 for 3 and 3700 for AXIS_COM; any other axis gets 0
                // without an error code.
                Int16 Status = 0;
                switch (Axis)
                {
                    case 1:
                        Status = 24000;
                        break;
                    case 2:
                        Status = 3300;
                        break;
                    case 3:
                        Status = 5000;
                        break;
                    case (byte)MTBComponents.AXIS_COM:
                        Status = 3700;
                        break;
                }
                m_CSBase.Can29Answer(AnswerGet, CmdNr, cmdSubNr, procID, Err, Axis, Status);
                return true;
            }
            // Reached by every unmatched command, including identify messages other than get-info
            // reads and channel-mode sub-numbers that send no reply.
            return false;
        }

        #endregion
    }
}
