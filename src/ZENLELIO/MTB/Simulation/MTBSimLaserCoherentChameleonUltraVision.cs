/*
 * Simulates the Ultra Vision model of the Chameleon laser on top of the common string-command
 * base. It adds a shutter, cavity and pump peak-hold indicators, and a GDD unit whose allowed
 * range depends on the wavelength. The base's tuning hooks tie these together: a new wavelength
 * target is forwarded to the GDD unit, and the end of tuning clears cavity peak hold for one timer
 * period and sets pump peak hold to 0. GDD queries and setters first copy the tuner's current
 * wavelength into the GDD unit, so the limits match it.
 * MTBSimDeviceLaserCoherentChameleonUltraVision hosts one such component on a string port.
 */
using log4net;
using System;
using System.Globalization;
using System.Reflection;
using System.Timers;
using System.Xml;
using CZCANSRVLib;

namespace ZENLELIO.MTB.Simulation
{
    public class MTBSimLaserCoherentChameleonUltraVision : MTBSimLaserCoherentChameleonBase
    {
        #region Fields
        protected bool m_ShutterIsOpen;

        /// <summary>
        /// Pump peak-hold property; its busy state, target and value decide the ?PHLDP answer.
        /// </summary>
        private MTBSimSlowHardwareProperty m_PumpPeakHold;
        /// <summary>
        /// Starts true, drops to false when tuning ends and returns to true when the timer fires.
        /// </summary>
        private bool m_CavityPeakHold;
        private Timer m_CavityPeakHoldTimer;
        private MTBSimGDDUnit m_GDDUnit;
        #endregion

        #region Logging
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Construction and Destruction
        public MTBSimLaserCoherentChameleonUltraVision(MTBSimBaseString simBase)
            : base(simBase)
        {
            this.m_Wavelength.Initialize(700, 680, 1040);
            // Tuning speed is set through DelayForFullRange; the pump property below uses 1 and
            // the GDD unit 0.
            this.m_Wavelength.DelayForFullRange = 2;

            this.m_PumpPeakHold = new MTBSimSlowHardwareProperty();
            this.m_PumpPeakHold.Initialize(0, 0, 1);
            this.m_PumpPeakHold.DelayForFullRange = 1;

            this.m_CavityPeakHold = true;
            // One-shot 500 ms timer (AutoReset is false), so each Start restores cavity peak hold
            // once.
            this.m_CavityPeakHoldTimer = new Timer(500);
            this.m_CavityPeakHoldTimer.AutoReset = false;
            this.m_CavityPeakHoldTimer.Elapsed += new ElapsedEventHandler(CavityPeakHoldTimer_Elapsed);

            this.m_ShutterIsOpen = false;

            this.m_GDDUnit = new MTBSimGDDUnit();
            // Per-wavelength GDD ranges from 680 to 1080; every entry has a lower limit of 0, and
            // the upper limit falls as the wavelength rises.
            this.m_GDDUnit.SetGDDRangeForWavelength(680, 0, 51100);
            this.m_GDDUnit.SetGDDRangeForWavelength(700, 0, 41700);
            this.m_GDDUnit.SetGDDRangeForWavelength(720, 0, 36580);
            this.m_GDDUnit.SetGDDRangeForWavelength(730, 0, 34020);
            this.m_GDDUnit.SetGDDRangeForWavelength(740, 0, 31460);
            this.m_GDDUnit.SetGDDRangeForWavelength(750, 0, 28900);
            this.m_GDDUnit.SetGDDRangeForWavelength(760, 0, 27560);
            this.m_GDDUnit.SetGDDRangeForWavelength(770, 0, 26220);
            this.m_GDDUnit.SetGDDRangeForWavelength(780, 0, 24880);
            this.m_GDDUnit.SetGDDRangeForWavelength(790, 0, 23540);
            this.m_GDDUnit.SetGDDRangeForWavelength(800, 0, 22200);
            this.m_GDDUnit.SetGDDRangeForWavelength(810, 0, 21080);
            this.m_GDDUnit.SetGDDRangeForWavelength(820, 0, 19960);
            this.m_GDDUnit.SetGDDRangeForWavelength(830, 0, 18840);
            this.m_GDDUnit.SetGDDRangeForWavelength(840, 0, 17720);
            this.m_GDDUnit.SetGDDRangeForWavelength(850, 0, 16600);
            this.m_GDDUnit.SetGDDRangeForWavelength(860, 0, 16000);
            this.m_GDDUnit.SetGDDRangeForWavelength(870, 0, 15400);
            this.m_GDDUnit.SetGDDRangeForWavelength(880, 0, 14800);
            this.m_GDDUnit.SetGDDRangeForWavelength(890, 0, 14200);
            this.m_GDDUnit.SetGDDRangeForWavelength(900, 0, 13600);
            this.m_GDDUnit.SetGDDRangeForWavelength(910, 0, 13240);
            this.m_GDDUnit.SetGDDRangeForWavelength(920, 0, 12880);
            this.m_GDDUnit.SetGDDRangeForWavelength(950, 0, 11800);
            this.m_GDDUnit.SetGDDRangeForWavelength(960, 0, 11640);
            this.m_GDDUnit.SetGDDRangeForWavelength(980, 0, 11320);
            this.m_GDDUnit.SetGDDRangeForWavelength(990, 0, 11160);
            this.m_GDDUnit.SetGDDRangeForWavelength(1000, 0, 11000);
            this.m_GDDUnit.SetGDDRangeForWavelength(1010, 0, 10880);
            this.m_GDDUnit.SetGDDRangeForWavelength(1020, 0, 10760);
            this.m_GDDUnit.SetGDDRangeForWavelength(1030, 0, 10640);
            this.m_GDDUnit.SetGDDRangeForWavelength(1040, 0, 10520);
            this.m_GDDUnit.SetGDDRangeForWavelength(1050, 0, 10400);
            this.m_GDDUnit.SetGDDRangeForWavelength(1060, 0, 10133);
            this.m_GDDUnit.SetGDDRangeForWavelength(1070, 0, 9866);
            this.m_GDDUnit.SetGDDRangeForWavelength(1080, 0, 9600);
            // The GDD unit starts at the tuner's initial wavelength, truncated to an integer.
            this.m_GDDUnit.Initialize((int)this.m_Wavelength.Value);
            this.m_GDDUnit.DelayForFullRange = 0;
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so this flag is written outside
        /// the command handling.
        /// </summary>
        private void CavityPeakHoldTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.m_CavityPeakHold = true;
        }
        #endregion

