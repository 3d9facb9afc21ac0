using System;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Laser simulation base class
    /// </summary>
    public abstract class MTBSimLaserSpectraBase : IMTBSimComponent, IMTBSimStringComponent
    {
        /// <summary>
        /// logging framework: log4net
        /// </summary>
        private static readonly log4net.ILog log =
          log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Simulation base, direct access if needed!
        /// </summary>
        protected MTBSimBaseString m_SimBase;

        /// <summary>
        /// Wavelength
        /// </summary>
        protected MTBSimSlowHardwareProperty m_Wavelength;

        /// <summary>
        /// Current warming up value from 0..100 percent
        /// </summary>
        protected MTBSimSlowHardwareProperty m_WarmingUp;

        /// <summary>
        /// Watchdog flag
        /// </summary>
        private bool m_WatchdogIsOn;

        /// <summary>
        /// Optimization flag
        /// </summary>
        protected bool m_InternalOptimizationIsOn;

        /// <summary>
        /// Initialize simulation from given node; called by base after component creation
        /// </summary>
        /// <param name="node"></param>
        public abstract void InitFromXML(XmlNode node);

        /// <summary>
        /// Return status for the STB command
        /// </summary>
        /// <returns></returns>
        protected abstract uint GetStatus();

        /// <summary>
        /// Constructor for a laser simulation
        /// </summary>
        /// <param name="simBase"></param>
        public MTBSimLaserSpectraBase(MTBSimBaseString simBase)
        {
            m_SimBase = simBase;
            m_WarmingUp = new MTBSimSlowHardwareProperty();
            m_WarmingUp.Initialize(0.0, 0.0, 100);
            m_WarmingUp.DelayForFullRange = 4;

            m_Wavelength = new MTBSimSlowHardwareProperty();
            // The watchdog starts on, so Dispose warns unless the client sent a watchdog value of
            // 0 or less.
            m_WatchdogIsOn = true;
            m_InternalOptimizationIsOn = true;
        }

        /// <summary>
        /// Free all internal resources
        /// </summary>
        public virtual void Dispose()
        {
            if (m_WatchdogIsOn)
            {
                log.Warn("Watchdog was not turned off.");
            }
        }

        /// <summary>
        /// Process a simulated command
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="procID"></param>
        /// <returns></returns>
        public virtual bool ProcessCommand(string cmd, short procID)
        {
            // Remove any CR
            string trimmed = cmd.TrimEnd('\r');
            // Exact match after only the trailing CRs are removed, so a trailing space makes these
            // queries fall through to the unknown-command log.
            switch (trimmed)
            {
                case "READ:HUM?":
                    m_SimBase.StringAnswer("2", procID);
                    return true;
                //  can exist on Mai Tai
                case "*STB?":
                    // Invariant culture keeps the status a plain decimal integer whatever the host
                    // locale.
                    m_SimBase.StringAnswer(GetStatus().ToString("D", CultureInfo.InvariantCulture), procID);
                    return true;
            }

            // The trailing space in the prefixes means a query like "WAV?" never matches here and
            // is logged as unknown.
            if (trimmed.StartsWith("WAV ") || trimmed.StartsWith("WAVELENGTH "))
            {
                string param = GetParameter(trimmed);  // Result is a string
                int wl = 0;
                if (param.Length > 0 && int.TryParse(param, out wl))
                {
                    try
                    {
                        // If the setter rejects the value, the tuning hook is skipped and the
                        // command still counts as handled with no answer.
                        m_Wavelength.Value = wl;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        log.ErrorFormat("Wavelength out of range: {0}", trimmed);
                        return true;
                    }
                    OnTuneToWavelength(wl);
                    // No answer to command!
                    return true;
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for WAV: {0}", trimmed);
                    return true;
                }
            }
            else if (trimmed.StartsWith("TIM:WATC") || trimmed.StartsWith("TIMER:WATC"))
            {
                string param = GetParameter(trimmed);  // Result is a string
                int wdog = 0;
                if (param.Length > 0 && int.TryParse(param, out wdog))
                {
                    // Any positive value turns the watchdog on; zero or negative turns it off.
                    m_WatchdogIsOn = wdog > 0 ? true : false;
                    // No answer to command!
                    return true;
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for watchdog: {0}", trimmed);
                    return true;
                }
            }
            // Unknown command
            log.ErrorFormat("Unknown command (Wrong syntax / not implemented): {0}", trimmed);
            // This base version returns true on every path, so unknown or malformed commands are
            // consumed and only logged.
            return true;
        }

        /// <summary>
        /// Called when wavelength changes
        /// </summary>
        /// <param name="wavelength"></param>
        protected virtual void OnTuneToWavelength(int wavelength)
        {
        }

        /// <summary>
        /// Get parameter string from command string
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected string GetParameter(string cmd)
        {
            // Only exactly one space works: "WAV 800" gives "800", but "WAV  800" or "WAV 800 nm"
            // give an empty string, which callers report as a missing parameter.
            string[] tokens = cmd.Split(' ');
            if (tokens.Length == 2)
            {
                tokens[1] = tokens[1].Trim();
                return tokens[1];
            }
            return String.Empty;
        }
    }
}
