/*
 * Simulates a second device on the 29-bit CAN bus, answering requests passed to ProcessCommand
 * through the base object given to the constructor. Only two requests are recognized: the
 * device-information query, answered from a fixed table, and command 0x56 subcommand 0x20,
 * answered with a fixed value per submodule. Every other command returns false with no reply. No
 * request changes any field, so each reply depends only on the request. The lifecycle methods do
 * nothing.
 */
using System;
using System.Text;
using System.Xml;
using ZENLELIO.MTB.Simulation;
using ZENLELIO.MTB.MicControl;


namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Each instance answers only through m_CSBase and keeps no per-request state.
    /// </summary>
    public class MTBSimLSM800SRCommands : IMTBSimCan29Component
    {
        //******************************************************************
        //field declaration

        private MTBSimBaseCan29 m_CSBase;
        private byte[] MonitorStateDB_1 = new byte[5];
        private byte[] MonitorStateDB_2 = new byte[5];
        private Int16[] PosServoWheelDB = new Int16[2];

        //******************************************************************
        //Interface declaration			

        public MTBSimLSM800SRCommands(MTBSimBaseCan29 CSBase)
        {
            // This must be non-null, since both handled requests reply through it.
            m_CSBase = CSBase;
            PosServoWheelDB[0] = 1;
            PosServoWheelDB[1] = 1;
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
        /// No XML configuration is read, so the answers are the same with or without a settings
        /// node.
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
        /// Returns true after replying to one of the two recognized requests. Every other command,
        /// including commands 80 and 81, returns false and sends nothing.
        /// </summary>
        public virtual bool ProcessCommand(Int16 DestAddr, Int16 SourceAddr, Int16 CmdClass, Int16 CmdNr, Int16 cmdSubNr, Int16 procID, byte[] dataBytes)
        {



            {
                byte subModule = 0;
                // With null data the submodule stays 0, which matches no diameter-motor case, so
                // that request would answer 0.
                if (dataBytes != null)
                {
                    //byte is used here as it is used by Zenlelio DLL as well. If the simulation should work with both interfaces 
                    //(DLL and CAN) it must be type byte here, too.
                    subModule = dataBytes[0];
                }
                // No branch in this method changes this value, so every reply carries err 0.
                Int16 err = 0;

                //Status
                //The CAN-29bit status command is not supported by the ZbObjCS-Lib, so no answer is sent when simulated.

                //DeviceInformation
                if (CmdNr == 0x15 && cmdSubNr == 0x04 && CmdClass == 0x18)
                {
                    // Bytes 0 and 1 pick the information group and byte 2 the entry, so the
                    // request needs at least three data bytes. subModule also holds byte 0, but
                    // this branch ignores it.
                    UInt16 item = MTBTool.ConvertCan29UShort(dataBytes, 0);
                    byte idx = dataBytes[2];
                    byte[] answer = null;
                    // Every entry answers a fixed value. The first argument of ConvertCan29Data is
                    // 1 for ASCII text, 3 for a byte, 5 for a ushort and 7 for a uint.
                    switch (item)
                    {
                        case 0x0001:
                            switch (idx)
                            {
                                case 0x01:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("LSM 800-AiryscanPinhole"));
                                    break;
                                case 0x02:
                                    answer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
                                    break;
                                case 0x03:
                                    answer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
                                    break;
                                case 0x04:
                                    // MTBSimLSM800PHDiamCommands answers 0xDA for the same entry,
                                    // so the two simulated devices report different bytes here.
                                    answer = MTBTool.ConvertCan29Data((byte)3, (byte)0xDB);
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
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("DB_LSM 800-Pinhole-SR_V01"));
                                    break;
                                case 0x09:
                                    answer = MTBTool.ConvertCan29Data((byte)7, 20140425u);
                                    break;
                                case 0x10:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("12345678"));
                                    break;
                                case 0x11:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("000000-0000-000"));
                                    break;
                                case 0x12:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("STM32F103"));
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
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("RTX51 Tiny"));
                                    break;
                                case 0x41:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("V2.02-SFR_Koop"));
                                    break;
                                case 0x42:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes(""));
                                    break;
                                case 0x43:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes(""));
                                    break;
                                case 0x44:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes(""));
                                    break;
                                case 0x45:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("MCF RC1"));
                                    break;
                                case 0x46:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("01.000"));
                                    break;
                                case 0x47:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("11/07/2012"));
                                    break;
                                case 0x48:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("MotorControl"));
                                    break;
                                case 0x49:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("01.004"));
                                    break;
                                case 0x4A:
                                    answer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("10/02/2014"));
                                    break;
                                case 0x4B:
                                    answer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
                                    break;
                            }
                            break;
                        // Groups 0x0110 and 0x0120 answer identically: entry 0x16 gives byte 3 and
                        // entry 0x17 gives ushort 16.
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
                    // An unknown group or entry is still answered, with the single byte 0. The
                    // request data goes along with the reply in both cases.
                    if (answer != null)
                        m_CSBase.Can29Answer(0x08, CmdNr, cmdSubNr, procID, err, dataBytes, answer);
                    else
                        m_CSBase.Can29Answer(0x08, CmdNr, cmdSubNr, procID, err, dataBytes, (byte)0);
                    return true;
                }





                //**********************
                //THIS IS THE PINHOLE DIAMETER MOTOR (NOT THE WHEELS)
                if ((CmdNr == 0x56) && (cmdSubNr == 0x20) && (CmdClass == 0x18))
                {
                    // Unlisted submodules answer 0. For example, submodule 0x02 answers 3300 and
                    // 0x80 answers 3700, the same table MTBSimLSM800PHDiamCommands uses.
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
            // Reached for every command outside the two handled requests.
            return false;
        }






        #endregion
    }
}