        #region IMTBSimComponent Members

        public override void InitFromXML(XmlNode node)
        {
        }

        #endregion

        #region IMTBSimStringComponent Members

        /// <summary>
        /// Model commands come first. A GDD query with no GDD unit breaks out of the switch,
        /// matches nothing later and ends in the base query error.
        /// </summary>
        public override bool ProcessCommand(string cmd, short procID)
        {
            ///////////////////////////////////////////////////////////////
            // Get and clean command
            cmd = CheckAndConvertCommand(cmd);

            ///////////////////////////////////////////////////////////////
            // Chameleon Ultra Commands
            switch (cmd)
            {
                // Laser commands
                // Read states
                case "?S":
                case "?SHUTTER":
                    SendAnswer(m_ShutterIsOpen ? "1" : "0", cmd, procID);
                    return true;

                case "?PHLDC":
                case "?CAVITY PEAK HOLD":
                    SendAnswer(m_CavityPeakHold ? "1" : "0", cmd, procID);
                    return true;

                case "?PHLDP":
                case "?PUMP PEAK HOLD":
                    // While the property is moving, the reply is the opposite of whether the
                    // target is 1, so moving toward 0 reports "1"; once settled, it reports
                    // whether the value is 1.
                    if (m_PumpPeakHold.IsBusy)
                    {
                        SendAnswer(m_PumpPeakHold.TargetValue == 1 ? "0" : "1", cmd, procID);
                    }
                    else
                    {
                        SendAnswer(m_PumpPeakHold.Value == 1 ? "1" : "0", cmd, procID);
                    }
                    return true;

                case "?MDLK":
                case "?MODELOCKED":
                    // Mode-lock mirrors the laser-on state.
                    SendAnswer(m_LaserIsOn ? "1" : "0", cmd, procID);
                    return true;

                case "?HH":
                case "?HEAD HOURS":
                    SendAnswer("42", cmd, procID);
                    return true;

                case "?RH":
                    SendAnswer("2", cmd, procID);
                    return true;

                case "?SV":
                case "?SOFTWARE":
                    // The version string depends on whether a GDD unit exists.
                    if (m_GDDUnit == null)
                    {
                        SendAnswer("7.94,7.94,9.57", cmd, procID);
                    }
                    else
                    {
                        SendAnswer("8.26,8.26,9.57", cmd, procID);
                    }
                    return true;

                case "?GDD":
                    if (m_GDDUnit != null)
                    {
                        // Reports the GDD target position.
                        SendAnswer(m_GDDUnit.GDDTargetPosition.ToString("F0", CultureInfo.InvariantCulture), cmd, procID);
                        return true;
                    }
                    break;

                case "?GDDMIN":
                    if (m_GDDUnit != null)
                    {
                        // The unit's wavelength is refreshed from the tuner first, so the limits
                        // fit the wavelength the tuner is at now, for example partway through
                        // tuning.
                        m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                        SendAnswer(m_GDDUnit.CurrentMin.ToString("F0", CultureInfo.InvariantCulture), cmd, procID);
                        return true;
                    }
                    break;

                case "?GDDMAX":
                    if (m_GDDUnit != null)
                    {
                        m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                        SendAnswer(m_GDDUnit.CurrentMax.ToString("F0", CultureInfo.InvariantCulture), cmd, procID);
                        return true;
                    }
                    break;
            }

            // Simulated properties
            if (cmd.StartsWith("S=") || cmd.StartsWith("SHUTTER="))
            {
                var parameter = GetParameter(cmd);
                if (parameter == "0" || parameter == "1")
                {
                    m_ShutterIsOpen = (parameter == "1");
                    SendAnswer("", cmd, procID);
                }
                else
                {
                    log.ErrorFormat("Missing or wrong parameter for SHUTTER: {0}", cmd);
                    SendAnswer("RANGE ERROR: " + cmd, cmd, procID);
                }

                return true;
            }

            if (m_GDDUnit != null)
            {
                // Prefetch queries ask for the limits at another wavelength; after conversion,
                // "?GDDMAX:800" and "PRINT GDDMAX:800" both arrive here as "?GDDMAX=800".
                if (cmd.StartsWith("?GDDMIN=") || cmd.StartsWith("?GDDMAX="))
                {
                    var parameter = GetParameter(cmd);
                    int wavelength = 0;
                    if (Int32.TryParse(parameter, out wavelength))
                    {
                        try
                        {
                            double minLimit = 0;
                            double maxLimit = 0;
                            // An out-of-range wavelength raises ArgumentOutOfRangeException, which
                            // is caught and ends in the range error below, as a non-numeric
                            // parameter does.
                            m_GDDUnit.GetGDDRangeForWavelength(wavelength, out minLimit, out maxLimit);
                            double limit = cmd.StartsWith("?GDDMIN") ? minLimit : maxLimit;
                            SendAnswer(limit.ToString("F0", CultureInfo.InvariantCulture), cmd, procID);
                            return true;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // falshandling is done after the if block
                        }
                    }

                    log.ErrorFormat("Missing or wrong parameter for prefetching GDD limit: {0}", cmd);
                    SendAnswer("RANGE ERROR: " + cmd, cmd, procID);
                    return true;
                }

                if (cmd.StartsWith("GDD="))
                {
                    var parameter = GetParameter(cmd);
                    int position = 0;
                    if (Int32.TryParse(parameter, out position))
                    {
                        try
                        {
                            // The range is tied to the tuner's current wavelength before the
                            // position is set. A position outside that range makes the setter
                            // throw, which becomes a RANGE ERROR with the current range logged.
                            m_GDDUnit.SetCurrentWavelength((int)m_Wavelength.Value);
                            m_GDDUnit.GDDPosition = position;
                            SendAnswer("", cmd, procID);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            log.ErrorFormat("GDD position out of range: {0}, current range is [{1}, {2}]", cmd, m_GDDUnit.CurrentMin, m_GDDUnit.CurrentMax);
                            SendAnswer("RANGE ERROR: " + cmd, cmd, procID);
                        }
                    }
                    else
                    {
                        log.ErrorFormat("Missing or wrong parameter for GDD: {0}", cmd);
                        SendAnswer("RANGE ERROR: " + cmd, cmd, procID);
                    }
                    return true;
                }
            }

            return base.ProcessCommand(cmd, procID);
        }

