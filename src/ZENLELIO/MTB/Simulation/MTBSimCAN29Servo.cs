/*
 * Answers the servo commands 80 and 81 for one CAN id. It reports the position that MoveTo
 * changes, the highest position and a block of monitoring bytes. ProcessCommand picks a case by
 * subcommand, then by class: 25 sets and gets a class 9 answer, 24 reads and gets a class 8
 * answer, and 27 is taken with no answer. Anything it does not handle returns false, so other
 * components of the module can try it.
 */
using System.Linq;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// A servo of a CAN29 module: answers the servo commands 80 and 81 whose first data byte is its CAN id.
    /// </summary>
    public class MTBSimCAN29Servo : MTBSimCAN29ComponentsBase
    {
        #region Fields

        /// <summary>
        /// Five zero bytes until the first set of subcommand 31 replaces them.
        /// </summary>
        private byte[] m_MonitorState = new byte[5];

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the servo with its range.
        /// </summary>
        public MTBSimCAN29Servo(MTBSimBaseCan29 CSBase, string CanID, string Motorization, short MinPos, short MaxPos,
            short TypicalDeviation, short MaxDeviation)
            : base(CSBase, CanID, Motorization, MinPos, MaxPos)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Subcommands: 0 power, 1 baud rate, 2 position (set out of range: error 9), 5 position, 8 highest position, 31 monitoring.
        /// </summary>
        public override bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes)
        {
            if ((CmdNr != 80 && CmdNr != 81) || !IsAddressed(dataBytes))
            {
                return false;
            }

            // The CAN id leads every answer. For example, a position read of servo 1 at position
            // 10 carries 1, 0, 10.
            byte id = dataBytes[0];
            switch (cmdSubNr)
            {
                case 0:
                    if (CmdClass == 25)
                    {
                        // The class 9 answer carries the value 1 after the id.
                        m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, 0, id, (short)1);
                        return true;
                    }
                    return CmdClass == 27;
                case 1:
                    if (CmdClass == 24)
                    {
                        m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, id, (ushort)2853);
                        return true;
                    }
                    break;
                case 2:
                    if (CmdClass == 25)
                    {
                        // Reads big-endian from the bytes after the id, so 0x01, 0x2C gives 300.
                        short position = MTBTool.ConvertCan29Short(dataBytes, 1);
                        // A false result from MoveTo gives error 9; in the tests, 9 and 501
                        // against a range of 10 to 500 both get it. The requested value is echoed
                        // either way.
                        short error = (short)(MoveTo(position) ? 0 : 9);
                        m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, error, id, position);
                        return true;
                    }
                    if (CmdClass == 24)
                    {
                        // Reads Position rather than echoing the last value that was set.
                        m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, id, Position);
                        return true;
                    }
                    break;
                case 5:
                    if (CmdClass == 25)
                    {
                        // A set with subcommand 5 moves nothing and only reports the current
                        // position.
                        m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, 0, id, Position);
                        return true;
                    }
                    return CmdClass == 27;
                case 8:
                    if (CmdClass == 24)
                    {
                        m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, id, m_MaxPos);
                        return true;
                    }
                    break;
                case 31:
                    if (CmdClass == 24)
                    {
                        m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, 0, id, m_MonitorState);
                        return true;
                    }
                    if (CmdClass == 25)
                    {
                        // Takes every byte after the id, so the block's length follows the last
                        // set.
                        m_MonitorState = dataBytes.Skip(1).ToArray();
                        m_CSBase.Can29Answer(9, CmdNr, cmdSubNr, procID, 0, id, m_MonitorState);
                        return true;
                    }
                    break;
            }
            // Subcommands and classes not handled above end here and leave the message to other
            // components.
            return false;
        }

        #endregion
    }
}
