/*
 * Simulates an OPO laser that answers text queries and accepts NAME=value set commands through the
 * string simulation base. ProcessCommand first matches exact query strings and replies with
 * StringAnswer, then handles set commands by prefix, with GetParameter extracting the value.
 * Unknown commands are logged and return false, while malformed or out-of-range set commands are
 * logged but still return true and get no reply. Tuning uses a slow hardware property: when it
 * reaches its target, an optimizing phase starts and a one-shot timer ends it 500 ms later.
 * STATUS? reports the beam splitter, tuning and optimizing state from this shared state.
 */
using System;
using System.Linq;
using System.Timers;
using System.Xml;
using System.Globalization;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Simulation for the OPO-Laser from Coherent Chameleon
    /// </summary>
    public class MTBSimLaserAPEChameleonOPO : IMTBSimComponent, IMTBSimStringComponent
    {
        /// <summary>
        /// logging framework: log4net
        /// </summary>
        private static readonly log4net.ILog log =
          log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private MTBSimBaseString m_SimBase;
        /// <summary>
        /// Holds the wavelength in nm, while the protocol exchanges tenths of nm, so values are
        /// scaled by 10 in both directions.
        /// </summary>
        private MTBSimSlowHardwareProperty m_Wavelength;
        private bool m_PumpInShutterIsOpen;
        private bool m_PumpOutShutterIsOpen;
        private bool m_OpoOutShutterIsOpen;
        private bool m_BeamSplitterIsBypass;
        /// <summary>
        /// True from the moment a tuning move finishes until the optimization timer fires, and
        /// reported by STATUS? as "optimizing".
        /// </summary>
        private bool m_OptimizationLoopIsRunning;
        private Timer m_OptimizationLoopTimer;

        /// <summary>
        /// Constructor for the driver
        /// </summary>
        /// <param name="simBase"></param>
        public MTBSimLaserAPEChameleonOPO(MTBSimBaseString simBase)
        {
            m_SimBase = simBase;

            m_Wavelength = new MTBSimSlowHardwareProperty();
            m_Wavelength.TargetValueReached+= new EventHandler(Wavelength_TargetValueReached);
            // Starts at 1050 nm within the range 1000..1600, and writes outside that range are
            // caught in ProcessCommand as ArgumentOutOfRangeException.
            m_Wavelength.Initialize(1050, 1000, 1600);
            // Gives the wavelength a travel time, during which IsBusy holds and STATUS? reports
            // tuning.
            m_Wavelength.DelayForFullRange = 2;

            m_OptimizationLoopTimer = new Timer(500);
            // One-shot timer, so each finished tuning move starts exactly one 500 ms optimizing
            // phase rather than a repeating one.
            m_OptimizationLoopTimer.AutoReset = false;
            m_OptimizationLoopTimer.Elapsed += new ElapsedEventHandler(OptimizationLoopTimer_Elapsed);

            m_PumpInShutterIsOpen = false;
            m_PumpOutShutterIsOpen = false;
            m_OpoOutShutterIsOpen = false;
            // The beam splitter starts in bypass, so STATUS? answers "bypass" and OPO POWER?
            // answers 0 until "BEAM SPLITTER=0" is received.
            m_BeamSplitterIsBypass = true;
            m_OptimizationLoopIsRunning=false;
        }

        /// <summary>
        /// Dispose this simulation
        /// </summary>
        public void Dispose()
        {
            // Closing the timer keeps it from firing after disposal.
            m_OptimizationLoopTimer.Close();
        }

        /// <summary>
        /// Initialize from given XML node
        /// </summary>
        /// <param name="node"></param>
        public void InitFromXML(XmlNode node)
        {
        }

        /// <summary>
        /// Handle device command
        /// </summary>
        /// <param name="cmd">Command to process</param>
        /// <param name="procID">Process-ID of the commands originator</param>
        /// <returns>true if command was processed by the implementation</returns>
        public virtual bool ProcessCommand(string cmd, short procID)
        {
            // Queries must match the whole string exactly, so a query with trailing whitespace or
            // a CR falls through to the prefix checks and is reported as unknown.
            switch (cmd)
            {
                case "*IDN?":
                    m_SimBase.StringAnswer("Chameleon OPO, APE GmbH, S03141, V 0.3.2034 , SW2.2.4", procID);
                    return true;

                case "HUMIDITY?":
                    m_SimBase.StringAnswer("2", procID);
                    return true;

                case "TEMPERATURE?":
                    m_SimBase.StringAnswer("42", procID);
                    return true;

                case "STATUS?":
                    // Checks run in priority order: bypass hides tuning and optimizing, and tuning
                    // hides optimizing.
                    if (m_BeamSplitterIsBypass)
                    {
                        m_SimBase.StringAnswer("bypass", procID);
                    }
                    else if(m_Wavelength.IsBusy)
                    {
                        // Reports the target value in nm, not the tenths used by OPO WAVELENGTH?,
                        // for example "tuning (1200 nm)".
                        m_SimBase.StringAnswer("tuning ("
                            +m_Wavelength.TargetValue.ToString(CultureInfo.InvariantCulture)
                            +" nm)", procID);
                    }
                    else if (m_OptimizationLoopIsRunning)
                    {
                        m_SimBase.StringAnswer("optimizing", procID);
                    }
                    else
                    {
                        m_SimBase.StringAnswer("OK", procID);
                    }
                    return true;

                case "OPO POWER?":
                    // Sometimes other status and returns no power
                    if (!m_BeamSplitterIsBypass && m_PumpInShutterIsOpen)
                    {
                        // Power is only non-zero when the beam splitter is not in bypass and the
                        // pump-in shutter is open; the other shutters play no part.
                        double mW = 640;
                        // Some noise by seconds
                        double seconds = (Environment.TickCount / 1000.0);
                        // Adds the fractional part of the tick count in seconds times 10. For
                        // example, TickCount 123456 gives 123.456 s and a fraction of 0.456, so
                        // the power is 644.56 mW and the F0 format sends "645".
                        mW += (seconds - Math.Truncate(seconds)) * 10;
                        m_SimBase.StringAnswer(mW.ToString("F0", CultureInfo.InvariantCulture), procID);
                    }
                    else
                    {
                        m_SimBase.StringAnswer("0", procID);
                    }
                    return true;

                case "OPO WAVELENGTH?":
                    // Converts nm to tenths for the reply, for example 1050 nm is sent as "10500",
                    // and the current value can lie between start and target while tuning.
                    m_SimBase.StringAnswer((m_Wavelength.Value * 10).ToString("F0", CultureInfo.InvariantCulture), procID);
                    return true;

                case "PUMP IN SHUTTER?":
                    m_SimBase.StringAnswer(m_PumpInShutterIsOpen ? "1" : "0", procID);
                    return true;

                case "PUMP OUT SHUTTER?":
                    m_SimBase.StringAnswer(m_PumpOutShutterIsOpen ? "1" : "0", procID);
                    return true;

                case "OPO OUT SHUTTER?":
                    m_SimBase.StringAnswer(m_OpoOutShutterIsOpen ? "1" : "0", procID);
                    return true;

                // The bare name without "?" is the query form, and "1" in the reply means bypass.
                case "BEAM SPLITTER":
                    m_SimBase.StringAnswer(m_BeamSplitterIsBypass ? "1" : "0", procID);
                    return true;
            }

            if (cmd.StartsWith("OPO WAVELENGTH="))
            {
                string param = GetParameter(cmd);  // Result is a string
                int value = 0;
                if (int.TryParse(param, out value))
                {
                    try
                    {
                        // Scales tenths of nm back to nm, for example OPO WAVELENGTH=12000
                        // requests 1200.0 nm; reaching the target later raises TargetValueReached.
                        m_Wavelength.Value = (value / 10.0);
                        return true;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        log.ErrorFormat("Wavelength out of range: {0}", cmd);
                        // A rejected value leaves the wavelength unchanged and still counts as
                        // handled, so the caller gets no reply and no error.
                        return true;
                    }
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for WAVELENGTH: {0}", cmd);
                    return true;
                }
            }
            else if (cmd.StartsWith("PUMP IN SHUTTER="))
            {
                string param = GetParameter(cmd);  // Result is a string
                // Only exactly "0" or "1" after trimming is accepted, and anything else, including
                // an empty parameter, is logged and ignored.
                if (param == "0" || param == "1")
                {
                    m_PumpInShutterIsOpen = param == "1";
                    return true;
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for PUMP IN SHUTTER: {0}", cmd);
                    return true;
                }
            }
            else if (cmd.StartsWith("PUMP OUT SHUTTER="))
            {
                string param = GetParameter(cmd);  // Result is a string
                if(param=="0" || param=="1")
                {
                    m_PumpOutShutterIsOpen = param == "1";
                    return true;
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for PUMP OUT SHUTTER: {0}", cmd);
                    return true;
                }
            }
            else if (cmd.StartsWith("OPO OUT SHUTTER="))
            {
                string param = GetParameter(cmd);  // Result is a string
                if (param == "0" || param == "1")
                {
                    m_OpoOutShutterIsOpen = param == "1";
                    return true;
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for OPO OUT SHUTTER: {0}", cmd);
                    return true;
                }
            }
            else if (cmd.StartsWith("BEAM SPLITTER="))
            {
                string param = GetParameter(cmd);  // Result is a string
                if (param == "0" || param == "1")
                {
                    // "1" selects bypass, which matches the reply to the BEAM SPLITTER query.
                    m_BeamSplitterIsBypass = param == "1";
                    return true;
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for BEAM SPLITTER: {0}", cmd);
                    return true;
                }
            }

            // Only commands that match neither a query nor a set prefix reach this point, and they
            // are the only ones that return false.
            log.ErrorFormat("Unknown command: {0}", cmd);
            return false;
        }

        /// <summary>
        /// Runs when the wavelength move completes, so every tuning is followed by a timed
        /// optimizing phase.
        /// </summary>
        private void Wavelength_TargetValueReached(object sender, EventArgs e)
        {
            m_OptimizationLoopIsRunning = true;
            m_OptimizationLoopTimer.Start();
        }

        private void OptimizationLoopTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Ends the optimizing phase, after which STATUS? answers "OK" unless bypass is set or
            // another tuning move is running.
            m_OptimizationLoopIsRunning = false;
        }

        /// <summary>
        /// Get parameter string from command string
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected string GetParameter(string cmd)
        {
            // Splits on '=' and needs exactly two parts, so "OPO WAVELENGTH=" yields an empty
            // string and "A=1=2" also yields an empty string; the value is trimmed, the name is
            // not.
            string[] tokens = cmd.Split('=');
            if (tokens.Length == 2)
            {
                tokens[1] = tokens[1].Trim();
                return tokens[1];
            }
            return String.Empty;
        }
    }
}