        #endregion

        /// <summary>
        /// Called by the base after a valid WAVELENGTH= is acknowledged; the GDD unit learns of the
        /// new target before the base hook runs.
        /// </summary>
        protected override void OnTuneToWavelength(int wavelength)
        {
            if (m_GDDUnit!=null)
            {
                m_GDDUnit.OnTuneToWavelength(wavelength);
            }

            base.OnTuneToWavelength(wavelength);
        }

        /// <summary>
        /// Called when the tuner reaches its target: cavity peak hold reads 0 until the 500 ms
        /// timer fires, and pump peak hold is set to 0.
        /// </summary>
        protected override void OnTuningEnd()
        {
            this.m_CavityPeakHold = false;
            this.m_CavityPeakHoldTimer.Start();
            this.m_PumpPeakHold.Value = 0;

            base.OnTuningEnd();
        }
    }

    /// <summary>
    /// String-port device that hosts one Ultra Vision component.
    /// </summary>
    public class MTBSimDeviceLaserCoherentChameleonUltraVision : MTBSimBaseString
    {
        private MTBSimLaserCoherentChameleonUltraVision m_Device;

        public MTBSimDeviceLaserCoherentChameleonUltraVision(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(10, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits, RS232Parity, RS232StopBits)
        {
            this.m_Device = new MTBSimLaserCoherentChameleonUltraVision(this);
            AddComponent(this.m_Device);
        }

        public override void InitFromXML(XmlNode node)
        {
            base.InitFromXML(node);
            // Only IMTBSimComponent members are initialised, and the Ultra Vision component's
            // InitFromXML does nothing.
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
