// Stand-in for the CAN server's COM library (CZCANSRVLib): the message type of a received message.
// The devices wait for the incoming command under three names: they are one value.
namespace CZCANSRVLib
{
    /// <summary>
    /// Type of a message that a port receives.
    /// </summary>
    public enum CZCom_MessageType
    {
        /// <summary>A message carrying a command or its answer.</summary>
        CZCom_MessType_Data = 1,
        /// <summary>Same as <see cref="CZCom_MessType_Data"/> (older name).</summary>
        MSG_REQ = 1,
        /// <summary>Same as <see cref="CZCom_MessType_Data"/> (older name).</summary>
        maReply = 1
    }
}
