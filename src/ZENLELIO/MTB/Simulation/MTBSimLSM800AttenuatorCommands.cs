/*
 * Simulates a CAN29 module command set with one piece of state, a shutter position. ProcessCommand
 * first tests for a descriptor read; otherwise it branches on the command number, then on the
 * subcommand and class. In this file, class-24 requests get a reply sent with 8, class-25 requests
 * get a reply with 9, and class-27 requests are accepted without a reply. Any request that matches
 * no case returns false and sends no reply. The lifecycle members do nothing.
 */
using System.Text;

using ZENLELIO.MTB.MicControl;

using log4net;
using log4net.Config;

namespace ZENLELIO.MTB.Simulation
{
#pragma warning disable 1591
    public class MTBSimLSM800AttenuatorCommands : IMTBSimCan29Component
    {
        private MTBSimBaseCan29 m_CSBase = null;
        /// <summary>
        /// Shared between calls: writes to command 82, subcommand 2 with class 25 or 27 store it,
        /// and reads with class 24 return it. Until the first write it is 1. There is one value for
        /// all axes.
        /// </summary>
        private short shutterPos = 1;

        public MTBSimLSM800AttenuatorCommands(MTBSimBaseCan29 CSBase)
        {
            this.m_CSBase = CSBase;
            shutterPos = 1;
        }

        public virtual void LocksChanged(object locks){}
        public virtual void Dispose(){}
        public virtual void InitFromXML(System.Xml.XmlNode node){}
        public virtual void StartSimulation(){}

