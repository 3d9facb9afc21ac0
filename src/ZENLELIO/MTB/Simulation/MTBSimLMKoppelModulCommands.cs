/*
 * Simulates a CAN29 module whose state lives in one StatusBits word: six shutter bits, an MSI
 * enable with derived MSI_A/MSI_B/SAFETY_SUM bits, and safety input bits. ProcessCommand decodes
 * command number, sub number and class. It then reads or changes that word, the monitoring
 * settings or the transimpedanz byte, and replies through the owning device's Can29Answer.
 * StartSimulation picks the safety mask from the configuration word and reads the bus type; until
 * it runs, the mask is zero and the bus counts as non-Dirac2. A timer pushes the status
 * unsolicited through Can29Send, and both it and ProcessCommand lock this instance, so they never
 * interleave.
 */
namespace ZENLELIO.MTB.Simulation
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Timers;
    using System.Xml;
    using ZENLELIO.MTB.MicControl;

    public class MTBSimLMKoppelModulCommands : IMTBSimCan29Component
    {
        /// <summary>
        /// Owning device. It supplies the bus number and carries every answer and unsolicited
        /// status message.
        /// </summary>
        private MTBSimBaseCan29 m_CSBase;
        /// <summary>
        /// Masks chosen by safety mode in StartSimulation: modes 1 and 2 are the Goettingen pair, 3
        /// is Jena, and 4 and 5 are the Jena plus Goettingen pair, the odd mode of each pair being
        /// the one without Inkubator. A mask selects which status bits BuildStatus compares.
        /// </summary>
        public static readonly StatusBits SafetyMask_Goettingen_with_Inkubator = StatusBits.DoorSwitch | StatusBits.Goettingen | StatusBits.Inkubator | StatusBits.NormalModeCPLD;
        public static readonly StatusBits SafetyMask_Goettingen_without_Inkubator = StatusBits.DoorSwitch | StatusBits.Goettingen | StatusBits.NormalModeCPLD;
        public static readonly StatusBits SafetyMask_Jena = StatusBits.NSAFETY_IN | StatusBits.PSAFETY_IN | StatusBits.DoorSwitch | StatusBits.NormalModeCPLD;
        public static readonly StatusBits SafetyMask_Jena_Goettingen_with_Inkubator = StatusBits.NSAFETY_IN | StatusBits.PSAFETY_IN | StatusBits.DoorSwitch | StatusBits.Goettingen | StatusBits.Inkubator | StatusBits.NormalModeCPLD;
        public static readonly StatusBits SafetyMask_Jena_Goettingen_without_Inkubator = StatusBits.NSAFETY_IN | StatusBits.PSAFETY_IN | StatusBits.DoorSwitch | StatusBits.Goettingen | StatusBits.NormalModeCPLD;
        /// <summary>
        /// Reference values for the masked bits. NSAFETY_IN is absent, so any mask containing it
        /// requires that bit to be clear. For SafetyMask_Jena the expected masked value is
        /// PSAFETY_IN|DoorSwitch|NormalModeCPLD, with NSAFETY_IN zero.
        /// </summary>
        public static readonly StatusBits SafetyValue_All = StatusBits.PSAFETY_IN | StatusBits.DoorSwitch | StatusBits.Goettingen | StatusBits.Inkubator | StatusBits.NormalModeCPLD;
        /// <summary>
        /// Monitoring settings written by command 0x54/0x1f and reported by its read.
        /// m_MonitoringTime is only stored and echoed; the timer period is chosen by the mode
        /// alone.
        /// </summary>
        private byte m_MonitoringCANAdr;
        private byte m_MonitoringMode;
        private byte m_MonitoringProcId;
        private ushort m_MonitoringTime;
        /// <summary>
        /// Raises the unsolicited status message. It stays disabled until a monitoring mode of 1 or
        /// 2 is written.
        /// </summary>
        private System.Timers.Timer m_MonitoringTimer;
        /// <summary>
        /// Set only in StartSimulation, from the bus number. When true, monitoring messages use sub
        /// number 0x1f with a leading component byte, and component 0x90 answers 4 instead of error
        /// 9.
        /// </summary>
        private bool m_isDirac2;
        /// <summary>
        /// Status last sent by the timer. Mode 2 compares against it so that only changes are sent.
        /// </summary>
        private StatusBits m_LastMonitoredStatus;
        /// <summary>
        /// Zero until StartSimulation. With a zero mask the safety comparison is 0 == 0 and always
        /// passes.
        /// </summary>
        protected StatusBits m_SafetyMask = 0;
        /// <summary>
        /// Live status word. Commands change only MSI_ENABLE and the shutter bits, BuildStatus
        /// recomputes MSI_A, MSI_B and SAFETY_SUM, and the safety input bits keep their constructor
        /// values.
        /// </summary>
        private StatusBits m_Status;
        /// <summary>
        /// Bits 24-27 hold the safety mode and bits 28-31 must repeat it. The default 0x11000000
        /// gives mode 1 and check 1, so the Goettingen-without-Inkubator mask. Returned by 0x54/2
        /// for component 0x10; no command here writes it.
        /// </summary>
        private uint m_SafetyConfiguration;
        /// <summary>
        /// Written by 0x56/4 with class 0x19 and returned by 0x56/4 with class 0x18; starts at 1.
        /// </summary>
        private byte m_transimpedanz;

        /// <summary>
        /// Starts with every shutter off, MSI disabled (MSI_B set) and each safety input at its
        /// SafetyValue_All value. Because of that, any mask's comparison passes once MSI is
        /// enabled. The timer is only created and wired here; a new System.Timers.Timer starts
        /// disabled.
        /// </summary>
        public MTBSimLMKoppelModulCommands(MTBSimBaseCan29 CSBase)
        {
            this.m_CSBase = CSBase;
            this.m_Status = StatusBits.MSI_B | SafetyValue_All;
            this.m_SafetyConfiguration = 0x11000000;
            this.m_MonitoringMode = 0;
            this.m_MonitoringTime = 0;
            this.m_MonitoringCANAdr = 0;
            this.m_MonitoringProcId = 0;
            this.m_MonitoringTimer = new System.Timers.Timer();
            this.m_MonitoringTimer.Elapsed += new ElapsedEventHandler(this.m_MonitoringTimer_Elapsed);
            this.m_MonitoringTimer.Interval = 1000.0;
            this.m_LastMonitoredStatus = 0;
            this.m_transimpedanz = 1;
        }

        /// <summary>
        /// Recomputes the derived MSI bits, so afterwards exactly one of MSI_A and MSI_B is set.
        /// MSI_A and SAFETY_SUM are set only when MSI_ENABLE is on and every masked bit equals its
        /// SafetyValue_All value; otherwise only MSI_B is set. Readers call this first so that
        /// reported status is current.
        /// </summary>
        private void BuildStatus()
        {
            if ((this.m_Status & StatusBits.MSI_ENABLE) != 0)
            {
                if ((this.m_Status & this.m_SafetyMask) == (SafetyValue_All & this.m_SafetyMask))
                {
                    this.m_Status = (this.m_Status | StatusBits.MSI_A | StatusBits.SAFETY_SUM) & ~StatusBits.MSI_B;
                }
                else
                {
                    this.m_Status = (this.m_Status | StatusBits.MSI_B) & ~(StatusBits.MSI_A | StatusBits.SAFETY_SUM);
                }
            }
            else
            {
                this.m_Status = (this.m_Status | StatusBits.MSI_B) & ~(StatusBits.MSI_A | StatusBits.SAFETY_SUM);
            }
        }

        /// <summary>
        /// Closes the monitoring timer so that no further unsolicited status messages are raised.
        /// </summary>
        public virtual void Dispose()
        {
            this.m_MonitoringTimer.Close();
        }

        /// <summary>
        /// Reads nothing from the node; all settings come from the constructor and from commands.
        /// </summary>
        public virtual void InitFromXML(XmlNode node)
        {
        }

        /// <summary>
        /// Runs on a timer thread. Synchronized takes the same instance lock as ProcessCommand, so
        /// a command cannot change the status midway through a send.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void m_MonitoringTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.BuildStatus();
            bool send = false;
            // Mode 1 sends on every tick. Mode 2 sends only when the rebuilt status differs from
            // the last one sent. Any other mode sends nothing.
            if (this.m_MonitoringMode == 1)
            {
                send = true;
            }
            else if ((this.m_MonitoringMode == 2) && (this.m_Status != this.m_LastMonitoredStatus))
            {
                send = true;
            }
            if (send)
            {
                // Dirac2 layout: sub number 0x1f with component byte 1 ahead of the status.
                // Otherwise sub number 1 carries the status alone. In both cases the status is
                // sent as uint.
                if (this.m_isDirac2)
                {
                    byte component = 1;
                    this.m_CSBase.Can29Send(this.m_MonitoringCANAdr, 7, 0x54, 0x1f, this.m_MonitoringProcId, 0, new object[] { component, (uint) this.m_Status });
                }
                else
                {
                    this.m_CSBase.Can29Send(this.m_MonitoringCANAdr, 7, 0x54, 1, this.m_MonitoringProcId, 0, new object[] { (uint) this.m_Status });
                }
                // Updated only after a send, so in mode 2 the next comparison is against what was
                // last transmitted.
                this.m_LastMonitoredStatus = this.m_Status;
            }
        }

        public virtual void StartSimulation()
        {
            int busNumber = this.m_CSBase.SimPort.BusNumber;
            // Only bits 4-11 are compared. Bus number 0x905 masks to 0x900 and sets the flag,
            // while 0x915 masks to 0x910 and does not.
            this.m_isDirac2 = (busNumber & 0xff0) == 0x900;
            // The mode comes from bits 24-27 and its check copy from bits 28-31; with 0x11000000
            // both are 1. A mismatch such as 0x21000000 (mode 1, check 2) leaves the mask zero,
            // which makes the safety comparison always pass.
            uint safetyMode = (this.m_SafetyConfiguration >> 0x18) & 15;
            uint safetyModeCheck = (this.m_SafetyConfiguration >> 0x1c) & 15;
            if (safetyMode != safetyModeCheck)
            {
                this.m_SafetyMask = 0;
            }
            else
            {
                // Modes 1-5 select a predefined mask; 0 and 6-15 leave it zero.
                switch (safetyMode)
                {
                    case 1:
                        this.m_SafetyMask = SafetyMask_Goettingen_without_Inkubator;
                        break;

                    case 2:
                        this.m_SafetyMask = SafetyMask_Goettingen_with_Inkubator;
                        break;

                    case 3:
                        this.m_SafetyMask = SafetyMask_Jena;
                        break;

                    case 4:
                        this.m_SafetyMask = SafetyMask_Jena_Goettingen_without_Inkubator;
                        break;

                    case 5:
                        this.m_SafetyMask = SafetyMask_Jena_Goettingen_with_Inkubator;
                        break;

                    default:
                        this.m_SafetyMask = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Lock changes have no effect on this component.
        /// </summary>
        public virtual void LocksChanged(object locks)
        {
        }

        /// <summary>
        /// Read requests come with class 0x18 and are answered with class 8; writes come with 0x19
        /// and are answered with class 9. Unknown components answer with error code 9. Returns true
        /// once a combination is handled, and false when number, sub number or class is not
        /// recognised, in which case nothing is sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes)
        {
            // Every command reads the component from the first byte before dispatching. dataBytes
            // must therefore hold at least one byte even where the component is unused, and a null
            // array throws here.
            byte component = dataBytes[0];
            short errorCode = 0;
            // 0x52 handles per-component switching: sub 1 reads a fixed capability value, and sub
            // 2 reads or sets the on/off state.
            if (CmdNr == 0x52)
            {
                if (cmdSubNr == 1)
                {
                    if (CmdClass == 0x18)
                    {
                        ushort value = 0;
                        switch (component)
                        {
                            // Component 8 is the MSI switch and reports 0x23; components 0x11-0x16
                            // are the six shutters and report 1. Unknown components answer value 0
                            // with error 9.
                            case 8:
                                value = 0x23;
                                break;

                            case 0x11:
                            case 0x12:
                            case 0x13:
                            case 20:
                            case 0x15:
                            case 0x16:
                                value = 1;
                                break;

                            default:
                                errorCode = 9;
                                break;
                        }
                        this.m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, new object[] { component, value });
                        return true;
                    }
                }
                else if (cmdSubNr == 2)
                {
                    if (CmdClass == 0x18)
                    {
                        bool isOn = false;
                        switch (component)
                        {
                            // MSI is reported as MSI_A after rebuilding. It is therefore on only
                            // when enabled and the safety comparison passes, not merely when
                            // MSI_ENABLE is set.
                            case 8:
                                this.BuildStatus();
                                isOn = (this.m_Status & StatusBits.MSI_A) != 0;
                                break;

                            case 0x11:
                                isOn = (this.m_Status & StatusBits.Shutter1) != 0;
                                break;

                            case 0x12:
                                isOn = (this.m_Status & StatusBits.Shutter2) != 0;
                                break;

                            case 0x13:
                                isOn = (this.m_Status & StatusBits.Shutter3) != 0;
                                break;

                            case 20:
                                isOn = (this.m_Status & StatusBits.Shutter4) != 0;
                                break;

                            case 0x15:
                                isOn = (this.m_Status & StatusBits.Shutter5) != 0;
                                break;

                            case 0x16:
                                isOn = (this.m_Status & StatusBits.Shutter6) != 0;
                                break;

                            default:
                                errorCode = 9;
                                break;
                        }
                        // State is encoded as 2 for on and 1 for off.
                        this.m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, new object[] { component, isOn ? ((byte) 2) : ((byte) 1) });
                        return true;
                    }
                    if (CmdClass == 0x19)
                    {
                        // Only 2 switches on; any other value, including 0, switches off. The
                        // payload needs a second byte.
                        bool switchOn = dataBytes[1] == 2;
                        switch (component)
                        {
                            case 8:
                                // Changes MSI_ENABLE, then rebuilds so that MSI_A and MSI_B follow
                                // at once.
                                this.m_Status = switchOn ? (this.m_Status |= StatusBits.MSI_ENABLE) : (this.m_Status &= ~StatusBits.MSI_ENABLE);
                                this.BuildStatus();
                                break;

                            case 0x11:
                                this.m_Status = switchOn ? (this.m_Status |= StatusBits.Shutter1) : (this.m_Status &= ~StatusBits.Shutter1);
                                break;

                            case 0x12:
                                this.m_Status = switchOn ? (this.m_Status |= StatusBits.Shutter2) : (this.m_Status &= ~StatusBits.Shutter2);
                                break;

                            case 0x13:
                                this.m_Status = switchOn ? (this.m_Status |= StatusBits.Shutter3) : (this.m_Status &= ~StatusBits.Shutter3);
                                break;

                            case 20:
                                this.m_Status = switchOn ? (this.m_Status |= StatusBits.Shutter4) : (this.m_Status &= ~StatusBits.Shutter4);
                                break;

                            case 0x15:
                                this.m_Status = switchOn ? (this.m_Status |= StatusBits.Shutter5) : (this.m_Status &= ~StatusBits.Shutter5);
                                break;

                            case 0x16:
                                this.m_Status = switchOn ? (this.m_Status |= StatusBits.Shutter6) : (this.m_Status &= ~StatusBits.Shutter6);
                                break;

                            default:
                                errorCode = 9;
                                break;
                        }
                        // Echoes the requested state even for an unknown component, where error 9
                        // is set and the status is left untouched.
                        this.m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, errorCode, new object[] { component, switchOn ? ((byte) 2) : ((byte) 1) });
                        return true;
                    }
                }
            }
            else if (CmdNr == 0x54)
            {
                // 0x54 covers the status word, the configuration and the monitoring setup. Sub
                // numbers other than 2 and 0x1f fall out of the switch and return false.
                switch (cmdSubNr)
                {
                    case 2:
                        if (CmdClass == 0x18)
                        {
                            uint value = 0;
                            switch (component)
                            {
                                // Component 1 returns the rebuilt status as uint, component 0x10
                                // the safety configuration, and component 0x90 the value 4, on a
                                // Dirac2 bus only.
                                case 1:
                                    this.BuildStatus();
                                    value = (uint) this.m_Status;
                                    break;

                                case 0x10:
                                    value = this.m_SafetyConfiguration;
                                    break;

                                case 0x90:
                                    if (this.m_isDirac2)
                                    {
                                        value = 4;
                                    }
                                    else
                                    {
                                        errorCode = 9;
                                    }
                                    break;

                                default:
                                    errorCode = 9;
                                    break;
                            }
                            this.m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, new object[] { component, value });
                            return true;
                        }
                        // Sub 2 with any class other than 0x18 is not handled.
                        break;

                    case 0x1f:
                        // Classes 0x19 and 0x1b take the write path below and 0x18 takes the read
                        // path; any other class returns false.
                        if ((CmdClass != 0x1b) && (CmdClass != 0x19))
                        {
                            if (CmdClass == 0x18)
                            {
                                if (component != 1)
                                {
                                    errorCode = 9;
                                    if (CmdClass == 0x18)
                                    {
                                        this.m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, new object[] { component });
                                    }
                                }
                                else
                                {
                                    // Reports mode, time, CAN address and process id in the same
                                    // order in which a write supplies them.
                                    this.m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, new object[] { component, this.m_MonitoringMode, this.m_MonitoringTime, this.m_MonitoringCANAdr, this.m_MonitoringProcId });
                                }
                                return true;
                            }
                            break;
                        }
                        // Write path. Class 0x1b updates the settings just like 0x19 but sends no
                        // answer, and it still returns true, even for a wrong component.
                        if (component != 1)
                        {
                            errorCode = 9;
                            if (CmdClass == 0x19)
                            {
                                this.m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, errorCode, new object[] { component });
                            }
                        }
                        else
                        {
                            // Payload layout: byte 1 is the mode, the time is read from offset 2
                            // with ConvertCan29UShort, byte 4 is the target CAN address and byte 5
                            // the process id. At least six bytes are needed.
                            this.m_MonitoringMode = dataBytes[1];
                            this.m_MonitoringTime = MTBTool.ConvertCan29UShort(dataBytes, 2);
                            this.m_MonitoringCANAdr = dataBytes[4];
                            this.m_MonitoringProcId = dataBytes[5];
                            // Mode 0 stops the timer, mode 1 ticks every 1000 ms and mode 2 every
                            // 100 ms. Other mode values are stored but leave the timer as it was.
                            switch (this.m_MonitoringMode)
                            {
                                case 0:
                                    this.m_MonitoringTimer.Enabled = false;
                                    break;

                                case 1:
                                    this.m_MonitoringTimer.Interval = 1000.0;
                                    this.m_MonitoringTimer.Enabled = true;
                                    break;

                                case 2:
                                    this.m_MonitoringTimer.Enabled = true;
                                    this.m_MonitoringTimer.Interval = 100.0;
                                    break;
                            }
                            if (CmdClass == 0x19)
                            {
                                this.m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, errorCode, new object[] { component, this.m_MonitoringMode, this.m_MonitoringTime, this.m_MonitoringCANAdr, this.m_MonitoringProcId });
                            }
                        }
                        return true;
                }
            }
            else if (CmdNr == 0x56)
            {
                if ((cmdSubNr == 2) && (CmdClass == 0x18))
                {
                    // 0x56 sub 2 reads return the fixed value 0x3ff for any component.
                    ushort value = 0x3ff;
                    this.m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, new object[] { component, value });
                    return true;
                }
                // Sub 4 writes store byte 1 and echo it, and reads return the stored value. Other
                // classes fall through to false.
                if (cmdSubNr == 4)
                {
                    if (CmdClass == 0x19)
                    {
                        this.m_transimpedanz = dataBytes[1];
                        this.m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, errorCode, new object[] { component, this.m_transimpedanz });
                        return true;
                    }
                    if (CmdClass == 0x18)
                    {
                        this.m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, new object[] { component, this.m_transimpedanz });
                        return true;
                    }
                }
            }
            // Reached for any unrecognised combination of number, sub number or class; no answer
            // is sent.
            return false;
        }

        /// <summary>
        /// Layout of the 32-bit word sent as uint: shutters in bits 0-5, then MSI_B, MSI_A and
        /// MSI_ENABLE in bits 8-10. The safety inputs occupy bits 24-29 and SAFETY_SUM bit 31.
        /// </summary>
        [Flags]
        public enum StatusBits : uint
        {
            DoorSwitch = 0x4000000,
            Goettingen = 0x8000000,
            Inkubator = 0x10000000,
            MSI_A = 0x200,
            MSI_B = 0x100,
            MSI_ENABLE = 0x400,
            NormalModeCPLD = 0x20000000,
            NSAFETY_IN = 0x1000000,
            PSAFETY_IN = 0x2000000,
            SAFETY_SUM = 0x80000000,
            Shutter1 = 1,
            Shutter2 = 2,
            Shutter3 = 4,
            Shutter4 = 8,
            Shutter5 = 0x10,
            Shutter6 = 0x20
        }
    }
}
