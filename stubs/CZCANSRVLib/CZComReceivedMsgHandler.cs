// Stand-in for the CAN server's COM library (CZCANSRVLib): the event a port raises for each message it receives.
namespace CZCANSRVLib
{
    /// <summary>
    /// Handles a message that a port received; data is the message's bytes, or DBNull.Value when it has none.
    /// </summary>
    public delegate void CZComReceivedMsgHandler(CZCom_MessageType type, short destAddr, short sourceAddr,
        short cmdClass, short cmdNr, short cmdSubNr, short procId, short errorCode, object data);
}
