using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// A changer of a CAN29 module with positions 1 to its highest: answers position set and get
    /// (command 0x53, subcommand 2) whose first data byte is its CAN id.
    /// </summary>
    public class MTBSimCAN29Changer : MTBSimCAN29ComponentsBase
    {
        #region Constructors

        /// <summary>
        /// Creates the changer at position 1.
        /// </summary>
        public MTBSimCAN29Changer(MTBSimBaseCan29 CSBase, string CanID, string Motorization, short MaxPos)
            : base(CSBase, CanID, Motorization, 1, MaxPos)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Set (class 0x19; out of range: error 9) and get (class 0x18) of the position.
        /// </summary>
        public override bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes)
        {
            if (CmdNr != 0x53 || cmdSubNr != 0x02 || !IsAddressed(dataBytes))
            {
                return false;
            }

            if (CmdClass == 0x19)
            {
                byte position = dataBytes[1];
                short error = (short)(MoveTo(position) ? 0 : 9);
                m_CSBase.Can29Answer((short)MTBCan29InterruptType.Error, CmdNr, cmdSubNr, procID, error, dataBytes[0], position);
                return true;
            }
            if (CmdClass == 0x18)
            {
                m_CSBase.Can29Answer((short)MTBCan29InterruptType.Event, CmdNr, cmdSubNr, procID, 0, dataBytes[0], (byte)Position);
                return true;
            }
            return false;
        }

        #endregion
    }
}
