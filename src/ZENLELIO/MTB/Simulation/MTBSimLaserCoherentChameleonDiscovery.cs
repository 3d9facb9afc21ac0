/*
 * Simulates the Discovery model of the Chameleon laser by extending the common string-command base
 * with shutters, outputs, operating mode, scanner, decay and input-blocking state. ProcessCommand
 * first answers a few fixed queries, then sends a blocking-status reply for every remaining
 * command, then handles the model's own queries and setters. Anything unmatched, or sent with a
 * bad parameter, goes to the base, which also supplies the error replies.
 * MTBSimDeviceLaserCoherentChameleonDiscovery wraps one such component in a string device, so
 * every reply travels back through that device.
 */
using System;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    using log4net;
    using System.Globalization;
    using System.Reflection;
    using System.Timers;
    using CZCANSRVLib;
    
    public class MTBSimLaserCoherentChameleonDiscovery : MTBSimLaserCoherentChameleonBase
    {
        #region Fields
        /// <summary>
        /// Operating modes, reported and set as the single letters I, S, F, A and L by the OM
        /// commands.
        /// </summary>
        public enum SimDiscoveryOperatingMode
        {
            IdleMode,
            ScanningMode,
            FocusMode,
            AlignmentMode,
            LowPowerMode
        }

        protected SimDiscoveryOperatingMode m_OperatingMode;
        /// <summary>
        /// Scanner type; SC= accepts only 0, 1 or 2.
        /// </summary>
        protected UInt32 m_ScannerType;
        protected bool m_AutoScan;
        protected bool m_Shutter1IsOpen;
        protected bool m_Shutter2IsOpen;
        protected bool m_ExternalShutterIsOpen;
        protected bool m_DecayMode;
        /// <summary>
        /// Block flags feed the blocking-status reply and the INPUT queries.
        /// </summary>
        protected bool m_BlockShutter1;
        protected bool m_BlockShutter2;
        protected bool m_BlockShutter3;
        protected bool m_BlockLaser;
        /// <summary>
        /// Output enables, set together from a 3-bit mask by O=.
        /// </summary>
        protected bool m_EnableOutput1;
        protected bool m_EnableOutput2;
        protected bool m_EnableOutput3;
        #endregion

        #region Logging
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Construction and Destruction
        public MTBSimLaserCoherentChameleonDiscovery(MTBSimBaseString simBase)
            : base(simBase)
        {
            this.m_Wavelength.Initialize(1115, 1040, 1300);

            // All flags start cleared, so the blocking-status reply is "NR" until a block flag
            // changes.
            m_OperatingMode = SimDiscoveryOperatingMode.IdleMode;
            m_ScannerType = 0;
            m_AutoScan = true;
            m_Shutter1IsOpen = false;
            m_Shutter2IsOpen = false;
            m_ExternalShutterIsOpen = false;
            m_DecayMode = false;
            m_BlockShutter1 = false;
            m_BlockShutter2 = false;
            m_BlockShutter3 = false;
            m_BlockLaser = false;
            m_EnableOutput1 = false;
            m_EnableOutput2 = false;
            m_EnableOutput3 = false;
        }
        #endregion

        #region IMTBSimComponent Members

        public override void InitFromXML(XmlNode node)
        {
        }

        #endregion
        #region IMTBSimStringComponent Members

        /// <summary>
        /// Model commands are checked before the base ones because a match here returns without
        /// calling the base. Cleaning the command again in the base changes nothing further, but
        /// the busy warning may be logged twice.
        /// </summary>
        public override bool ProcessCommand(string cmd, short procID)
        {
            ///////////////////////////////////////////////////////////////
            // Get and clean command
            cmd = CheckAndConvertCommand(cmd);

            ///////////////////////////////////////////////////////////////
            // Chameleon Discovery Commands
            // Read only
            int counter;
            switch (cmd)
            {
                case "?ER":
                case "?ERROR":
                    counter = 0;
                    // The counter numbers the three fixed entries, giving "1,Laser output power
                    // low;2,Warning laser is expired;3,Fault laser is expired".
                    SendAnswer((++counter).ToString(CultureInfo.InvariantCulture) + ",Laser output power low;" +
                               (++counter).ToString(CultureInfo.InvariantCulture) + ",Warning laser is expired;" +
                               (++counter).ToString(CultureInfo.InvariantCulture) + ",Fault laser is expired",
                               cmd, procID);
                    return true;

                case "?I":
                case "?ID":
                    SendAnswer("123.654.78", cmd, procID);
                    return true;

                case "?HH":
                case "?HEAD HOURS":
                    // Operating seconds come from the owning device; e.g. 7200 gives
                    // "7200s=2.00h". The hour figure is formatted with the current culture, so its
                    // decimal separator follows that culture.
                    string baseHours = this.m_SimBase.OperatingSeconds.ToString();
                    string extHours = (this.m_SimBase.OperatingSeconds / 3600.0).ToString("0.00");
                    SendAnswer(baseHours + "s=" + extHours + "h", cmd, procID);
                    return true;
            }

            // Blocking status
            if (!m_BlockLaser && !m_BlockShutter1 && !m_BlockShutter2 && !m_BlockShutter3)
            {
                log.Debug("Nothing blocked.");
                SendAnswer("NR", cmd, procID);
            }
            else
            {
                log.DebugFormat("There is someting blocked: Block laser - {0}, Block shutter 1 - {1}, Block shutter 2 - {2}, Block shutter 3 - {3}",
                                m_BlockLaser,
                                m_BlockShutter1,
                                m_BlockShutter2,
                                m_BlockShutter3);
                // Bits are ordered laser, shutter 3, shutter 2, shutter 1; e.g. a blocked laser
                // and shutter 1 give "1001", which read as binary is 9, so the reply is "1001=9".
                string baseStr = (m_BlockLaser ? "1" : "0") +
                                  (m_BlockShutter3 ? "1" : "0") +
                                  (m_BlockShutter2 ? "1" : "0") +
                                  (m_BlockShutter1 ? "1" : "0");
                SendAnswer(baseStr + "=" +
                           Convert.ToUInt32(baseStr, 2).ToString(),
                           cmd, procID);
            }

            switch (cmd)
            {
                // Read states
                case "?S":
                // ?S and ?S1 both report shutter 1.
                case "?SHUTTER":
                    SendAnswer(m_Shutter1IsOpen ? "1" : "0", cmd, procID);
                    return true;

                case "?S1":
                case "?SHUTTER1":
                    SendAnswer(m_Shutter1IsOpen ? "1" : "0", cmd, procID);
                    return true;

                case "?S2":
                case "?SHUTTER2":
                    SendAnswer(m_Shutter2IsOpen ? "1" : "0", cmd, procID);
                    return true;

                case "?O1":
                case "?OUTPUT1":
                    SendAnswer(m_EnableOutput1 ? "1" : "0", cmd, procID);
                    return true;

                case "?O2":
                case "?OUTPUT2":
                    SendAnswer(m_EnableOutput2 ? "1" : "0", cmd, procID);
                    return true;

                case "?O3":
                case "?OUTPUT3":
                    SendAnswer(m_EnableOutput3 ? "1" : "0", cmd, procID);
                    return true;

                case "?OM":
                case "?OPERATION MODE":
                    {
                        switch (m_OperatingMode)
                        {
                            case SimDiscoveryOperatingMode.IdleMode:
                                SendAnswer("I", cmd, procID);
                                break;

                            case SimDiscoveryOperatingMode.ScanningMode:
                                SendAnswer("S", cmd, procID);
                                break;

                            case SimDiscoveryOperatingMode.FocusMode:
                                SendAnswer("F", cmd, procID);
                                break;

                            case SimDiscoveryOperatingMode.AlignmentMode:
                                SendAnswer("A", cmd, procID);
                                break;

                            case SimDiscoveryOperatingMode.LowPowerMode:
                                SendAnswer("L", cmd, procID);
                                break;
                        }
                    }
                    return true;

                case "?PS":
                case "?PART SERVICED":
                    SendAnswer("42", cmd, procID);
                    return true;

                // Answers "10" here, so the base's "OK" reply to ?ST is never reached for this
                // model.
                case "?ST":
                case "?SELF TEST":
                    SendAnswer("10", cmd, procID);
                    return true;

                case "?SVR":
                case "?SOFTWARE - REMOTE":
                    SendAnswer("1", cmd, procID);
                    return true;

                case "?SCNT":
                case "?CONTROLLER TYPE":
                    SendAnswer("3", cmd, procID);
                    return true;

                case "?ST?":
                case "?SELF TEST LIST":
                    SendAnswer("10", cmd, procID);
                    return true;

                case "?SC":
                case "?SCANNER TYPE":
                    SendAnswer(m_ScannerType.ToString(CultureInfo.InvariantCulture), cmd, procID);
                    return true;

                case "?SA":
                case "?SCANNER AUTO":
                    SendAnswer(m_AutoScan ? "1" : "0", cmd, procID);
                    return true;

                case "?DC":
                case "?DECAY":
                    SendAnswer(m_DecayMode ? "1" : "0", cmd, procID);
                    return true;

                case "?GTI":
                case "?GTI STATE":
                    SendAnswer("0", cmd, procID);
                    return true;

                // Inputs map to blocks as 1 laser, 2 shutter 2, 3 shutter 1 and 4 shutter 3.
                case "?I1":
                case "?INPUT1":
                    SendAnswer(m_BlockLaser ? "1" : "0", cmd, procID);
                    return true;

                case "?I2":
                case "?INPUT2":
                    SendAnswer(m_BlockShutter2 ? "1" : "0", cmd, procID);
                    return true;

                case "?I3":
                case "?INPUT3":
                    SendAnswer(m_BlockShutter1 ? "1" : "0", cmd, procID);
                    return true;

                case "?I4":
                case "?INPUT4":
                    SendAnswer(m_BlockShutter3 ? "1" : "0", cmd, procID);
                    return true;

                // Answers "0" here, so the base's "4242" serial number is never reached for this
                // model.
                case "?SN":
                case "?SERIAL NUMBER":
                    SendAnswer("0", cmd, procID);
                    return true;

                case "?MW":
                case "?MINIMUM WAVELENGTH":
                    SendAnswer("1030", cmd, procID);
                    return true;

                case "?ESHNT":
                case "?EXTERNAL SHUTTER":
                    SendAnswer(m_ExternalShutterIsOpen ? "1" : "0", cmd, procID);
                    return true;
            }

            // Properties which can be set
            if (cmd.StartsWith("S="))
            {
                // Only the short form S= is handled here; SHUTTER= goes to the base.
                var parameter = GetParameter(cmd);
                if (parameter == "0" || parameter == "1")
                {
                    byte mask = Convert.ToByte(parameter ?? "0", 10);
                    bool desiredState = ((mask & 0x01) == 0x01);
                    // Asking for the state shutter 1 already has is passed to the base, which has
                    // no S= case and answers with its command error. A change opens or closes both
                    // shutters and sends no reply beyond the blocking status.
                    if (desiredState == m_Shutter1IsOpen)
                    {
                        return base.ProcessCommand(cmd, procID);
                    }

                    m_Shutter1IsOpen = desiredState;
                    m_Shutter2IsOpen = desiredState;
                }
                else
                {
                    return base.ProcessCommand(cmd, procID);
                }
                return true;
            }

            if (cmd.StartsWith("O=") || cmd.StartsWith("OUTPUT="))
            {
                var parameter = GetParameter(cmd);
                if (parameter == "0" || parameter == "1" || parameter == "2"
                    || parameter == "3" || parameter == "4" || parameter == "5"
                    || parameter == "6" || parameter == "7")
                {
                    // The parameter is a bit mask: "5" is binary 101, enabling outputs 1 and 3 and
                    // disabling output 2. As with the other setters here, success sends no reply
                    // of its own.
                    byte mask = Convert.ToByte(parameter ?? "0", 10);

                    m_EnableOutput1 = ((mask & 0x01) == 0x01);
                    m_EnableOutput2 = ((mask & 0x02) == 0x02);
                    m_EnableOutput3 = ((mask & 0x04) == 0x04);
                }
                else
                {
                    return base.ProcessCommand(cmd, procID);
                }

                return true;
            }

            if (cmd.StartsWith("OM=") || cmd.StartsWith("OPERATION MODE="))
            {
                // Any value outside I, S, A, F and L, including an empty parameter, goes to the
                // base, which answers with a command error.
                var parameter = GetParameter(cmd);
                switch (parameter)
                {
                    case "I":
                        m_OperatingMode = SimDiscoveryOperatingMode.IdleMode;
                        break;

                    case "S":
                        m_OperatingMode = SimDiscoveryOperatingMode.ScanningMode;
                        break;

                    case "A":
                        m_OperatingMode = SimDiscoveryOperatingMode.AlignmentMode;
                        break;

                    case "F":
                        m_OperatingMode = SimDiscoveryOperatingMode.FocusMode;
                        break;

                    case "L":
                        m_OperatingMode = SimDiscoveryOperatingMode.LowPowerMode;
                        break;

                    default:
                        return base.ProcessCommand(cmd, procID);
                }

                return true;
            }

            if (cmd.StartsWith("DC=") || cmd.StartsWith("DECAY="))
            {
                var parameter = GetParameter(cmd);
                if (parameter == "0" || parameter == "1")
                {
                    m_DecayMode = (parameter == "1" ? true : false);
                }
                else
                {
                    return base.ProcessCommand(cmd, procID);
                }

                return true;
            }

            if (cmd.StartsWith("SC=") || cmd.StartsWith("SCANNER TYPE="))
            {
                var parameter = GetParameter(cmd);
                // Only types 0 to 2 are accepted; e.g. "SC=3" falls through to the base error
                // reply.
                if (parameter == "0" || parameter == "1" || parameter == "2")
                {
                    m_ScannerType = UInt32.Parse(parameter ?? "0");
                }
                else
                {
                    return base.ProcessCommand(cmd, procID);
                }

                return true;
            }

            if (cmd.StartsWith("SA=") || cmd.StartsWith("SCANNER AUTO="))
            {
                var parameter = GetParameter(cmd);
                if (parameter == "0" || parameter == "1")
                {
                    m_AutoScan = (parameter == "1");
                }
                else
                {
                    return base.ProcessCommand(cmd, procID);
                }

                return true;
            }

            // Everything else, including LASER=, WAVELENGTH=, ECHO= and PROMPT=, is handled by the
            // base.
            return base.ProcessCommand(cmd, procID);
        }
        #endregion
    }

    /// <summary>
    /// String-port device that hosts a single Discovery component.
    /// </summary>
    public class MTBSimDeviceLaserCoherentChameleonDiscovery : MTBSimBaseString
    {
        private MTBSimLaserCoherentChameleonDiscovery m_Device;

        public MTBSimDeviceLaserCoherentChameleonDiscovery(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(10, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits, RS232Parity, RS232StopBits)
        {
            // Passing this device as the sim base makes the component's replies go out through it.
            this.m_Device = new MTBSimLaserCoherentChameleonDiscovery(this);
            AddComponent(this.m_Device);
        }

        public override void InitFromXML(XmlNode node)
        {
            base.InitFromXML(node);
            // Only components implementing IMTBSimComponent are initialised, and the Discovery
            // component's own InitFromXML does nothing.
            foreach (object component in Components)
            {
                if (component is IMTBSimComponent)
                {
                    (component as IMTBSimComponent).InitFromXML(node);
                }
            }
        }
    }
}
