/*
 * Simulates a tunable laser with a tunable and a fixed shutter that answers text commands.
 * ProcessCommand matches each command with its trailing CR removed, replies through
 * m_SimBase.StringAnswer and passes anything it does not recognise to the base class. The laser
 * state is a slowly ramping number in m_LaserPowerState: 0 is off, 25 is the pre-state, and 50 or
 * 60 is modelock in RUN or ALIGN mode. Start-up needs this order: ON, warm-up to 100, a GetStatus
 * poll at a settled 800 nm that raises the state to 25, then a second ON.
 */
using System;
using System.Xml;
using System.Reflection;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// m_Wavelength, m_WarmingUp, m_SimBase and m_InternalOptimizationIsOn are not declared here,
    /// so they are inherited members that this class shares with the base class's command handling.
    /// </summary>
    public class MTBSimLaserSpectraInSightDeepSee : MTBSimLaserSpectraBase
    {
        #region private members

        /// <summary>
        /// Gives the allowed GDD range for each wavelength and the moving GDD position; the DSMPOS
        /// commands read the position and the MTRMOV commands move it.
        /// </summary>
        private MTBSimGDDUnit m_GDDUnit;
        /// <summary>
        /// A power state of 0 means off, 25 the pre-state, 50 modelock in RUN and 60 modelock in
        /// ALIGN; values in between occur only while the state ramps. Its integer part is also
        /// copied into status bits 16 and up.
        /// </summary>
        private MTBSimSlowHardwareProperty m_LaserPowerState;
        /// <summary>
        /// Counts down from m_ServoTime to 0 after SERVO 0, one unit per second, and its
        /// TargetValueReached event turns optimization back on.
        /// </summary>
        private MTBSimSlowHardwareProperty m_ServoTimer;
        /// <summary>
        /// When false, the fixed shutter always reads as open and the IRSHUT set commands are
        /// refused.
        /// </summary>
        private bool m_IsDual;
        private bool m_TunableShutterIsOpen;
        private bool m_FixedShutterIsOpen;
        private bool m_IsOperatingModeRun;
        private bool m_IsKeyLocked;
        /// <summary>
        /// Sets the countdown length in seconds; SERVOTIME clamps it to 3600, which is the servo
        /// timer's maximum.
        /// </summary>
        private UInt32 m_ServoTime;

        #endregion

        #region constructor

        /// <summary>
        /// All SetGDDRangeForWavelength calls must come before m_GDDUnit.Initialize, because the
        /// unit throws on any range added after initialization. m_Wavelength must be initialized
        /// first because its value picks the starting GDD range.
        /// </summary>
        public MTBSimLaserSpectraInSightDeepSee(MTBSimBaseString simBase) : base(simBase)
        {
            m_IsDual = true;

            // tuning range
            m_Wavelength.Initialize(700.0, 680.0, 1300.0);
            // The full range of 680 to 1300 is 620 nm in 2 s, so each 100 ms step moves about 31
            // nm.
            m_Wavelength.DelayForFullRange = 2.0;  // Tuning takes max 2seconds - according to data sheet

            // GDD info - taken from spec
            m_GDDUnit = new MTBSimGDDUnit();
            // Each key is an integer wavelength and must be unique, with min below max.
            // Wavelengths between keys are interpolated linearly: 710 lies halfway between 700
            // (21, 53) and 720 (25, 57.8), which gives a minimum of 23.0 and a maximum of 55.4.
            m_GDDUnit.SetGDDRangeForWavelength(680, 16.0, 45.0);
            m_GDDUnit.SetGDDRangeForWavelength(690, 18.5, 49.0);
            m_GDDUnit.SetGDDRangeForWavelength(700, 21.0, 53.0);
            m_GDDUnit.SetGDDRangeForWavelength(720, 25.0, 57.8);
            m_GDDUnit.SetGDDRangeForWavelength(730, 27.0, 60.2);
            m_GDDUnit.SetGDDRangeForWavelength(740, 29.0, 62.6);
            m_GDDUnit.SetGDDRangeForWavelength(750, 31.0, 65.0);
            m_GDDUnit.SetGDDRangeForWavelength(760, 33.0, 67.4);
            m_GDDUnit.SetGDDRangeForWavelength(780, 37.0, 72.2);
            m_GDDUnit.SetGDDRangeForWavelength(790, 39.0, 74.6);
            m_GDDUnit.SetGDDRangeForWavelength(800, 41.0, 77.0);
            m_GDDUnit.SetGDDRangeForWavelength(810, 42.3, 78.5);
            m_GDDUnit.SetGDDRangeForWavelength(820, 43.6, 80.0);
            m_GDDUnit.SetGDDRangeForWavelength(830, 44.9, 81.5);
            m_GDDUnit.SetGDDRangeForWavelength(840, 46.2, 83.0);
            m_GDDUnit.SetGDDRangeForWavelength(850, 47.5, 84.5);
            m_GDDUnit.SetGDDRangeForWavelength(860, 48.8, 86.0);
            m_GDDUnit.SetGDDRangeForWavelength(870, 50.1, 87.5);
            m_GDDUnit.SetGDDRangeForWavelength(880, 51.4, 89.0);
            m_GDDUnit.SetGDDRangeForWavelength(900, 54.0, 92.0);
            m_GDDUnit.SetGDDRangeForWavelength(910, 55.0, 92.8);
            m_GDDUnit.SetGDDRangeForWavelength(920, 56.0, 93.6);
            m_GDDUnit.SetGDDRangeForWavelength(940, 58.0, 95.2);
            m_GDDUnit.SetGDDRangeForWavelength(950, 59.0, 96.0);
            m_GDDUnit.SetGDDRangeForWavelength(960, 60.0, 96.8);
            m_GDDUnit.SetGDDRangeForWavelength(980, 62.0, 98.4);
            m_GDDUnit.SetGDDRangeForWavelength(990, 63.0, 99.2);
            m_GDDUnit.SetGDDRangeForWavelength(1000, 64.0, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1030, 66.4, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1040, 67.2, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1050, 68.0, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1070, 69.6, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1080, 70.4, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1100, 72.0, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1110, 72.6, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1150, 75.0, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1200, 78.0, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1210, 78.6, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1220, 79.2, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1230, 79.8, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1240, 80.4, 100.0);
            m_GDDUnit.SetGDDRangeForWavelength(1250, 81.0, 100.0);
            // The first and last keys (680 and 1300) match the tuning limits, so every wavelength
            // the laser can tune to has a GDD range.
            m_GDDUnit.SetGDDRangeForWavelength(1300, 84.0, 100.0);

            // The starting position is the middle of the range at 700 nm, (21 + 53) / 2 = 37. The
            // slow property itself spans the overall table range of 16 to 100.
            m_GDDUnit.Initialize((int)m_Wavelength.Value);
            // Setting this recomputes the step size over the overall range: 84 units in 5 s is
            // 1.68 per 100 ms step.
            m_GDDUnit.DelayForFullRange = 5.0;          // as seen on hardware

            m_LaserPowerState = new MTBSimSlowHardwareProperty();
            // The range is 0 to 60 covered in 2 s, so each 100 ms step moves the state by 3 units.
            m_LaserPowerState.Initialize(0.0, 0.0, 60.0);
            m_LaserPowerState.DelayForFullRange = 2.0;  // as seen on hardware

            m_TunableShutterIsOpen = false;
            m_FixedShutterIsOpen = false;

            m_ServoTimer = new MTBSimSlowHardwareProperty();
            // A full range of 3600 in 3600 s moves 0.1 per 100 ms step. That is one unit per
            // second, so the value reads as the seconds left.
            m_ServoTimer.Initialize(0.0, 0.0, 3600.0);    // secs
            m_ServoTimer.DelayForFullRange = 3600.0;
            m_ServoTimer.TargetValueReached += new EventHandler(m_ServoTimer_TargetValueReached);
            m_ServoTime = 600;

            m_IsOperatingModeRun = true;        // initial operating range is RUN mode
            m_IsKeyLocked = false;              // keylock is off initially, laser can be switched on
        }

        /// <summary>
        /// Pump dither is activated after correct servo time
        /// </summary>
        void m_ServoTimer_TargetValueReached(object sender, EventArgs e)
        {
            // This runs when the countdown reaches zero. When the target is reached by a timer
            // step, it runs on the timer's thread and not on the thread handling commands.
            m_InternalOptimizationIsOn = true;
        }

        #endregion

        #region public methods

        public override void InitFromXML(XmlNode node)
        {
            // don't initialize - already done in constructor
        }

        #endregion

        #region protected methods

        public override bool ProcessCommand(string cmd, short procID)
        {
            // Only trailing carriage returns are removed. The case labels below match exactly, so
            // case and inner spaces must be exact.
            var trimmedCmd = cmd.TrimEnd('\r');

            switch (trimmedCmd)
            {
                // commands without parameter are polling
                case "*IDN?":
                    m_SimBase.StringAnswer("Spectra-Physics, InSight DeepSee, 1196/, 0180-1.01.83/ 175-1.00.15/TN00001004", procID);
                    return true;
                case "READ:PCTW?":
                case "READ:PCTWARMEDUP?":
                    // Formats with invariant culture and no decimals, so the reply is "100" and
                    // never "100,0".
                    m_SimBase.StringAnswer(m_WarmingUp.Value.ToString("F0", System.Globalization.CultureInfo.InvariantCulture), procID);
                    return true;
                case "WAV:MIN?":
                case "WAVELENGTH:MIN?":
                    m_SimBase.StringAnswer(m_Wavelength.MinValue.ToString("F0", System.Globalization.CultureInfo.InvariantCulture), procID);
                    return true;
                case "WAV:MAX?":
                case "WAVELENGTH:MAX?":
                    m_SimBase.StringAnswer(m_Wavelength.MaxValue.ToString("F0", System.Globalization.CultureInfo.InvariantCulture), procID);
                    return true;
                case "READ:POW?":
                case "READ:POWER?":
                    // In RUN at modelock 50, the first term is (50 - 25) / 25 * 2 = 2.0 and the
                    // second block is skipped, which gives 2.00 to 2.99. In ALIGN at 60, only the
                    // second block runs: (60 - 50) / 10 * 0.2 = 0.2, which gives 0.20 to 1.19.
                    double pow = 0.0;

                    if (m_IsOperatingModeRun && (m_LaserPowerState.Value >= 25.0))
                    {
                        pow += ((m_LaserPowerState.Value - 25.0) / (50.0 - 25.0)) * 2.0;
                        // The fractional part of the tick count in seconds adds a jitter of 0 to
                        // just under 1 while Environment.TickCount is non-negative.
                        double fraction = (double)Environment.TickCount / 1000.0;
                        pow += fraction - Math.Truncate(fraction);
                    }

                    if ((m_LaserPowerState.Value > 50.0))
                    {
                        pow += ((m_LaserPowerState.Value - 50.0) / (60.0 - 50.0)) * 0.2;
                        double fraction = (double)Environment.TickCount / 1000.0;
                        pow += fraction - Math.Truncate(fraction);
                    }

                    m_SimBase.StringAnswer(pow.ToString("F2", System.Globalization.CultureInfo.InvariantCulture), procID);
                    return true;
                case "READ:WAV?":
                case "READ:WAVELENGTH?":
                    m_SimBase.StringAnswer(m_Wavelength.Value.ToString("F0", System.Globalization.CultureInfo.InvariantCulture), procID);
                    return true;
                case "SHUT?":
                case "SHUTTER?":
                    m_SimBase.StringAnswer(m_TunableShutterIsOpen ? "1" : "0", procID);
                    return true;
                case "IRSHUT?":
                case "IRSHUTTER?":
                    // In a mono setup the fixed shutter always reports open.
                    m_SimBase.StringAnswer((!m_IsDual || m_FixedShutterIsOpen) ? "1" : "0", procID);
                    return true;
                case "OFF":
                    // Reset jumps straight to 0 with no ramp and does not raise
                    // TargetValueReached.
                    m_LaserPowerState.Reset(0.0);
                    m_WarmingUp.Reset(0.0);
                    m_TunableShutterIsOpen = false;
                    m_FixedShutterIsOpen = false;
                    return true;
                case "ON":
                    // Starting the laser should also reset the problem
                    m_ServoTimer.Reset(0.0);
                    m_InternalOptimizationIsOn = true;

                    // switching the laser on can't happen in key lock mode
                    if (m_IsKeyLocked)
                    {
                        log.Warn("Keylocked - laser can't be switched on");
                        return true;
                    }

                    // first switch on gets us warmup mode...
                    if (m_WarmingUp.Value == 0.0)
                    {
                        // The first ON from cold only starts the warm-up; how fast it reaches 100
                        // is set by m_WarmingUp itself.
                        m_WarmingUp.Value = 100.0;
                        return true;
                    }

                    // don't switch the laser on if warming up isn't complete
                    if (m_WarmingUp.Value < 100.0)
                    {
                        // Any ON sent while warm-up is between 0 and 100 is ignored.
                        return true;
                    }

                    // if the laser is warmed up the next switch on gets us the pre-state
                    if (!m_TunableShutterIsOpen && !m_FixedShutterIsOpen && m_LaserPowerState.Value == 25.0 && m_Wavelength.Value == 800.0)
                    {
                        // Starting from 25 at 3 units per step, 50 is reached after 9 steps, about
                        // 0.9 s.
                        m_LaserPowerState.Value = m_IsOperatingModeRun ? 50.0 : 60.0;
                    }
                    else
                    {
                        log.Warn("Can't switch on laser - you must wait for laser state 25, tune to 800 and keep shutters closed");
                    }

                    return true;
                case "CONT:SLMIN?":
                case "CONTROL:SLMIN?":
                case "CONT:SLMINIMUM?":
                case "CONTROL:SLMINIMUM?":
                    // Refreshes the current range before reading it. The cast truncates, so 799.9
                    // nm uses the range for 799 nm.
                    m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                    m_SimBase.StringAnswer(m_GDDUnit.CurrentMin.ToString("F2", System.Globalization.CultureInfo.InvariantCulture), procID);
                    return true;
                case "CONT:SLMAX?":
                case "CONTROL:SLMAX?":
                case "CONT:SLMAXIMUM?":
                case "CONTROL:SLMAXIMUM?":
                    m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                    m_SimBase.StringAnswer(m_GDDUnit.CurrentMax.ToString("F2", System.Globalization.CultureInfo.InvariantCulture), procID);
                    return true;
                case "CONT:DSMPOS?":
                case "CONTROL:DSMPOS?":
                case "CONT:DSMPOSITION?":
                case "CONTROL:DSMPOSITION?":
                    // Reports the current position, which may still be moving, and not the target.
                    // This throws if the GDD unit was not initialized.
                    m_SimBase.StringAnswer(m_GDDUnit.GDDPosition.ToString("F2", System.Globalization.CultureInfo.InvariantCulture), procID);
                    return true;
                case "MODE?":
                    m_SimBase.StringAnswer(m_IsOperatingModeRun ? "RUN" : "ALIGN", procID);
                    return true;
                case "SERVO?":
                case "READ:SERVO?":
                    m_SimBase.StringAnswer(m_InternalOptimizationIsOn ? "1" : "0", procID);
                    return true;
                case "SERVOTIME?":
                    // Returns the configured countdown length, while READ:SERVOTIME? below returns
                    // the seconds still left.
                    m_SimBase.StringAnswer(m_ServoTime.ToString(System.Globalization.CultureInfo.InvariantCulture), procID);
                    return true;
                case "READ:SERVOTIME?":
                    m_SimBase.StringAnswer(m_ServoTimer.Value.ToString("F0", System.Globalization.CultureInfo.InvariantCulture), procID);
                    return true;
                case "OPTIONS?":
                    m_SimBase.StringAnswer(m_IsDual ? "1" : "0", procID);
                    return true;
                case "SHUTDOWN":
                    // do nothing here, just wait
                    return true;
                default:
                     // otherwise commands with parameter
                    // SHUTTER 1 ...
                    if (trimmedCmd.StartsWith("SHUT ") || trimmedCmd.StartsWith("SHUTTER "))
                    {
                        // Only the exact strings "1" and "0" are accepted as parameters.
                        var param = GetParameter(trimmedCmd);
                        if (param == "1")
                        {
                            // Opening before modelock is allowed and only logs a warning. The
                            // modelock value depends on the mode: 50 in RUN and 60 in ALIGN.
                            if (m_LaserPowerState.Value != (m_IsOperatingModeRun ? 50.0 : 60.0))
                            {
                                log.Warn("Don't open tunable shutter before reaching modelock");
                            }
                            m_TunableShutterIsOpen = true;
                        }
                        else if (param == "0")
                        {
                            m_TunableShutterIsOpen = false;
                        }
                        else
                        {
                            log.ErrorFormat("Missing or wrong parameter for SHUT: {0}", trimmedCmd);
                        }
                        return true;
                    }

                    // IRSHUTTER 0 ...
                    if (trimmedCmd.StartsWith("IRSHUT ") || trimmedCmd.StartsWith("IRSHUTTER "))
                    {
                        // In a mono setup the fixed shutter cannot be switched, so it is refused
                        // before the parameter is read.
                        if (!m_IsDual)
                        {
                            log.Warn("Can't set fixed shutter - mono configuration.");
                            return true;
                        }
                        var param = GetParameter(trimmedCmd);
                        if (param == "1")
                        {
                            if (m_LaserPowerState.Value != (m_IsOperatingModeRun ? 50.0 : 60.0))
                            {
                                log.Warn("Don't open fixed shutter before reaching modelock");
                            }
                            m_FixedShutterIsOpen = true;
                        }
                        else if (param == "0")
                        {
                            m_FixedShutterIsOpen = false;
                        }
                        else
                        {
                            log.ErrorFormat("Missing or wrong parameter for IRSHUT: {0}", trimmedCmd);
                        }
                        return true;
                    }

                    // CONT:MTRMOV 1200...
                    if (trimmedCmd.StartsWith("CONT:MTRMOV ") || trimmedCmd.StartsWith("CONTROL:MTRMOV "))
                    {
                        var s = GetParameter(trimmedCmd);
                        double position = 0.0;
                        // Parses with invariant culture and allows thousands separators, so
                        // "1,200.5" becomes 1200.5.
                        if ((s.Length > 0) && Double.TryParse(s, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out position))
                        {
                            // Refreshes the range first so that the setter checks the position
                            // against the current wavelength.
                            m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                            try
                            {
                                // The setter's ArgumentOutOfRangeException derives from
                                // ArgumentException and is caught below. At 800 nm the range is 41
                                // to 77, so MTRMOV 80 logs an error and leaves the position
                                // unchanged.
                                m_GDDUnit.GDDPosition = position;
                            }
                            catch (ArgumentException)
                            {
                                log.ErrorFormat("GDD position out of range: {0}, current range is [{1}, {2}]", trimmedCmd, m_GDDUnit.CurrentMin, m_GDDUnit.CurrentMax);
                            }
                        }
                        else
                        {
                            log.ErrorFormat("Missing or wrong parameter for MTRMOV: {0}", trimmedCmd);
                        }
                        return true;
                    }

                    // MODE RUN ...
                    if (trimmedCmd.StartsWith("MODE "))
                    {
                        var param = GetParameter(trimmedCmd);
                        if (param == "RUN")
                        {
                            m_IsOperatingModeRun = true;
                            // Only a state above the pre-state is moved. For example, switching to
                            // ALIGN while at 50 ramps the state to 60.
                            if (m_LaserPowerState.Value > 25.0)
                            {
                                m_LaserPowerState.Value = 50.0;
                            }
                        }
                        else if (param == "ALIGN")
                        {
                            m_IsOperatingModeRun = false;
                            if (m_LaserPowerState.Value > 25.0)
                            {
                                m_LaserPowerState.Value = 60.0;
                            }
                        }
                        else
                        {
                            log.ErrorFormat("Missing or wrong parameter for MODE: {0}", trimmedCmd);
                        }
                        return true;
                    }

                    // SERVO ...
                    if (trimmedCmd.StartsWith("SERVO "))
                    {
                        var param = GetParameter(trimmedCmd);
                        if (param == "0")
                        {
                            // if the laser is in a failure mode already don't reset the servo timer
                            // if the laser isn't in modelock don't reset the servo timer
                            if (m_ServoTimer.Value > 0.0 || m_LaserPowerState.Value != 50.0)
                            {
                                log.Warn("Can't deactivate pump dither - already deactivated or not modelocked");
                            }
                            else
                            {
                                m_InternalOptimizationIsOn = false;  // deactivate the pump dither
                                // Reset must come first so that the ramp starts at m_ServoTime.
                                // With the default of 600 at one unit per second, the handler runs
                                // after 600 s.
                                m_ServoTimer.Reset(m_ServoTime); // count to falure state
                                m_ServoTimer.Value = 0.0; // and go there
                            }
                        }
                        else if (param == "1")
                        {
                            m_InternalOptimizationIsOn = true;  // reactivate the pump dither
                            // Reset stops any running countdown and does not raise the event, so
                            // the handler does not run.
                            m_ServoTimer.Reset(0.0);  // reset timer
                        }
                        else
                        {
                            log.ErrorFormat("Missing or wrong parameter for SERVO: {0}", trimmedCmd);
                        }
                        return true;
                    }

                    // SERVOTIME ...
                    if (trimmedCmd.StartsWith("SERVOTIME "))
                    {
                        var param = GetParameter(trimmedCmd);
                        UInt32 s = 0;
                        if ((param.Length > 0) && UInt32.TryParse(param, out s))
                        {
                            // UInt32.TryParse rejects negative numbers. For example, "SERVOTIME
                            // 5000" stores 3600, because Reset(m_ServoTime) would throw above the
                            // timer's maximum.
                            m_ServoTime = ((s > 3600) ? 3600 : s);
                        }
                        else
                        {
                            log.ErrorFormat("Missing or wrong parameter for SERVOTIME: {0}", trimmedCmd);
                        }
                        return true;
                    }

                    // can we handle the command in the abstract class?
                    return base.ProcessCommand(cmd, procID);
            }
        }

        /// <summary>
        /// Re-centres the GDD on the new range, for example (41 + 77) / 2 = 59 at 800 nm, then
        /// clears the servo countdown and turns optimization on before the base class handles the
        /// tune.
        /// </summary>
        protected override void OnTuneToWavelength(int wavelength)
        {
            m_GDDUnit.OnTuneToWavelength(wavelength);
            m_ServoTimer.Reset(0.0);
            m_InternalOptimizationIsOn = true;
            
            base.OnTuneToWavelength(wavelength);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Besides building the status word, this changes state: it raises 0 to the pre-state, so
        /// start-up only moves forward while status is being polled.
        /// </summary>
        protected override UInt32 GetStatus()
        {
            UInt32 status = 0;

            // first we must care about the hardware key lock
            if (m_IsKeyLocked)
            {
                // Key lock forces the laser off on every poll and reports only bit 10, plus bit 3
                // in a mono setup.
                m_WarmingUp.Reset(0.0);
                m_LaserPowerState.Reset(0.0);
                status = 1 << 10;
                if (!m_IsDual)
                {
                    status |= 1 << 3;
                }
                return status;
            }

            // laser is warmed up and 800nm is set -> switch to pre-state, equals IsDevicePresent in the old ME
            if ((m_WarmingUp.Value == 100.0) && (m_LaserPowerState.Value == 0.0) && !m_Wavelength.IsBusy && (m_Wavelength.Value == 800.0))
            {
                // Ramps from 0 to 25 at 3 units per step, which takes 9 steps or about 0.9 s. The
                // wavelength must be exactly 800 and settled.
                m_LaserPowerState.Value = 25.0;
            }

            // set status bits
            if (m_LaserPowerState.Value > 25.0)
            {
                // Bit 0 is set for any state above the pre-state, including while the state ramps
                // toward modelock.
                status |= 1;
            }

            // Bit 1 is set only at the exact modelock value for the current mode.
            if (m_IsOperatingModeRun && (m_LaserPowerState.Value == 50.0))
            {
                status |= 1 << 1;      // laser is modelocked - we can query its power
            }

            if (!m_IsOperatingModeRun && (m_LaserPowerState.Value == 60.0))
            {
                status |= 1 << 1;      // laser is modelocked - we can query its power
            }

            if (m_InternalOptimizationIsOn)
            {
                status |= 1 << 5;      // servo is on -> pump dither is activated
            }

            // The integer part of the state goes into bits 16 and up. In RUN at 50 with the servo
            // on, both shutters closed and a dual setup, the status is 0x320000 | 0x23 = 0x320023.
            UInt32 errorState = (UInt32)(m_LaserPowerState.Value);
            status |= errorState << 16;

            if (m_TunableShutterIsOpen)
            {
                status |= 1 << 2;
            }

            // A mono setup always reports bit 3, matching the IRSHUT? answer.
            if (!m_IsDual || m_FixedShutterIsOpen)
            {
                status |= 1 << 3;
            }
            
            return status;
        }

        #endregion

        #region logging

        /// <summary>
        /// The logger is named after the declaring type, which here is this class.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
