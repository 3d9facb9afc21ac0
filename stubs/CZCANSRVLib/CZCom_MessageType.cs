// Stand-in for the CAN server's COM library (CZCANSRVLib): the message type of a received message.
namespace CZCANSRVLib
{
    /// <summary>
    /// Type of a message that a port receives.
    /// </summary>
    public enum CZCom_MessageType
    {
        /// <summary>A message carrying a command or its answer.</summary>
        CZCom_MessType_Data = 1
    }
}