        public virtual bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, 
            short cmdSubNr, short procID, byte[] dataBytes)
        {
            // Byte 0 is the axis. Commands 82, 84 and 86 echo it in their replies, and command 86
            // uses it to pick its value; with a null payload it stays 0.
            byte axis = 0;
            if (dataBytes != null)
            {
                axis = dataBytes[0];
            }
            // Never changed, so every reply carries error code 0.
            short errorCode = 0;
            // A descriptor read needs at least three data bytes: bytes 0 and 1 give the id and
            // byte 2 the index.
            if (((CmdNr == 21)
                        && cmdSubNr == 4)
                        && (CmdClass == 24))
            {
                ushort descriptorId = MTBTool.ConvertCan29UShort(dataBytes, 0);
                byte descriptorIndex = dataBytes[2];
                byte[] answer = null;
                // Descriptor 1 has the long table. Descriptors 272 and 288 know only indexes 22
                // and 23 and give identical answers.
                switch (descriptorId)
                {
                    case 1:
                        switch (descriptorIndex)
                        {
                            case 1:
                                // The first ConvertCan29Data argument follows the value's type: 1
                                // for ASCII text, 3 for a byte, 5 for a ushort and 7 for a uint.
                                answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("LSM 800-Attenuator"));
                                break;
                            case 2:
                                answer = MTBTool.ConvertCan29Data(5, ((ushort)(1)));
                                break;
                            case 3:
                                answer = MTBTool.ConvertCan29Data(5, ((ushort)(1)));
                                break;
                            case 4:
                                answer = MTBTool.ConvertCan29Data(3, ((byte)(220)));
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
                                answer = MTBTool.ConvertCan29Data(1, System.Text.Encoding.ASCII.GetBytes("DC_LSM 800-Att-Filter_V01"));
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
                                // Indexes 18 and 69 to 74 give the same strings that the other
                                // module simulators pass to their BIOS cores.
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
                                // Indexes 48 to 51 are uint constants encoded with type 7, and
                                // nothing in this class changes them.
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
                        break;
                    // For example, id 272 with index 23 yields the ushort 16, encoded with type 5;
                    // id 288 gives the same.
                    case 272:
                        switch (descriptorIndex)
                        {
                            case 22:
                                answer = MTBTool.ConvertCan29Data(3, ((byte)(3)));
                                break;
                            case 23:
                                answer = MTBTool.ConvertCan29Data(5, ((ushort)(16)));
                                break;
                        }
                        break;
                    case 288:
                        switch (descriptorIndex)
                        {
                            case 22:
                                answer = MTBTool.ConvertCan29Data(3, ((byte)(3)));
                                break;
                            case 23:
                                answer = MTBTool.ConvertCan29Data(5, ((ushort)(16)));
                                break;
                        }
                        break;
                }
                // Every descriptor read is answered and returns true. A known id and index send
                // their value; anything else sends a single zero byte.
                if (answer != null)
                {
                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, dataBytes, answer);
                    return true;
                }
                else
                {
                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, dataBytes, ((byte)(0)));
                    return true;
                }
            }
            else
            {
                        // Command 82 has three subcommands, chosen by subcommand first and then by
                        // class.
                        if (CmdNr == 82)
                        {
                            switch (cmdSubNr)
                            {
                                case 0:
                                    switch (CmdClass)
                                    {
                                        // Class 25 always replies with switchedOn set to 1,
                                        // whatever the request holds, while class 27 is accepted
                                        // without a reply.
                                        case 25:
                                            short switchedOn = 1;
                                            m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID,
                                               errorCode, axis, switchedOn);
                                            return true;
                                        case 27:
                                            return true;
                                    }
                                    // Classes not listed break out of the switch and reach the
                                    // final return false.
                                    break;
                                case 1:
                                    switch (CmdClass)
                                    {
                                        case 24:
                                            // A fixed ushort that no request changes, returned
                                            // with the axis.
                                            ushort baud = 2853;
                                            m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID,
                                                errorCode, axis, baud);
                                            return true;
                                    }
                                    break;
                                case 2:
                                    switch (CmdClass)
                                    {
                                        case 25:
                                            // Reads a short from data bytes 1 and 2, after the
                                            // axis byte, so a write needs three data bytes. For a
                                            // class-25 write with axis 1, the new position is
                                            // stored and echoed with axis 1.
                                            shutterPos = MTBTool.ConvertCan29Short(dataBytes, 1);
                                            m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID,
                                                errorCode, axis, shutterPos);
                                            return true;
                                        case 27:
                                            // Class 27 stores the position the same way but sends
                                            // no reply.
                                            shutterPos = MTBTool.ConvertCan29Short(dataBytes, 1);
                                            return true;
                                        case 24:
                                            // Returns the last stored position, or 1 if nothing
                                            // was written, whatever axis is asked for.
                                            m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID,
                                                errorCode, axis, shutterPos);
                                            return true;
                                    }
                                    break;

                            }
                        }
                        else {
                            // Command 84, subcommand 31 answers four zero bytes for classes 24 and
                            // 25 and accepts class 27 silently. Other subcommands and classes fall
                            // through to false.
                            if (CmdNr == 84)
                            {
                                if (cmdSubNr == 31)
                                {
                                    switch (CmdClass)
                                    {
                                        case 25:
                                            m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, 
                                                errorCode, axis, new byte[4]);
                                            return true;
                                        case 24:
                                            m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID,
                                                 errorCode, axis, new byte[4]);
                                            return true;
                                        case 27:
                                            return true;
                                    }
                                }
                            }
                            else {
                                // Command 86, with subcommand 32 and class 24, returns a fixed
                                // short chosen by axis.
                                if ((CmdNr == 86)
                                            && (cmdSubNr == 32)
                                            && (CmdClass == 24))
                                {
                                    short status = 0;
                                    // Axis 1 gives 24000, 2 gives 3300, 3 gives 5000 and 128 gives
                                    // 3700. Any other axis, including 0 from an empty payload,
                                    // gives 0 but is still answered.
                                    switch (axis)
                                    {
                                        case 1:
                                            status = 24000;
                                            break;
                                        case 2:
                                            status = 3300;
                                            break;
                                        case 3:
                                            status = 5000;
                                            break;
                                        case 128:
                                            status = 3700;
                                            break;
                                    }
                                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID,
                                        errorCode, axis, status);
                                    return true;
                                }}
                            }
                        }
            // Reached when no branch matched, for example command 82 with subcommand 1 and class
            // 25.
            return false;
        }
    }
#pragma warning restore 1591
}
