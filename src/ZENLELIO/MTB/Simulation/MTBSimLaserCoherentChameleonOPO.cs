/*
 * Simulates the OPO model of the Chameleon laser. A head-hours query with a fixed answer and a
 * head-hours setter that is accepted but not stored are handled here; every other command goes to
 * the common base. MTBSimDeviceLaserCoherentChameleonOPO hosts one such component on a string
 * port.
 */
using System;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    using log4net;
    using System.Reflection;
    using CZCANSRVLib;

    public partial class MTBSimLaserCoherentChameleonOPO : MTBSimLaserCoherentChameleonBase
    {
        #region Fields
        // head hours the simulated laser reports, as the Ultra Vision answers ?HH
        private const int DEFAULT_HEADHOURS = 42;
        #endregion

        #region Logging
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Construction and Destruction
        public MTBSimLaserCoherentChameleonOPO(MTBSimBaseString simBase):
            base(simBase)
        {
            this.m_Wavelength.Initialize(1115, 1115, 1300);
        }
        #endregion

        public override void InitFromXML(XmlNode node)
        {
        }

        public override bool ProcessCommand(string cmd, short procID)
        {
            ///////////////////////////////////////////////////////////////
            // Get and clean command
            cmd = CheckAndConvertCommand(cmd);

            ///////////////////////////////////////////////////////////////
            // Chameleon OPO commands 
            switch (cmd)
            {
                case "?HH":
                case "?HEAD HOURS":
                    // Reports the constant on every call, whatever earlier HH= commands were sent.
                    SendAnswer(MTBSimLaserCoherentChameleonOPO.DEFAULT_HEADHOURS.ToString(), cmd, procID);
                    return true;
            }

            if (cmd.StartsWith("HH=") || cmd.StartsWith("HEAD HOURS="))
            {
                var parameter = GetParameter(cmd);
                int headHours = 0;
                // A valid number is acknowledged but not stored; a non-number goes to the base,
                // which answers with its command error.
                if (Int32.TryParse(parameter, out headHours))
                {
                    SendAnswer("", cmd, procID);
                }
                else
                {
                    return base.ProcessCommand(cmd, procID);
                }

                return true;
            }

            ///////////////////////////////////////////////////////////////
            // Chameleon commands 
            return base.ProcessCommand(cmd, procID);
        }
    }

    /// <summary>
    /// String-port device that hosts one OPO component and routes its replies.
    /// </summary>
    public class MTBSimDeviceLaserCoherentChameleonOPO : MTBSimBaseString
    {
        private MTBSimLaserCoherentChameleonOPO m_Device;

        public MTBSimDeviceLaserCoherentChameleonOPO(CZCom_PortType portType, int portNumber, int baudRate, bool handShake, string IPAddr_USB, int RS232DataBits, int RS232Parity, int RS232StopBits)
            : base(10, portType, portNumber, baudRate, handShake, IPAddr_USB, RS232DataBits, RS232Parity, RS232StopBits)
        {
            this.m_Device = new MTBSimLaserCoherentChameleonOPO(this);
            AddComponent(this.m_Device);
        }

        public override void InitFromXML(XmlNode node)
        {
            base.InitFromXML(node);
            // Only IMTBSimComponent members are initialised, and the OPO component's InitFromXML
            // does nothing.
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
