/*
 * Answers CAN requests for a simulated laser module main controller, and also defines a second
 * simulated device class. ProcessCommand branches on CmdNr, then on cmdSubNr and CmdClass, builds
 * a payload and replies through the owning device's Can29Answer. It returns true only when a reply
 * was sent. The only state kept between requests is m_transimpedanz, which one write command sets
 * and a matching read returns. MTBRTSimDeviceLMKoppelModul pairs a BIOS identity with an
 * MTBSimLMKoppelModulCommands handler on base address 163.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using CZCANSRVLib;

using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Simulation;
namespace ZENLELIO.MTB.Simulation
{
    public class MTBSimLasermoduleM800MainCommands : IMTBSimCan29Component
    {
        /// <summary>
        /// Every reply in ProcessCommand goes out through this device's Can29Answer.
        /// </summary>
        private readonly MTBSimBaseCan29 m_CSBase;     // the instance of the own componentserver (core function) 
        /// <summary>
        /// Starts at 1; changed only by command 86/4 with class 25 and reported by command 86/4
        /// with class 24.
        /// </summary>
        private Byte m_transimpedanz;


        // Constructor 
        public MTBSimLasermoduleM800MainCommands(MTBSimBaseCan29 CSBase)
        {
            m_CSBase = CSBase;
            m_transimpedanz = 1;
        }

        /// <summary>
        /// These interface members are empty: this component reads nothing from XML, needs no
        /// start-up step and holds nothing to release.
        /// </summary>
        public virtual void LocksChanged(Object locks)
        {
        }

        public virtual void Dispose()
        {
        }

        public virtual void InitFromXML(XmlNode node)
        {
        }

        public virtual void StartSimulation()
        {
        }

        /// <summary>
        /// Requests with class 24 are answered with class 8, and requests with class 25 with class
        /// 9. Any combination of CmdNr, cmdSubNr and CmdClass not matched below, and any matched
        /// lookup that finds no value, falls through to return false with no reply sent.
        /// </summary>
        public virtual Boolean ProcessCommand(Int16 DestAddr, Int16 SourceAddr, Int16 CmdClass, Int16 CmdNr, Int16 cmdSubNr, Int16 procID, Byte[] dataBytes)
        {
            Byte SimNr = 0;
            // SimNr is the first payload byte and is 0 when the payload is null; an empty non-null
            // array throws IndexOutOfRangeException at this line.
            if (dataBytes != null)
            {
                SimNr = dataBytes[0];
            }
            // Stays 0 in every branch except the length check of command 145, which sets 10.
            Int16 results = 0;

            // Command 2 with class 24 returns a fixed identification string for each known
            // cmdSubNr; any other subNr or class leaves bGetResult null and so gets no reply.
            if (CmdNr == 2)
            {
                Byte[] bGetResult = null;
                if (CmdClass == 24) // interface without status
                {
                    switch (cmdSubNr)
                    {
                        case 4:
                            bGetResult = System.Text.Encoding.ASCII.GetBytes("STM32F103");
                            break;
                        case 5:
                            bGetResult = System.Text.Encoding.ASCII.GetBytes("01.000");
                            break;
                        case 6:
                            bGetResult = System.Text.Encoding.ASCII.GetBytes("11/07/2012");
                            break;
                        case 7:
                            bGetResult = System.Text.Encoding.ASCII.GetBytes("01.004");
                            break;
                        case 8:
                            bGetResult = System.Text.Encoding.ASCII.GetBytes("10/02/2014");
                            break;
                        case 9:
                            bGetResult = System.Text.Encoding.ASCII.GetBytes("LaserInterface800");
                            break;
                        case 10:
                            bGetResult = System.Text.Encoding.ASCII.GetBytes("MCF RC1");
                            break;
                        case 14:
                            bGetResult = System.Text.Encoding.ASCII.GetBytes("MotorControl");
                            break;
                        case 15:
                            bGetResult = System.Text.Encoding.ASCII.GetBytes("12345678");
                            break;

                        default:
                            break;
                    }
                }
                // These replies carry the raw ASCII bytes only, with no SimNr prefix and no type
                // tag.
                if (bGetResult != null)
                {
                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, results, bGetResult);
                    return true;
                }
            }

            else if (CmdNr == 14)
            {
                // Register read request: byte 0 is SimNr, bytes 1 to 4 hold the register number,
                // and byte 5 holds the reply length in bytes.
                if (cmdSubNr == 39 && CmdClass == 24)
                {
                    // A null payload makes the MemoryStream constructor throw
                    // ArgumentNullException. A payload shorter than six bytes ends the stream
                    // early, and then ReadByte throws EndOfStreamException.
                    BinaryReader reader = new BinaryReader(new MemoryStream(dataBytes));
                    reader.ReadByte(); //SimNr
                    UInt32 iRegisterNumber = MTBTool.ConvertCan29ULong(reader.ReadBytes(4), 0);
                    Int32 iLength = reader.ReadByte();

                    // The reply repeats the six request bytes and then fills iLength bytes with
                    // consecutive register numbers. For example, if the low 16 bits of the
                    // register number are 0x0005 and the length is 4, bytes 6 to 9 become 00 05 00
                    // 06.
                    Byte[] newValue = new Byte[6 + iLength];
                    for (int i = 0; i < 6; i++)
                    {
                        newValue[i] = dataBytes[i];
                    }
                    // The loop runs iLength >> 1 times, so an odd length leaves the last byte at
                    // 0; with a length of 5, two values are written and byte 10 stays 0.
                    for (int i = 0; i < (iLength >> 1); i++)
                    {
                        // Only the low 16 bits of the register number are used, and the sum wraps
                        // in UInt16, so 0xFFFF plus 1 gives 0.
                        UInt16 ureg = (UInt16)((iRegisterNumber & 0xffff /* 65535 */) + i);
                        newValue[7 + i * 2] = (Byte)(ureg & 0xff);
                        // Each value is written high byte first: the high byte goes to the even
                        // offset and the low byte to the odd offset after it.
                        newValue[6 + i * 2] = (Byte)((ureg >> 8) & 0xff);
                    }

                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, results, newValue);
                    return true;
                }
            }
            else if (CmdNr == 83)
            {
                if (cmdSubNr == 2 && CmdClass == 25)
                {
                    // The write is only echoed: SimNr and the second payload byte are returned
                    // with class 9 and nothing is stored, so this branch needs at least two
                    // payload bytes.
                    m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, results, SimNr, dataBytes[1]);
                    return true;
                }
            }
            else if (CmdNr == 86)
            {
                if (cmdSubNr == 2 && CmdClass == 24)
                {
                    // The expression is a constant: 1023 % 1024 is 1023, and 1023 & 0x3ff is still
                    // 1023, so the read always reports 1023.
                    UInt16 currentAOTFExtValue = (UInt16)((1023 % 1024) & 0x3ff);

                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, results,
                        SimNr, currentAOTFExtValue);
                    return true;
                }
                else if (cmdSubNr == 4 && CmdClass == 24)
                {
                    // Returns the stored value, which is 1 until a class 25 write changes it.
                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, results,
                        SimNr, m_transimpedanz);
                    return true;
                }
                else if (cmdSubNr == 4 && CmdClass == 25) // set command
                {
                    // The second payload byte becomes the new stored value and is echoed back; a
                    // payload of fewer than two bytes throws here.
                    m_transimpedanz = dataBytes[1];
                    m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, results,
                        SimNr, m_transimpedanz);
                    return true;
                }
            }
            else if (CmdNr == 87)
            {
                if (cmdSubNr == 131 && CmdClass == 24)
                {
                    // Sends the whole seconds since local midnight, cut down to an int. For
                    // example, at 01:02:03 the reply value is 3723.
                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, results,
                        SimNr, (int)(DateTime.Now - new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day)).TotalSeconds);
                    return true;
                }
                else if (cmdSubNr == 133 && CmdClass == 24) // read command returns a string
                {
                    // Wraps the ASCII "OK" with ConvertCan29Data and a 0 argument; SimNr is sent
                    // ahead of it.
                    Byte[] senddata = MTBTool.ConvertCan29Data(System.Text.Encoding.ASCII.GetBytes("OK"), (Byte)0);
                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, results,
                        SimNr, senddata);
                    return true;
                }
            }
            else if (CmdNr == 145)
            {
                if (cmdSubNr == 1 && CmdClass == 24)
                {
                    // Any payload length other than 2 sets result 10, but a reply is still sent.
                    // It echoes the first payload byte followed by a zero byte.
                    if (dataBytes.Length != 2)
                    {
                        results = 10;
                    }

                    m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, results, dataBytes[0], (Byte) 0);
                    return true;
                }
            }

            else if (CmdNr == 21)
            {
                if (cmdSubNr == 4 && CmdClass == 24)
                {
                    // Descriptor request layout: the type is read from bytes 0 and 1 with
                    // ConvertCan29UShort, and the index is byte 2. At least three payload bytes
                    // are needed.
                    UInt16 DescriptorType = MTBTool.ConvertCan29UShort(dataBytes, 0);
                    Byte DescriptorIndex = dataBytes[2];
                    Byte[] VersionBytes = null;
                    Int16? DescriptorValue = null;

                    // Type 0x0001 fills VersionBytes with a value already encoded and tagged.
                    // Types 0x0011 to 0x0014 fill DescriptorValue only. Each type sets at most one
                    // of the two, so at most one of the replies below is sent.
                    switch (DescriptorType)
                    {
                        case 0x0001:
                            switch (DescriptorIndex)
                            {
                                // Each case encodes its value with ConvertCan29Data, tagged with
                                // the Descriptor_Type given first. The tag decides how the value
                                // is laid out: STRING, INT, BYTE or DATE.
                                case 0x01: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("LaserInterface800")); break;
                                case 0x02: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.INT, (UInt16)1); break;   // NODE_VENDOR
                                case 0x03: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.INT, (UInt16)1); break;	// NODE_PRODUCT_NUMBER
                                case 0x04: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0xd8); break;	// NODE_PRODUCT_VERSION
                                case 0x05: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0); break;	// NODE_PRODUCT_SUBVERSION
                                case 0x06: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.INT, (UInt16)0); break;	// NODE_1
                                case 0x07: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.INT, (UInt16)1); break;	// NODE_2
                                case 0x08: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("LI800_Descr_V01_A3_200")); break;
                                case 0x09: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.DATE, (UInt32)20140425); break;	// NODE_DATE_CREATION
                                case 0x10: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("12345678")); break;
                                case 0x11: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("000000-0000-000")); break;	// NODE_PART_NO_SPARE
                                case 0x12: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("STM32F103")); break; //	// NODE_CPU_TYPE	
                                case 0x13: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0); break; //	// NODE_RS232
                                case 0x14: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)1); break; //	// NODE_HANDSHAKE_RS232

                                case 0x20: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0); break; //	// NODE_BIOS_VERSION
                                case 0x21: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)1); break; //	// NODE_BIOS_SUBVERSION
                                case 0x22: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)1); break; //	// NODE_BIOS_PCB
                                case 0x23: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0); break; //	// NODE_BIOS_PCB_FUNCTION

                                case 0x24: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0); break; //	// NODE_SW_VERSION
                                case 0x25: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0); break; //	// NODE_SW_SUBVERSION
                                case 0x26: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0); break; //	// NODE_SW_RELEASE
                                case 0x27: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0); break; //	// NODE_SW_
                                case 0x28: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)1); break; //	// NODE_SW_PCB
                                case 0x29: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0); break; //	// NODE_SW_PCB_FUNCTION

                                case 0x30: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.DATE, (UInt32)0x100); break; //	// NODE_1MB_FLASH_SIZE
                                case 0x31: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.DATE, (UInt32)0x800); break; //	// NODE_1MB_FLASH_PAGES
                                case 0x32: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.DATE, (UInt32)0x800); break; //	// NODE_1MB_INTFLASH_PAGES
                                case 0x33: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.DATE, (UInt32)0); break; //	// NODE_1MB_RAM_SIZE

                                case 0x40: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("RTX51 Tiny")); break; //	// NODE_1MB_1MB_MCType
                                case 0x41: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("V2.02-SFR_Koop")); break; //	// NODE_1MB_SW_Version
                                case 0x42: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("")); break; //	// NODE_1MB_1MB1_DESCR
                                case 0x43: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("")); break; //	// NODE_1MB_1MB2_DESCR
                                case 0x44: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("")); break; //	// NODE_1MB_1MB3_DESCR

                                case 0x45: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("MCF RC1")); break; //	// NODE_1MB_MC_BootV2
                                case 0x46: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("01.000")); break; //	// NODE_1MB_MC_BootV3
                                case 0x47: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("11/07/2012")); break; //	// NODE_1MB_MC_BootDate
                                case 0x48: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("MotorControl")); break; //	// NODE_1MB_MC_Target
                                case 0x49: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("01.004")); break; //	// NODE_1MB_MC_TargetVersion
                                case 0x4A: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.STRING, System.Text.Encoding.ASCII.GetBytes("10/02/2014")); break; //	// NODE_1MB_MC_TargetDate

                                case 0x4B: VersionBytes = MTBTool.ConvertCan29Data((Byte)MTBTool.Descriptor_Type.BYTE, (Byte)0); break; //	// NODE_1MB_CPLD_Version
                                // An unknown index under type 0x0001 leaves VersionBytes null, so
                                // the request gets no reply.
                                default: break;
                            }
                            break;

                        // Types 0x0011 to 0x0014 each answer only indices 0x24 and 0x25, with
                        // fixed numbers. For example, type 0x0012 with index 0x24 yields 488.
                        case 0x0011:
                            switch (DescriptorIndex)
                            {
                                case 0x24: DescriptorValue = 405; break;
                                case 0x25: DescriptorValue = 5; break;
                                default: break;
                            }
                            break;

                        case 0x0012:
                            switch (DescriptorIndex)
                            {
                                case 0x24: DescriptorValue = 488; break;
                                case 0x25: DescriptorValue = 10; break;
                                default: break;
                            }
                            break;

                        case 0x0013:
                            switch (DescriptorIndex)
                            {
                                case 0x24: DescriptorValue = 561; break;
                                case 0x25: DescriptorValue = 10; break;
                                default: break;
                            }
                            break;

                        case 0x0014:
                            switch (DescriptorIndex)
                            {
                                case 0x24: DescriptorValue = 640; break;
                                case 0x25: DescriptorValue = 5; break;
                                default: break;
                            }
                            break;

                        default:
                            break;

                    }

                    // The reply repeats the whole request payload, then adds the INT tag and the
                    // encoded number.
                    if (DescriptorValue.HasValue)
                    {
                        m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, results, dataBytes,
                            (Byte)MTBTool.Descriptor_Type.INT, MTBTool.ConvertCan29Data(DescriptorValue.Value));
                        return true;
                    }

                    if (VersionBytes != null)
                    {
                        // The reply repeats the whole request payload, followed by the value that
                        // was encoded and tagged in the switch above.
                        m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, results, dataBytes, VersionBytes);
                        return true;
                    }
                }
            }
            // Reached for every request no branch answered; nothing is sent in that case.
            return false;
        }
    }

    /// <summary>
    /// This device overrides neither OnReceivedMsg nor StartSimulation, so it uses the
    /// MTBSimBaseCan29 versions. Its command handler is held in a field and also added as a
    /// component.
    /// </summary>
    public class MTBRTSimDeviceLMKoppelModul : MTBSimBaseCan29
    {
        protected MTBSimCan29BIOS m_Bios;
        protected MTBSimLMKoppelModulCommands m_Commands;

        public MTBRTSimDeviceLMKoppelModul(CZCom_PortType portType, int portNumber, int baudRate, Boolean handShake, String IPAddr_USB, int RS232DataBits = 8, int RS232Parity = 0, int RS232StopBits = 0)
            : base(163, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits, RS232Parity, RS232StopBits)
        {
            // create all valid simulation component Instances
            m_Bios = new MTBSimCan29BIOS(this, "LPC1768", "01.053", "06/17/2010", "LPC1768_Bios Sim", "01.153", "07/06/2012", "Koppelmodul Sim");
            AddComponent(m_Bios);

            m_Commands = new MTBSimLMKoppelModulCommands(this);
            AddComponent(m_Commands);


        }
    }
}
