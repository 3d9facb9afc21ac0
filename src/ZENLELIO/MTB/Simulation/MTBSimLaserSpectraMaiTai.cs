/*
 * Simulates a tunable pulsed laser's text command protocol on top of MTBSimLaserSpectraBase.
 * ProcessCommand strips a trailing carriage return, answers fixed queries in a switch, then
 * matches set commands by prefix, and passes anything left over to the base class. The warm-up,
 * modelocker, shutter, power mode, dither flag, GDD unit and remote flag are shared by the
 * commands and by GetStatus, which packs them into a status word. Startup needs repeated ON
 * commands: the first raises warm-up, and modelock only engages once warm-up is 100, the shutter
 * is closed and the wavelength truncates to 800.
 */
using System;
using System.Xml;
using System.Text;
using System.Globalization;
using System.Reflection;
using log4net;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Each command returns true once handled, even when its parameter is rejected; only text that
    /// matches no case here reaches base.ProcessCommand.
    /// </summary>
    public class MTBSimLaserSpectraMaiTai : MTBSimLaserSpectraBase
    {
        /// <summary>
        /// Modelock state, set up over 0 to 1; a value of exactly 1 counts as locked in GetStatus
        /// and in the SHUT check.
        /// </summary>
        MTBSimSlowHardwareProperty m_Modelocker;
        /// <summary>
        /// Reported by MODE? and only ever set to "POW" or "PPOW".
        /// </summary>
        string m_PowerMode;
        bool m_ShutterIsOpen;
        /// <summary>
        /// Holds the DeepSee position together with its soft limits for each wavelength, and is
        /// kept in step with m_Wavelength on tuning and before each limit check.
        /// </summary>
        MTBSimGDDUnit m_GDDUnit;
        /// <summary>
        /// Only stored and reported here; the REMWAV query and set commands are the only code in
        /// this class that touches it.
        /// </summary>
        bool m_IsRemoteEnabled;                // enables/disables software remote wavelength switch-over

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MTBSimLaserSpectraMaiTai(MTBSimBaseString simBase)
            : base(simBase)
        {
            // Starting wavelength 700 with bounds 690 and 1040, which WAV:MIN? and WAV:MAX?
            // report.
            m_Wavelength.Initialize(700, 690, 1040);
            m_Wavelength.DelayForFullRange = 5;
            m_Modelocker = new MTBSimSlowHardwareProperty();
            m_Modelocker.Initialize(0, 0, 1);
            m_Modelocker.DelayForFullRange = 2;
            m_ShutterIsOpen = false;
            m_PowerMode = "POW";
            m_GDDUnit = new MTBSimGDDUnit();
            // Min and max GDD pairs keyed by wavelength; the keys are not evenly spaced (there is
            // no 770, 870 or 1010 to 1030 entry).
            m_GDDUnit.SetGDDRangeForWavelength(690, 6.7, 33.2);
            m_GDDUnit.SetGDDRangeForWavelength(700, 9.45, 36.2);
            m_GDDUnit.SetGDDRangeForWavelength(710, 12.2, 39.2);
            m_GDDUnit.SetGDDRangeForWavelength(720, 14.95, 42.2);
            m_GDDUnit.SetGDDRangeForWavelength(730, 17.7, 45.2);
            m_GDDUnit.SetGDDRangeForWavelength(740, 20.45, 48.2);
            m_GDDUnit.SetGDDRangeForWavelength(750, 23.2, 51.2);
            m_GDDUnit.SetGDDRangeForWavelength(760, 25.3, 53.5);
            m_GDDUnit.SetGDDRangeForWavelength(780, 29.5, 58.1);
            m_GDDUnit.SetGDDRangeForWavelength(790, 31.6, 60.4);
            m_GDDUnit.SetGDDRangeForWavelength(800, 33.7, 62.7);
            m_GDDUnit.SetGDDRangeForWavelength(810, 35.4, 64.6);
            m_GDDUnit.SetGDDRangeForWavelength(820, 37.1, 66.5);
            m_GDDUnit.SetGDDRangeForWavelength(830, 38.8, 68.4);
            m_GDDUnit.SetGDDRangeForWavelength(840, 40.5, 70.3);
            m_GDDUnit.SetGDDRangeForWavelength(850, 42.2, 72.2);
            m_GDDUnit.SetGDDRangeForWavelength(860, 43.6, 73.7);
            m_GDDUnit.SetGDDRangeForWavelength(880, 46.4, 76.7);
            m_GDDUnit.SetGDDRangeForWavelength(900, 49.2, 79.7);
            m_GDDUnit.SetGDDRangeForWavelength(920, 51.6, 82.5);
            m_GDDUnit.SetGDDRangeForWavelength(950, 55.2, 86.7);
            m_GDDUnit.SetGDDRangeForWavelength(960, 56.2, 87.7);
            m_GDDUnit.SetGDDRangeForWavelength(980, 58.2, 89.7);
            m_GDDUnit.SetGDDRangeForWavelength(1000, 60.2, 91.7);
            m_GDDUnit.SetGDDRangeForWavelength(1040, 64.2, 94.7);
            // The table is filled first, so the unit already has limits when it gets the starting
            // wavelength, truncated to int.
            m_GDDUnit.Initialize((int)m_Wavelength.Value);
            m_GDDUnit.DelayForFullRange = 5;
            m_IsRemoteEnabled = true;
        }

        /// <summary>
        /// Only a child element "Speed" whose text is exactly "sluggish" changes anything, raising
        /// four delays above the constructor values; any other text or a missing element keeps the
        /// defaults.
        /// </summary>
        public override void InitFromXML(XmlNode node)
        {
            try
            {
                XmlNode nSpeed = node["Speed"];
                if (nSpeed != null)
                {
                    if (nSpeed.InnerText.Equals("sluggish"))
                    {
                        m_WarmingUp.DelayForFullRange = 7;
                        m_Modelocker.DelayForFullRange = 3;
                        m_Wavelength.DelayForFullRange = 10;
                        m_GDDUnit.DelayForFullRange = 10;
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("MTBSimLaserSpectraMaiTai: Error in configuration: {0}", ex.Message);
            }
        }

        public override bool ProcessCommand(string cmd, short procID)
        {
            // Only carriage returns at the end are removed, so "SHUT?\r" matches but "SHUT? " or a
            // trailing line feed does not.
            string cmdStr = cmd.TrimEnd('\r');
            double reply;
            switch (cmdStr)
            {
                case "*IDN?":
                    // Fixed identification reply that does not depend on any state.
                    m_SimBase.StringAnswer("Spectra Physics,MaiTai,20052/50008/50008,0245-2.00.28 / CD00000019 / 214-00.003.035", procID);
                    return true;
                case "READ:PCTW?":
                case "READ:PCTWARMEDUP?":
                    m_SimBase.StringAnswer(m_WarmingUp.Value.ToString("F2", CultureInfo.InvariantCulture) + "%", procID);
                    return true;
                case "WAV:MIN?":
                case "WAVELENGTH:MIN?":
                    m_SimBase.StringAnswer(m_Wavelength.MinValue.ToString("F3", CultureInfo.InvariantCulture) + "nm", procID);
                    return true;
                case "WAV:MAX?":
                case "WAVELENGTH:MAX?":
                    m_SimBase.StringAnswer(m_Wavelength.MaxValue.ToString("F3", CultureInfo.InvariantCulture) + "nm", procID);
                    return true;
                // Zero unless modelocked; otherwise the modelocker value plus a small jitter taken
                // from the clock.
                case "READ:POW?":
                case "READ:POWER?":
                    reply = 0;
                    if (m_Modelocker.Value > 0)
                    {
                        reply += m_Modelocker.Value;
                        // Millisecond is 0 to 999, so sec is 0 to 0.0999 and truncation removes
                        // nothing; at 537 ms a locked laser reports "1.05370W".
                        double sec = DateTime.Now.Millisecond / 10000.0;
                        reply += sec - Math.Truncate(sec);
                    }
                    m_SimBase.StringAnswer(reply.ToString("F5", CultureInfo.InvariantCulture) + "W", procID);
                    return true;
                case "READ:PLAS:POW?":
                case "READ:PLASER:POW?":
                case "READ:PLASER:POWER?":
                case "READ:PLAS:POWER?":
                    // Warm-up contributes a tenth of its value, so a half warmed, unlocked laser
                    // reports 5.000W.
                    reply = m_WarmingUp.Value / 10;
                    if (m_Modelocker.Value > 0)
                    {
                        reply += m_Modelocker.Value * 2;
                        // Here sec is 0 to 99.9 and only its fractional tenth remains; at 537 ms,
                        // fully warmed and locked, the reply is 10 + 2 + 0.7 = "12.700W".
                        double sec = DateTime.Now.Millisecond / 10.0;
                        reply += sec - Math.Truncate(sec);
                    }
                    m_SimBase.StringAnswer(reply.ToString("F3", CultureInfo.InvariantCulture) + "W", procID);
                    return true;
                case "READ:WAV?":
                case "READ:WAVELENGTH?":
                    m_SimBase.StringAnswer(m_Wavelength.Value.ToString("F0", CultureInfo.InvariantCulture) + "nm", procID);
                    return true;
                case "SHUT?":
                case "SHUTTER?":
                    m_SimBase.StringAnswer((m_ShutterIsOpen) ? "1" : "0", procID);
                    return true;
                // Both properties are reset to 0, so the next ON starts the warm-up sequence
                // again.
                case "OFF":
                    m_Modelocker.Reset(0);
                    m_WarmingUp.Reset(0);
                    return true;
                // Each ON advances at most one stage, so a client repeats ON until GetStatus
                // reports locked.
                case "ON":
                    if (m_WarmingUp.Value == 0)
                    {
                        // Only from exactly 0 is warm-up set to 100; any ON while the value sits
                        // between 0 and 100 returns without a change.
                        m_WarmingUp.Value = 100;
                        return true;
                    }
                    if (m_WarmingUp.Value < 100)
                    {
                        return true; // warming up
                    }
                    if (m_Modelocker.Value == 0)
                    {// switch on modelock
                        // The wavelength is truncated, so anything from 800.0 up to just below 801
                        // passes; an open shutter or another wavelength only logs a warning, and
                        // modelock stays 0.
                        if (!m_ShutterIsOpen && (int)m_Wavelength.Value == 800)
                        {
                            m_Modelocker.Value = 1;
                        }
                        else
                        {
                            log.Warn("Can't switch on laser: You must tune to 800 and keep the shutters closed");
                        }
                    }
                    return true;
                case "MODE?":
                    m_SimBase.StringAnswer(m_PowerMode, procID);
                    return true;
                case "PDITHER?":
                    m_SimBase.StringAnswer(m_InternalOptimizationIsOn ? "1" : "0", procID);
                    return true;

                //SoftLimit
                case "CONT:SLMIN?":
                case "CONTROL:SLMIN?":
                case "CONT:SLMINIMUM?":
                case "CONTROL:SLMINIMUM?":
                    // The unit is given the current truncated wavelength before the limit is read
                    // so CurrentMin belongs to that wavelength; the 800 nm table pair, for
                    // example, is 33.7 to 62.7.
                    if (m_GDDUnit != null)
                    {
                        m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                        m_SimBase.StringAnswer(m_GDDUnit.CurrentMin.ToString("F2", CultureInfo.InvariantCulture) + " DeepSee SoftLimit", procID);
                        return true;
                    }
                    // If the GDD unit were null, the command would drop to the prefix checks and
                    // then to the base class.
                    break;
                case "CONT:SLMAX?":
                case "CONTROL:SLMAX?":
                case "CONT:SLMAXIMUM?":
                case "CONTROL:SLMAXIMUM?":
                    if (m_GDDUnit != null)
                    {
                        m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                        m_SimBase.StringAnswer(m_GDDUnit.CurrentMax.ToString("F2", CultureInfo.InvariantCulture) + " DeepSee SoftLimit", procID);
                        return true;
                    }
                    break;

                case "CONT:DSMPOS?":
                case "CONTROL:DSMPOS?":
                case "CONT:DSMPOSITION?":
                case "CONTROL:DSMPOSITION?":
                    if (m_GDDUnit != null)
                    {
                        // Reports the stored position without refreshing the wavelength first,
                        // unlike the limit queries.
                        m_SimBase.StringAnswer(m_GDDUnit.GDDPosition.ToString("F2", CultureInfo.InvariantCulture) + " percent: Current DS position", procID);
                        return true;
                    }
                    break;
                case "CONT:REMWAV?":
                case "CONTROL:REMWAV?":
                case "CONT:REMWAVELENGTHCHANGE?":
                case "CONTROL:REMWAVELENGTHCHANGE?":
                    if (m_GDDUnit != null)
                    {
                        m_SimBase.StringAnswer((m_IsRemoteEnabled) ? "1" : "0", procID);
                        return true;
                    }
                    break;
            }

            // Prefix checks run only after the switch, so the query forms with "?" never reach
            // them; the trailing space separates a set command from its query.
            if (cmdStr.StartsWith("SHUT ") || cmdStr.StartsWith("SHUTTER "))
            {
                string param = GetParameter(cmdStr);
                if (param == "1")
                {
                    // Opening before lock is allowed and only logged, but an open shutter then
                    // blocks ON from engaging modelock.
                    if (m_Modelocker.Value != 1)
                    {
                        log.Warn("Don't open shutter before reaching modelock");
                    }
                    m_ShutterIsOpen = true;
                    return true;
                }
                else if (param == "0")
                {
                    m_ShutterIsOpen = false;
                    return true;
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for SHUT: {0}", cmdStr);
                    return true;
                }
            }

            // Accepted for protocol compatibility only; neither value changes any state here.
            if (cmdStr.StartsWith("CONT:MLEN ") || cmdStr.StartsWith("CONTROL:MLEN ") ||
                cmdStr.StartsWith("CONT:MLENABLE ") || cmdStr.StartsWith("CONTROL:MLENABLE "))
            {
                string param = GetParameter(cmdStr);
                if (param == "0")
                {
                    log.Warn("Mode locker is disabled - is this intended?");
                    return true;
                }
                else if (param == "1")
                {
                    return true;
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for MLEN: {0}", cmdStr);
                    return true;
                }
            }
            if (cmdStr.StartsWith("MODE "))
            {
                string param = GetParameter(cmdStr);
                // The comparison is case-sensitive, so "pow" is rejected and the previous mode is
                // kept.
                if (param == "POW" || param == "PPOW")
                {
                    m_PowerMode = param;
                    return true;
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for MODE: {0}", cmdStr);
                    return true;
                }
            }
            // Sets the internal optimization flag that PDITHER? and bit 32 of GetStatus report.
            if (cmdStr.StartsWith("PDITHER "))
            {
                string param = GetParameter(cmdStr);
                if (param == "0")
                {
                    m_InternalOptimizationIsOn = false;
                    return true;
                }
                else if (param == "1")
                {
                    m_InternalOptimizationIsOn = true;
                    return true;
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for PDITHER: {0}", cmdStr);
                    return true;
                }
            }
            if (m_GDDUnit != null)
            {
                if (cmdStr.StartsWith("CONT:MTRMOV ") || cmdStr.StartsWith("CONTROL:MTRMOV "))
                {
                    string param = GetParameter(cmdStr);
                    double dvalue = 0;
                    // Parsing is invariant and accepts exponents and thousands separators, so
                    // "1,000" becomes 1000; an empty or unparsable parameter only logs an error.
                    if (param.Length > 0 && double.TryParse(param, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dvalue))
                    {

                        StringBuilder sb = new StringBuilder();
                        // The reply always echoes the requested value, even when the position is
                        // clamped afterwards.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F2} percent: mtrmov commanded", dvalue);

                        // The limits have to match the present wavelength before the position is
                        // set, since the catch below compares against CurrentMin and CurrentMax.
                        m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                        try
                        {
                            m_GDDUnit.GDDPosition = dvalue;
                        }
                        catch (ArgumentException aex)
                        {
                            if (dvalue < m_GDDUnit.CurrentMin)
                            {
                                m_GDDUnit.GDDPosition = m_GDDUnit.CurrentMin;
                                sb.AppendFormat(CultureInfo.InvariantCulture, ", Soft limited at {0:F2}", m_GDDUnit.CurrentMin);
                                log.WarnFormat("GDD position out of range: {0}, current range is [{1}, {2}], current wavelength is {3} nm, clamped to minimum",
                                    cmdStr, m_GDDUnit.CurrentMin, m_GDDUnit.CurrentMax, m_Wavelength.Value);
                            }
                            else if (dvalue > m_GDDUnit.CurrentMax)
                            {
                                m_GDDUnit.GDDPosition = m_GDDUnit.CurrentMax;
                                sb.AppendFormat(CultureInfo.InvariantCulture, ", Soft limited at {0:F2}", m_GDDUnit.CurrentMax);
                                log.WarnFormat("GDD position out of range: {0}, current range is [{1}, {2}], current wavelength is {3} nm, clamped to maximum",
                                    cmdStr, m_GDDUnit.CurrentMin, m_GDDUnit.CurrentMax, m_Wavelength.Value);
                            }
                            else
                            {
                                // A rejection with the value inside the limits is not handled here
                                // and propagates out of ProcessCommand.
                                throw aex;
                            }
                        }

                        m_SimBase.StringAnswer(sb.ToString(), procID);
                        return true;
                    }
                    else
                    {
                        log.ErrorFormat("Missing or wrong parameter for MTRMOV: {0}", cmdStr);
                        return true;
                    }
                }
                else if (cmdStr.StartsWith("CONT:REMWAV ") || cmdStr.StartsWith("CONTROL:REMWAV ") ||
                    cmdStr.StartsWith("CONT:REMWAVELENGTHCHANGE ") || cmdStr.StartsWith("CONTROL:REMWAVELENGTHCHANGE "))
                {
                    // Only "1" and "0" change the flag; any other parameter is logged and the flag
                    // is kept.
                    string param = GetParameter(cmdStr);
                    if (param == "1")
                    {
                        m_IsRemoteEnabled = true;
                        return true;
                    }
                    else if (param == "0")
                    {
                        m_IsRemoteEnabled = false;
                        return true;
                    }
                    else
                    {
                        log.ErrorFormat("Missing or wrong parameter for REMWAV: {0}", cmdStr);
                        return true;
                    }
                }
            }
            // The untrimmed cmd is passed on, so the base class does its own trimming of the
            // terminator.
            return base.ProcessCommand(cmd, procID);
        }

        /// <summary>
        /// The GDD unit is told about the new wavelength before the base class tunes m_Wavelength.
        /// </summary>
        protected override void OnTuneToWavelength(int wavelength)
        {
            if (m_GDDUnit != null)
            {
                m_GDDUnit.OnTuneToWavelength(wavelength);
            }
            base.OnTuneToWavelength(wavelength);
        }

        /// <summary>
        /// Builds a bit field: 1 or 2 in the low bits for warmed up or locked, 4 for an open
        /// shutter, 32 for dithering, 64 while tuning or while the GDD unit moves; locked, open and
        /// dithering gives 2|4|32 = 38.
        /// </summary>
        protected override uint GetStatus()
        {
            uint retval = 0;
            // Double.Epsilon is the smallest positive double, so in effect this demands warm-up
            // exactly equal to 100; while still warming neither low bit is set.
            if (Math.Abs(m_WarmingUp.Value - 100) < Double.Epsilon)
            {
                // Any modelocker value other than exactly 1 reports warmed up but not locked.
                if (Math.Abs(m_Modelocker.Value - 1) > Double.Epsilon)
                {
                    retval = 1; // warmed up
                }
                else
                {
                    retval = 2; // locked
                }
            }
            if (m_ShutterIsOpen)
            {
                retval = retval | 4; // shutter is open
            }
            if (m_InternalOptimizationIsOn)
            {
                retval = retval | 32; // internal optimization on
            }
            if (m_Wavelength.IsBusy)
            {
                retval = retval | 64; // changing wavelength
            }
            // DeepSee position change status 
            if (m_GDDUnit != null && m_GDDUnit.IsBusy)
            {
                // The same bit as a wavelength change, so a client can't tell a DeepSee move from
                // tuning.
                retval = retval | 64; // changing wavelength, same as external wavelength change
            }
            return retval;
        }
    }
}
