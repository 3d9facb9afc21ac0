/*
 * Simulates a dual-output Chameleon Discovery laser on top of the Chameleon simulation base,
 * adding GDD control, a tunable and a fixed shutter, fixed-output power and a software version
 * reply. ProcessCommand normalizes the command with CheckAndConvertCommand, answers exact queries
 * first, then handles GDD and shutter set commands by prefix, and passes everything else to the
 * base unchanged. The GDD unit holds one allowed range per tabulated wavelength and is kept in
 * step with tuning through OnTuneToWavelength and through SetCurrentWavelength before
 * range-dependent commands. Replies go through SendAnswer together with the normalized command.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Simulation for the Chameleon Discovery-Laser
    /// </summary>
    public class MTBSimLaserCoherentChameleonDiscoveryDual : MTBSimLaserCoherentChameleonBase
    {
        /// <summary>
        /// logging framework: log4net
        /// </summary>
        private static readonly log4net.ILog log =
          log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private bool m_IsDual;
        /// <summary>
        /// Shutters are slow properties in the range 0..1, so a switch takes a moment to complete,
        /// and queries during that time report the old state.
        /// </summary>
        private MTBSimSlowHardwareProperty m_TunableShutter;
        private MTBSimSlowHardwareProperty m_FixedShutter;

        // Instance for GDD simulation
        private MTBSimGDDUnit m_GDDUnit;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="simBase"></param>
        public MTBSimLaserCoherentChameleonDiscoveryDual(MTBSimBaseString simBase)
            : base(simBase)
        {
            // Values are for the Dual version
            m_IsDual = true;
            // Replaces the base wavelength setup with the Dual values, starting at 700 within
            // 680..1300; this must run before the GDD unit is initialized from the current
            // wavelength below.
            m_Wavelength.Initialize(700, 680, 1300);
            m_Wavelength.DelayForFullRange = 2;

            // Specific GDD values depending on wavelength
            // See Bugzilla: 14508
            m_GDDUnit = new MTBSimGDDUnit();
            // Each tabulated wavelength gets a GDD range from 0 to the value given here, and the
            // unit looks these entries up for the current or a requested wavelength.
            m_GDDUnit.SetGDDRangeForWavelength(680, 0, 65396);
            m_GDDUnit.SetGDDRangeForWavelength(700, 0, 58458);
            m_GDDUnit.SetGDDRangeForWavelength(720, 0, 49211);
            m_GDDUnit.SetGDDRangeForWavelength(740, 0, 39965);
            m_GDDUnit.SetGDDRangeForWavelength(760, 0, 33715);
            m_GDDUnit.SetGDDRangeForWavelength(780, 0, 30463);
            m_GDDUnit.SetGDDRangeForWavelength(800, 0, 27211);
            m_GDDUnit.SetGDDRangeForWavelength(820, 0, 25119);
            m_GDDUnit.SetGDDRangeForWavelength(840, 0, 23027);
            m_GDDUnit.SetGDDRangeForWavelength(850, 0, 21981);
            m_GDDUnit.SetGDDRangeForWavelength(880, 0, 18361);
            m_GDDUnit.SetGDDRangeForWavelength(900, 0, 15949);
            m_GDDUnit.SetGDDRangeForWavelength(920, 0, 14359);
            m_GDDUnit.SetGDDRangeForWavelength(930, 0, 13565);
            m_GDDUnit.SetGDDRangeForWavelength(940, 0, 12770);
            m_GDDUnit.SetGDDRangeForWavelength(950, 0, 11976);
            m_GDDUnit.SetGDDRangeForWavelength(970, 0, 12942);
            m_GDDUnit.SetGDDRangeForWavelength(980, 0, 13425);
            m_GDDUnit.SetGDDRangeForWavelength(990, 0, 13908);
            m_GDDUnit.SetGDDRangeForWavelength(1000, 0, 14392);
            m_GDDUnit.SetGDDRangeForWavelength(1010, 0, 13710);
            m_GDDUnit.SetGDDRangeForWavelength(1020, 0, 13028);
            m_GDDUnit.SetGDDRangeForWavelength(1030, 0, 12347);
            m_GDDUnit.SetGDDRangeForWavelength(1040, 0, 11665);
            m_GDDUnit.SetGDDRangeForWavelength(1050, 0, 10984);
            m_GDDUnit.SetGDDRangeForWavelength(1060, 0, 10745);
            m_GDDUnit.SetGDDRangeForWavelength(1070, 0, 10506);
            m_GDDUnit.SetGDDRangeForWavelength(1080, 0, 10267);
            m_GDDUnit.SetGDDRangeForWavelength(1090, 0, 10028);
            m_GDDUnit.SetGDDRangeForWavelength(1100, 0, 9789);
            m_GDDUnit.SetGDDRangeForWavelength(1125, 0, 9295);
            m_GDDUnit.SetGDDRangeForWavelength(1140, 0, 8998);
            m_GDDUnit.SetGDDRangeForWavelength(1150, 0, 8801);
            m_GDDUnit.SetGDDRangeForWavelength(1175, 0, 10615);
            m_GDDUnit.SetGDDRangeForWavelength(1200, 0, 12429);
            m_GDDUnit.SetGDDRangeForWavelength(1220, 0, 11315);
            m_GDDUnit.SetGDDRangeForWavelength(1250, 0, 9644);
            m_GDDUnit.SetGDDRangeForWavelength(1260, 0, 9537);
            m_GDDUnit.SetGDDRangeForWavelength(1270, 0, 9430);
            m_GDDUnit.SetGDDRangeForWavelength(1280, 0, 9323);
            m_GDDUnit.SetGDDRangeForWavelength(1300, 0, 9110);
            // Must follow the table and the wavelength setup, since it starts the unit at the
            // current wavelength, 700, whose range is 0..58458.
            m_GDDUnit.Initialize((int)m_Wavelength.Value);
            // A delay of zero makes GDD moves complete without travel time.
            m_GDDUnit.DelayForFullRange = 0;

            m_TunableShutter = new MTBSimSlowHardwareProperty();
            // Both shutters start closed at 0, and DelayForFullRange 0.08 is the time of one full
            // open or close move.
            m_TunableShutter.Initialize(0, 0, 1);
            m_TunableShutter.DelayForFullRange = 0.08;

            m_FixedShutter = new MTBSimSlowHardwareProperty();
            m_FixedShutter.Initialize(0, 0, 1);
            m_FixedShutter.DelayForFullRange = 0.08;
        }

        /// <summary>
        /// Initialize from given XML node
        /// </summary>
        /// <param name="node"></param>
        public override void InitFromXML(XmlNode node)
        {
        }

        /// <summary>
        /// Handle a laser command - return true if cmd was processed
        /// </summary>
        /// <param name="cmd">Command to process</param>
        /// <param name="procID">Process-ID of the commands originator</param>
        /// <returns>true if command was processed by the implementation</returns>
        public override bool ProcessCommand(string cmd, short procID)
        {
            // All matching below uses the normalized command, while the final fallback passes the
            // original command to the base.
            string trimmed = CheckAndConvertCommand(cmd);

            switch (trimmed)
            {
                case "?GDD":
                    // Replies with the target position, not a value mid-move.
                    double gddPos = m_GDDUnit.GDDTargetPosition;
                    SendAnswer(gddPos.ToString("F0", CultureInfo.InvariantCulture), trimmed, procID);
                    return true;

                case "?GDDMIN":
                    // Syncs the GDD unit to the present wavelength first, so the limits follow the
                    // latest tuning rather than the last tuned-to value.
                    m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                    double gdmin = m_GDDUnit.CurrentMin;
                    SendAnswer(gdmin.ToString("F0", CultureInfo.InvariantCulture), trimmed, procID);
                    return true;

                case "?GDDMAX":
                    m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                    double gdmax = m_GDDUnit.CurrentMax;
                    SendAnswer(gdmax.ToString("F0", CultureInfo.InvariantCulture), trimmed, procID);
                    return true;

                case "?S":
                case "?SVAR":
                case "?SHUTTER":
                    // In test mode, answer as we are not yet in the new state
                    if (m_TunableShutter.IsBusy)
                    {
                        // During a move the reply is the opposite of the target, which is the
                        // state before the move. For example, an open shutter sent S=0 still
                        // answers "1" until the move finishes.
                        SendAnswer(m_TunableShutter.TargetValue == 1 ? "0" : "1", trimmed, procID);
                    }
                    else
                    {
                        SendAnswer(m_TunableShutter.Value == 1 ? "1" : "0", trimmed, procID);
                    }
                    return true;

                case "?SFIXED":
                    // In test mode, answer as we are not yet in the new state
                    if (m_FixedShutter.IsBusy)
                    {
                        SendAnswer(m_FixedShutter.TargetValue == 1 ? "0" : "1", trimmed, procID);
                    }
                    else
                    {
                        SendAnswer(m_FixedShutter.Value == 1 ? "1" : "0", trimmed, procID);
                    }
                    return true;

                // Reuses the base handling of "?UF" for the tunable output power and returns its
                // result.
                case "?PVAR":
                    //  Power has the same solution as for the Mai Tai
                    return base.ProcessCommand("?UF", procID);

                case "?PFIXED":
                    // Fixed-output power depends only on whether the laser is on, not on either
                    // shutter.
                    if (m_LaserIsOn)
                    {
                        int milli = 2500;
                        // Some noise by seconds
                        double seconds = (Environment.TickCount / 1000.0);
                        // Adds the truncated fraction of a second times 10. For example, TickCount
                        // 123456 gives 0.456 s, which adds 4, so the reply is "2504".
                        milli += (int)((seconds-Math.Truncate(seconds))*10);
                        SendAnswer(milli.ToString(CultureInfo.InvariantCulture), trimmed, procID);
                    }
                    else
                    {
                        SendAnswer("0", trimmed, procID);
                    }
                    return true;

                // There are different device versions, not absolutely sure what "software version" is about; distinguishing 3 by looking on the wavelength range is better I think
                case "?SV":
                case "?SOFTWARE":
                    // Always sends this fixed version string, so no version-dependent behaviour
                    // applies here.
                    SendAnswer("1.76,1.96,2.02", trimmed, procID);
                    return true;
            }

            // Is it a SetGDDRD command with following wavelenght parameter?
            if (trimmed.StartsWith("?GDDMIN=") || trimmed.StartsWith("?GDDMAX="))
            {
                string param = GetParameter(trimmed);  // Result is a string
                int wl = 0;
                if (int.TryParse(param, out wl))
                {
                    try
                    {
                        double limit_in = 0;
                        double limit_out = 0;
                        m_GDDUnit.GetGDDRangeForWavelength(wl, out limit_in, out limit_out);
                        // The prefix selects which end of the range is sent. For the tabulated
                        // 900, the table holds 0..15949, so ?GDDMAX=900 sends the upper end and
                        // ?GDDMIN=900 the lower end.
                        double limit= trimmed.StartsWith("?GDDMIN")? limit_in: limit_out;
                        SendAnswer(limit.ToString("F0", CultureInfo.InvariantCulture), trimmed, procID);
                        return true;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }
                }
                // Here, if wavelength is out of range or no paramater
                log.ErrorFormat("Missing or wrong parameter for prefetching GDD limit: {0}", trimmed);
                // A non-numeric parameter and a wavelength the GDD unit rejects both end here,
                // answered with RANGE ERROR and still counted as handled.
                SendAnswer("RANGE ERROR: " + trimmed, trimmed, procID);
                return true;
            }
            // Is it a SetGDDRD command with following single parameter?
            else if (trimmed.StartsWith("GDD="))
            {
                string param = GetParameter(trimmed);  // Result is a string
                int gdd = 0;
                if (int.TryParse(param, out gdd))
                {
                    try
                    {
                        // Setting the current wavelength first means the position is checked
                        // against the range for the wavelength the laser is at now.
                        m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                        m_GDDUnit.GDDPosition = gdd;
                        SendAnswer("", trimmed, procID);
                        return true;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // On rejection the position is left as it was, and the log shows the range
                        // that applied.
                        log.ErrorFormat("GDD position out of range: {0}, current range is [{1}, {2}]", trimmed,
                            m_GDDUnit.CurrentMin, m_GDDUnit.CurrentMax);
                        SendAnswer("RANGE ERROR: " + trimmed, trimmed, procID);
                        return true;
                    }
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for setting GDD position: {0}", trimmed);
                    SendAnswer("RANGE ERROR: " + trimmed, trimmed, procID);
                    return true;
                }
            }

            // "SFIXED=" does not start with "S=", so the fixed shutter is not caught here and
            // reaches its own check below.
            if (trimmed.StartsWith("S=") || trimmed.StartsWith("SVAR=") || trimmed.StartsWith("SHUTTER="))
            {
                var arg = GetParameter(trimmed);
                if (arg == "0")
                {
                    // Comparing with the target, not the current value, means a repeat of the
                    // pending request is refused even while the shutter is still moving.
                    if (m_TunableShutter.TargetValue == 0)
                    {
                        SendAnswer("Command not processed, please try again", trimmed, procID);
                    }
                    else
                    {
                        // Writing the value starts the timed move, and the empty answer
                        // acknowledges the command.
                        m_TunableShutter.Value = 0;
                        SendAnswer("", trimmed, procID);
                    }
                    return true;
                }
                else if (arg == "1")
                {
                    if (m_TunableShutter.TargetValue == 1)
                    {
                        SendAnswer("Command not processed, please try again", trimmed, procID);
                    }
                    else
                    {
                        m_TunableShutter.Value = 1;
                        SendAnswer("", trimmed, procID);
                    }
                    return true;
                }

                // Any parameter other than exactly "0" or "1" is logged and answered with RANGE
                // ERROR.
                log.ErrorFormat("Missing or wrong parameter for SVAR: {0}", trimmed);
                SendAnswer("RANGE ERROR: " + trimmed, trimmed, procID);
                return true;
            }

            // Follows the same rules as the tunable shutter: a request equal to the target is
            // refused with "please try again", and other values get RANGE ERROR.
            if (trimmed.StartsWith("SFIXED="))
            {
                var arg = GetParameter(trimmed);
                if (arg == "0")
                {
                    if (m_FixedShutter.TargetValue == 0)
                    {
                        SendAnswer("Command not processed, please try again", trimmed, procID);
                    }
                    else
                    {
                        m_FixedShutter.Value = 0;
                        SendAnswer("", trimmed, procID);
                    }
                    return true;
                }
                else if (arg == "1")
                {
                    if (m_FixedShutter.TargetValue == 1)
                    {
                        SendAnswer("Command not processed, please try again", trimmed, procID);
                    }
                    else
                    {
                        m_FixedShutter.Value = 1;
                        SendAnswer("", trimmed, procID);
                    }
                    return true;
                }

                log.ErrorFormat("Missing or wrong parameter for SFIXED: {0}", trimmed);
                SendAnswer("RANGE ERROR: " + trimmed, trimmed, procID);
                return true;
            }

            // Anything not handled here, including the wavelength and laser commands, goes to the
            // base with the original command text.
            return base.ProcessCommand(cmd, procID);
        }

        /// <summary>
        /// Process stuff depending on wavelength
        /// </summary>
        /// <param name="wavelength"></param>
        protected override void OnTuneToWavelength(int wavelength)
        {
            // Wavelength impact GDD range
            m_GDDUnit.OnTuneToWavelength(wavelength);

            // The GDD range is updated for the new wavelength before the base runs its own
            // handling of the tuning.
            base.OnTuneToWavelength(wavelength);
        }
    }
}
