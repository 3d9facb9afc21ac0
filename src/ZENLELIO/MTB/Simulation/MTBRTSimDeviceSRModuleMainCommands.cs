/*
 * Answers CAN29 requests for a simulated module from fixed tables and keeps no state between
 * calls. ProcessCommand branches first on the command number, then checks the command class and
 * subcommand. A matching request is answered through the owning base's Can29Answer and returns
 * true; anything else returns false and sends no reply. Version queries return raw ASCII text,
 * descriptor reads return typed values keyed by id and index, and two further commands echo or
 * acknowledge their input. The lifecycle members required by the component interface do nothing.
 */
using System.Text;

using ZENLELIO.MTB.MicControl;

using log4net;
using log4net.Config;

namespace ZENLELIO.MTB.Simulation
{
#pragma warning disable 1591
    public class MTBRTSimDeviceSRModuleMainCommands : IMTBSimCan29Component
    {
        /// <summary>
        /// The device that owns this component; every reply is sent through its Can29Answer.
        /// </summary>
        private MTBSimBaseCan29 m_CSBase = null;
        public MTBRTSimDeviceSRModuleMainCommands(MTBSimBaseCan29 CSBase)
        {
            this.m_CSBase = CSBase;
        }

        public virtual void LocksChanged(object locks){}
        public virtual void Dispose(){}
        public virtual void InitFromXML(System.Xml.XmlNode node){}
        public virtual void StartSimulation(){}

