using System;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Base of a positioning component of a CAN29 module: its CAN id, range and position; a move to a new
    /// position takes m_TypMovementTime seconds.
    /// </summary>
    public abstract class MTBSimCAN29ComponentsBase : IMTBSimCan29Component
    {
        #region Fields

        /// <summary>The module.</summary>
        protected MTBSimBaseCan29 m_CSBase;
        /// <summary>CAN id: the first data byte of the commands for this component.</summary>
        protected string m_CanID;
        /// <summary>Kind of motorization.</summary>
        protected string m_Motorization;
        /// <summary>Lowest position.</summary>
        protected short m_MinPos;
        /// <summary>Highest position.</summary>
        protected short m_MaxPos;
        /// <summary>Position reached.</summary>
        protected short m_ActPos;
        /// <summary>Seconds a move takes.</summary>
        protected double m_TypMovementTime;

        private short m_TargetPos;
        private DateTime m_MoveEnd;
        private bool m_IsMoving;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the component at its lowest position.
        /// </summary>
        protected MTBSimCAN29ComponentsBase(MTBSimBaseCan29 CSBase, string CanID, string Motorization, short MinPos, short MaxPos)
        {
            m_CSBase = CSBase;
            m_CanID = CanID;
            m_Motorization = Motorization;
            m_MinPos = MinPos;
            m_MaxPos = MaxPos;
            m_ActPos = MinPos;
        }

        #endregion

        #region IMTBSimCan29Component Members

        /// <summary>
        /// Handles a command for this component.
        /// </summary>
        public abstract bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes);

        /// <summary>
        /// Reads the component's configuration.
        /// </summary>
        public virtual void InitFromXML(XmlNode node)
        {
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
        /// Nothing to free.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// True if the command's first data byte is this component's CAN id.
        /// </summary>
        protected bool IsAddressed(byte[] dataBytes)
        {
            return dataBytes != null && dataBytes.Length > 0 && dataBytes[0].ToString() == m_CanID;
        }

        /// <summary>
        /// Starts a move to position; false, and the position kept, if it is out of range.
        /// </summary>
        protected bool MoveTo(short position)
        {
            if (position < m_MinPos || position > m_MaxPos)
            {
                return false;
            }
            m_TargetPos = position;
            m_MoveEnd = DateTime.Now.AddSeconds(m_TypMovementTime);
            m_IsMoving = true;
            return true;
        }

        /// <summary>
        /// The position reached: a move's target once its time has passed.
        /// </summary>
        protected short Position
        {
            get
            {
                if (m_IsMoving && DateTime.Now >= m_MoveEnd)
                {
                    m_ActPos = m_TargetPos;
                    m_IsMoving = false;
                }
                return m_ActPos;
            }
        }

        #endregion
    }
}
