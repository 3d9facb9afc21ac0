/*
 * Base for simulated Chameleon lasers on a string port. Each command is cleaned and converted from
 * long to short form, matched against the queries and setters common to all models, and answered
 * through the owning MTBSimBaseString with an optional prompt and echo. Derived models override
 * ProcessCommand, handle their own commands first and pass the rest here. This method answers
 * every command, unknown ones with an error text, so it serves as the final handler. A successful
 * wavelength command calls the OnTuneToWavelength hook, and the tuner's target-reached event calls
 * OnTuningEnd.
 */
using log4net;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    public abstract class MTBSimLaserCoherentChameleonBase : IMTBSimComponent, IMTBSimStringComponent
    {
        #region Fields
        /// <summary>
        /// Owner that carries every reply back through StringAnswer.
        /// </summary>
        protected MTBSimBaseString m_SimBase;
        /// <summary>
        /// Tuner; queries report its target, limits and busy state, and reaching the target
        /// triggers OnTuningEnd.
        /// </summary>
        protected MTBSimSlowHardwareProperty m_Wavelength;
        protected bool m_LaserIsOn;

        /// <summary>
        /// While true, LASER= leaves the laser state unchanged.
        /// </summary>
        private bool m_IsKeyLocked;
        private bool m_EchoIsOn;
        private bool m_PromptIsOn;

        #endregion

        #region Logging
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Construction and Destruction
        public MTBSimLaserCoherentChameleonBase(MTBSimBaseString simBase)
        {
            this.m_SimBase = simBase;
            this.m_Wavelength = new MTBSimSlowHardwareProperty();
            // Subscribed once here, so every completed tuning ends in OnTuningEnd.
            this.m_Wavelength.TargetValueReached += new EventHandler(Wavelength_TargetValueReached);
            // Echo and prompt start on, so replies begin with "Chameleon>" followed by the
            // command.
            this.m_EchoIsOn = true;
            this.m_PromptIsOn = true;
            this.m_LaserIsOn = false;
            this.m_IsKeyLocked = false;
        }

        public virtual void Dispose()
        {
        }
        #endregion

        #region IMTBSimStringComponent Members

        /// <summary>
        /// Returns true on every path, so a derived class that falls back here never leaves a
        /// command unanswered.
        /// </summary>
        public virtual bool ProcessCommand(string cmd, short procID)
        {
            ///////////////////////////////////////////////////////////////
            // Get and clean command
            cmd = CheckAndConvertCommand(cmd);

            ///////////////////////////////////////////////////////////////
            // Check query commands
            double answer;
            switch (cmd)
            {
                #region Laser commands
                /////////////////////////////////////////////////////////////
                // Read states
                case "?L":
                case "?LASER":
                    SendAnswer(m_LaserIsOn ? "1" : "0", cmd, procID);
                    return true;

                case "?K":
                case "?KEYSWITCH":
                    SendAnswer(m_IsKeyLocked ? "1" : "0", cmd, procID);
                    return true;

                case "?UF":         // Short form
                case "?UF POWER":   // Long form
                    // While on, reports 2100 plus the tenths digit of the tick count in seconds.
                    // E.g. TickCount 123456 gives 123.456, fraction 0.456, times 10 truncates to
                    // 4, so the answer is 2104. A negative tick count gives an offset from 0 down
                    // to -9.
                    if (m_LaserIsOn == true)
                    {
                        int msAnswer = 2100;

                        double fractMilliseconds = (Environment.TickCount / 1e3);
                        msAnswer += (int)((fractMilliseconds - Math.Truncate(fractMilliseconds)) * 10.0);
                        SendAnswer(msAnswer.ToString(CultureInfo.InvariantCulture), cmd, procID);
                    }
                    else
                    {
                        SendAnswer("0", cmd, procID);
                    }
                    return true;
                #endregion

                #region Tuner commands
                /////////////////////////////////////////////////////////////
                // Tuner
                // Read states
                case "?TS":
                case "?TUNING STATUS":
                    SendAnswer(m_Wavelength.IsBusy ? "1" : "0", cmd, procID);
                    return true;

                case "?VW":
                case "?WAVELENGTH":
                    // The target, not the current position, is reported, so during tuning the
                    // requested wavelength is already returned.
                    answer = m_Wavelength.TargetValue;
                    SendAnswer(answer.ToString("F0", CultureInfo.InvariantCulture), cmd, procID);
                    return true;

                case "?SN":
                    SendAnswer("4242", cmd, procID);
                    return true;

                case "?TMIN":
                case "?TUNING LIMIT MIN":
                    answer = m_Wavelength.MinValue;
                    SendAnswer(answer.ToString("F0", CultureInfo.InvariantCulture), cmd, procID);
                    return true;

                case "?TMAX":
                case "?TUNING LIMIT MAX":
                    answer = m_Wavelength.MaxValue;
                    SendAnswer(answer.ToString("F0", CultureInfo.InvariantCulture), cmd, procID);
                    return true;
                #endregion

                #region Self test command
                /////////////////////////////////////////////////////////////
                // Self test
                case "?ST":
                    SendAnswer("OK", cmd, procID);
                    return true;
                #endregion

                #region Parameter commands
                /////////////////////////////////////////////////////////////
                // Set own properties
                case string _cmd when _cmd.StartsWith("ECHO=") || _cmd.StartsWith("E="):
                    {
                        var parameter = GetParameter(_cmd);
                        if (parameter == "0" || parameter == "1")
                        {
                            // The reply goes out before the flag changes, so the answer to ECHO=0
                            // still echoes the command.
                            SendAnswer("", cmd, procID);
                            m_EchoIsOn = parameter == "1";

                            return true;
                        }
                        else
                        {
                            log.ErrorFormat("Missing or wrong parameter for ECHO: {0}", cmd);
                            SendAnswer("RANGE ERROR: " + cmd, cmd, procID);
                        }
                        return true;
                    }

                case string _cmd when _cmd.StartsWith("PROMPT=") || _cmd.StartsWith(">="):
                    {
                        var parameter = GetParameter(_cmd);
                        if (parameter == "0" || parameter == "1")
                        {
                            // The flag changes before the reply, so the answer to PROMPT=0 already
                            // lacks the prompt.
                            m_PromptIsOn = parameter == "1";
                            SendAnswer("", cmd, procID);
                        }
                        else
                        {
                            log.ErrorFormat("Missing or wrong parameter for PROMPT: {0}", cmd);
                            SendAnswer("RANGE ERROR: " + cmd, cmd, procID);
                        }
                    }
                    return true;
                #endregion

                #region Laser commands
                // Read states

                /////////////////////////////////////////////////////////////
                // Set simulated properties
                case string _cmd when _cmd.StartsWith("L=") || _cmd.StartsWith("LASER="):
                    {
                        var parameter = GetParameter(_cmd);
                        if (parameter == "0" || parameter == "1")
                        {
                            // With the key lock set, the laser state stays as it is, yet the
                            // command is still acknowledged with an empty answer rather than an
                            // error.
                            if (!m_IsKeyLocked)
                            {
                                m_LaserIsOn = (parameter == "1");
                            }
                            else
                            {
                                log.Warn("Keylocked - laser can't be switched on.");
                            }
                            SendAnswer("", cmd, procID);
                        }
                        else
                        {
                            log.ErrorFormat("Missing or wrong parameter for LASER: {0}", cmd);
                            SendAnswer("RANGE ERROR: " + cmd, cmd, procID);
                        }
                        return true;
                    }
                #endregion

                #region Tuner commands
                // Tuner
                // Read states

                /////////////////////////////////////////////////////////////
                // Set simulated properties
                case string _cmd when _cmd.StartsWith("VW=") || _cmd.StartsWith("WAVELENGTH="):
                    {
                        string parameter = GetParameter(_cmd);

                        int wavelength = 0;

                        // A non-numeric or empty parameter such as "VW=abc" ends as a RANGE ERROR.
                        if (Int32.TryParse(parameter, out wavelength))
                        {
                            try
                            {
                                // The property signals a value outside its limits with
                                // ArgumentOutOfRangeException, which becomes a RANGE ERROR and
                                // skips the tuning hook.
                                m_Wavelength.Value = wavelength;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                log.ErrorFormat("Parameter out of range for WAVELENGTH: {0}", cmd);
                                SendAnswer("RANGE ERROR: " + cmd, cmd, procID);
                                return true;
                            }

                            // Acknowledge first, then let the derived model react to the new
                            // target.
                            SendAnswer("", cmd, procID);
                            OnTuneToWavelength(wavelength);

                        }
                        else
                        {
                            log.ErrorFormat("Missing or wrong parameter for WAVELENGTH: {0}", cmd);
                            SendAnswer("RANGE ERROR: " + cmd, cmd, procID);
                        }

                        return true;
                    }
                #endregion

                #region Unknown commands
                default:
                    {
                        log.ErrorFormat("Unknown command: {0}", cmd);
                        // A '?' anywhere in the command selects the query error text; e.g. "?XYZ"
                        // gets "Query Error:?XYZ".
                        SendAnswer((cmd.Contains('?') ? "Query Error:" : "Command Error:") + cmd, cmd, procID);
                        return true;
                    }
                    #endregion
            }
        }

        #endregion

        /// <summary>
        /// Called if a command to tune to a wavelength arrived.
        /// </summary>
        /// <param name="wavelength">Desired new wavelength</param>
        protected virtual void OnTuneToWavelength(int wavelength)
        {
        }

        /// <summary>
        /// Called if tuning ended.
        /// </summary>
        protected virtual void OnTuningEnd()
        {
        }

        /// <summary>
        /// Relays the tuner's target-reached event to the overridable OnTuningEnd hook.
        /// </summary>
        private void Wavelength_TargetValueReached(object sender, EventArgs e)
        {
            OnTuningEnd();
        }

        /// <summary>
        /// Reads the paramter of a parameter command.
        /// </summary>
        /// <param name="cmd">Command containing a '=' with the parameter behind.</param>
        /// <returns>Parameter or empty string</returns>
        protected string GetParameter(string cmd)
        {
            // Only a command with exactly one '=' yields a parameter: "L= 1" gives "1", while "L="
            // and "A=B=C" both give an empty string.
            string[] components = cmd.Split('=');
            if (components.Length == 2)
            {
                components[1] = components[1].Trim();
                return components[1];
            }
            return string.Empty;
        }

        /// <summary>
        /// Cleans a command and converts it from the long to the short form.
        /// </summary>
        /// <param name="cmd">Original command</param>
        /// <returns>Cleaned and short command</returns>
        protected string CheckAndConvertCommand(string cmd)
        {
            // Remove trailing \r
            string cleanedCmd = cmd.TrimEnd('\r');

            // Convert long form to short form
            cleanedCmd = cleanedCmd.Replace("PRINT ", "?");
            // Colons anywhere become '=', so "LASER:1" is matched as "LASER=1"; only trailing
            // carriage returns were removed above, not line feeds.
            cleanedCmd = cleanedCmd.Replace(":", "=");

            // During tuning, only status, wavelength and stepper-position queries pass quietly;
            // any other command is logged as an error but is still returned and processed.
            if (m_Wavelength.IsBusy)
            {
                if (cleanedCmd != "?TS" &&
                   cleanedCmd != "?TUNING STATUS" &&
                   cleanedCmd != "?VW" &&
                   cleanedCmd != "?WAVELENGTH" &&
                   cleanedCmd != "?STPRPOS" &&
                   cleanedCmd != "?STEPPER POSITION")
                {
                    log.ErrorFormat("Sending command {0} while tuning might lead to unpredictable behaviour of the laser.", cleanedCmd);
                }
            }

            return cleanedCmd;
        }

        /// <summary>
        /// Sends an answer string.
        /// </summary>
        /// <param name="answer">Answer string to append</param>
        /// <param name="command">Received command</param>
        /// <param name="procID">Process ID of the command</param>
        protected void SendAnswer(string answer, string command, short procID)
        {
            // The reply is an optional "Chameleon>", the optional echoed command, the answer and a
            // carriage return; e.g. "?L" with the laser off and both flags on sends
            // "Chameleon>?L0\r". The echo is the cleaned command, so "PRINT LASER" echoes
            // "?LASER".
            StringBuilder msg = new StringBuilder();

            if (m_PromptIsOn)
            {
                msg.Append("Chameleon>");
            }

            if (m_EchoIsOn)
            {
                msg.Append(command);
            }

            msg.Append(answer);
            msg.Append('\r');
            m_SimBase.StringAnswer(msg.ToString(), procID);
        }

        /// <summary>
        /// Derived models read their configuration here; the device wrappers call it after their
        /// own base initialisation.
        /// </summary>
        public abstract void InitFromXML(XmlNode node);
    }
}