        /// <summary>
        /// Returns true exactly when a reply was sent. The device that calls this method does not
        /// look at the result.
        /// </summary>
        public virtual bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, 
            short cmdSubNr, short procID, byte[] dataBytes)
        {
            // The first data byte is taken as the axis, which command 83 echoes back; with no
            // payload it stays 0.
            byte axis = 0;
            if (dataBytes != null)
            {
                axis = dataBytes[0];
            }
            // Never changed, so every reply from this component carries error code 0.
            short errorCode = 0;
            // Command 2 is the text query: with class 24, the subcommand picks one fixed string.
            // For example, subcommand 14 yields the twelve ASCII bytes of MotorControl.
            if (CmdNr == 2)
            {
                byte[] answer = null;
                switch (CmdClass)
                {
                    // The seven strings for subcommands 4 to 8, 10 and 14 are the same ones the
                    // main module device passes to its BIOS core, so both sources report the same
                    // identity.
                    case 24:
                        switch (cmdSubNr)
                        {
                            case 4:
                                answer = System.Text.Encoding.ASCII.GetBytes("STM32F103");
                                break;
                            case 5:
                                answer = System.Text.Encoding.ASCII.GetBytes("01.000");
                                break;
                            case 6:
                                answer = System.Text.Encoding.ASCII.GetBytes("11/07/2012");
                                break;
                            case 7:
                                answer = System.Text.Encoding.ASCII.GetBytes("01.004");
                                break;
                            case 8:
                                answer = System.Text.Encoding.ASCII.GetBytes("10/02/2014");
                                break;
                            case 9:
                                answer = System.Text.Encoding.ASCII.GetBytes("META-HS");
                                break;
                            case 10:
                                answer = System.Text.Encoding.ASCII.GetBytes("MCF RC1");
                                break;
                            case 14:
                                answer = System.Text.Encoding.ASCII.GetBytes("MotorControl");
                                break;
                            case 15:
                                answer = System.Text.Encoding.ASCII.GetBytes("12345678");
                                break;
                        }
                        break;
                }
                // A subcommand missing from the table, or any class other than 24, leaves answer
                // null. No reply is then sent and the method ends with false.
                if (answer != null)
                {
                    // Sent with 8, the value this file uses for replies to class-24 requests. The
                    // text goes out as raw bytes, without the ConvertCan29Data wrapping used for
                    // descriptor values.
                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, answer);
                    return true;
                }
            }
            else {
                // Command 83 is handled only as class 25, subcommand 2. It replies with 9, the
                // value used here for class-25 requests.
                if (CmdNr == 83)
                {
                    if ((cmdSubNr == 2)
                                && (CmdClass == 25))
                    {
                        // Needs at least two data bytes; for a request of bytes 1 and 7, the reply
                        // carries axis 1 and value 7.
                        m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, errorCode, axis, dataBytes[1]);
                        return true;
                    }
                }
                else {
                    // Command 112 with class 24 and subcommand 24 is acknowledged with a ushort 0,
                    // whatever the request contains.
                    if (CmdNr == 112)
                    {
                        if ((cmdSubNr == 24)
                                    && (CmdClass == 24))
                        {
                            MTBTool.ConvertCan29UShort(dataBytes, 0);
                            // The reply value is a constant, so repeated requests always get the
                            // same acknowledgement.
                            m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, ((ushort)(0)));
                            return true;
                        }
                    }
                    else {
                        // Command 21 with class 24 and subcommand 4 is a descriptor read. Bytes 0
                        // and 1 form the descriptor id and byte 2 the index, so the request needs
                        // at least three data bytes.
                        if (((CmdNr == 21)
                                    && cmdSubNr == 4)
                                    && (CmdClass == 24))
                        {
                            ushort descriptorId = MTBTool.ConvertCan29UShort(dataBytes, 0);
                            byte descriptorIndex = dataBytes[2];
                            byte[] answer = null;
                            // Only descriptor 1 is known; any other id, or an index missing from
                            // the switch, leaves answer null and sends no reply.
                            if (descriptorId == 1)
                            {
                                switch (descriptorIndex)
                                {
                                    case 1:
                                        // In this table the first ConvertCan29Data argument
                                        // matches the value's type: 1 for ASCII text, 3 for a
                                        // byte, 5 for a ushort and 7 for a uint. Index 1 returns
                                        // the same name as subcommand 9 of command 2.
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("META-HS"));
                                        break;
                                    case 2:
                                        answer = MTBTool.ConvertCan29Data(5, ((ushort)(1)));
                                        break;
                                    case 3:
                                        answer = MTBTool.ConvertCan29Data(5, ((ushort)(1)));
                                        break;
                                    case 4:
                                        // 224 equals the 0xe0 that the main module device passes
                                        // to its base constructor.
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(224)));
                                        break;
                                    case 5:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(0)));
                                        break;
                                    case 6:
                                        answer = MTBTool.ConvertCan29Data(5, ((ushort)(0)));
                                        break;
                                    case 7:
                                        answer = MTBTool.ConvertCan29Data(5, ((ushort)(1)));
                                        break;
                                    case 8:
                                        // Text entries are wrapped with type 1, unlike command 2,
                                        // which sends its strings raw.
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("E0_MetaSR_V01"));
                                        break;
                                    case 9:
                                        answer = MTBTool.ConvertCan29Data(7, ((uint)(20140425)));
                                        break;
                                    case 16:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("12345678"));
                                        break;
                                    case 17:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("000000-0000-000"));
                                        break;
                                    case 18:
                                        // Indexes 18 and 69 to 74 repeat the BIOS strings that
                                        // command 2 also returns, so the descriptor and the text
                                        // query agree.
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("STM32F103"));
                                        break;
                                    case 19:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(0)));
                                        break;
                                    case 20:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(1)));
                                        break;
                                    case 32:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(0)));
                                        break;
                                    case 33:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(1)));
                                        break;
                                    case 34:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(1)));
                                        break;
                                    case 35:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(0)));
                                        break;
                                    case 36:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(0)));
                                        break;
                                    case 37:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(0)));
                                        break;
                                    case 38:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(1)));
                                        break;
                                    case 39:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(0)));
                                        break;
                                    case 48:
                                        // Indexes 48 to 51 are uint constants encoded with type 7;
                                        // nothing else in this file derives or changes them.
                                        answer = MTBTool.ConvertCan29Data(7, ((uint)(256)));
                                        break;
                                    case 49:
                                        answer = MTBTool.ConvertCan29Data(7, ((uint)(2048)));
                                        break;
                                    case 50:
                                        answer = MTBTool.ConvertCan29Data(7, ((uint)(2048)));
                                        break;
                                    case 51:
                                        answer = MTBTool.ConvertCan29Data(7, ((uint)(0)));
                                        break;
                                    case 64:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("RTX51 Tiny"));
                                        break;
                                    case 65:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("V2.02-SFR_Koop"));
                                        break;
                                    case 66:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes(""));
                                        break;
                                    case 67:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes(""));
                                        break;
                                    case 68:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes(""));
                                        break;
                                    case 69:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("MCF RC1"));
                                        break;
                                    case 70:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("01.000"));
                                        break;
                                    case 71:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("11/07/2012"));
                                        break;
                                    case 72:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("MotorControl"));
                                        break;
                                    case 73:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("01.004"));
                                        break;
                                    case 74:
                                        answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("10/02/2014"));
                                        break;
                                    case 75:
                                        answer = MTBTool.ConvertCan29Data(3, ((byte)(0)));
                                        break;
                                }
                            }
                            // A descriptor reply passes the request bytes to Can29Answer along
                            // with the encoded value, unlike the text query, which sends only the
                            // value.
                            if (answer != null)
                            {
                                m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, dataBytes, answer);
                                return true;
                            }
                        }}}}
            // Reached for unknown commands and for known commands whose class, subcommand or
            // descriptor did not match.
            return false;
        }
    }
#pragma warning restore 1591
}
