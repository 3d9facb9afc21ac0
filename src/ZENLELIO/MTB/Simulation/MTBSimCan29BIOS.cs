using System.Text;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Answers a CAN29 module's identification read (command 2, class 24) with its CPU, BIOS and application.
    /// </summary>
    public class MTBSimCan29BIOS : IMTBSimCan29Component
    {
        #region Fields

        private readonly MTBSimBaseCan29 m_CSBase;
        private readonly string m_Cpu;
        private readonly string m_BiosVersion;
        private readonly string m_BiosDate;
        private readonly string m_BiosName;
        private readonly string m_ApplVersion;
        private readonly string m_ApplDate;
        private readonly string m_ApplName;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the identification of the module CSBase.
        /// </summary>
        public MTBSimCan29BIOS(MTBSimBaseCan29 CSBase, string cpu, string biosVersion, string biosDate, string biosName,
            string applVersion, string applDate, string applName)
        {
            m_CSBase = CSBase;
            m_Cpu = cpu;
            m_BiosVersion = biosVersion;
            m_BiosDate = biosDate;
            m_BiosName = biosName;
            m_ApplVersion = applVersion;
            m_ApplDate = applDate;
            m_ApplName = applName;
        }

        #endregion

        #region IMTBSimCan29Component Members

        /// <summary>
        /// Answers subcommands 4 (CPU), 5, 6, 10 (BIOS version, date, name) and 7, 8, 14 (application version, date, name).
        /// </summary>
        public bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes)
        {
            if (CmdNr != 2 || CmdClass != 24)
            {
                return false;
            }

            string answer;
            switch (cmdSubNr)
            {
                case 4: answer = m_Cpu; break;
                case 5: answer = m_BiosVersion; break;
                case 6: answer = m_BiosDate; break;
                case 10: answer = m_BiosName; break;
                case 7: answer = m_ApplVersion; break;
                case 8: answer = m_ApplDate; break;
                case 14: answer = m_ApplName; break;
                default: return false;
            }
            m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, Encoding.ASCII.GetBytes(answer));
            return true;
        }

        /// <summary>
        /// Nothing to do.
        /// </summary>
        public void LocksChanged(object locks)
        {
        }

        /// <summary>
        /// Nothing to do.
        /// </summary>
        public void StartSimulation()
        {
        }

        /// <summary>
        /// Nothing to configure.
        /// </summary>
        public void InitFromXML(XmlNode node)
        {
        }

        /// <summary>
        /// Nothing to free.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
