// Stand-in for the CAN server's COM library (CZCANSRVLib): the port types that the devices name.
namespace CZCANSRVLib
{
    /// <summary>
    /// Kind of line a port is connected to.
    /// </summary>
    public enum CZCom_PortType
    {
        /// <summary>Serial line.</summary>
        CZCom_PortType_RS232 = 1,
        /// <summary>TCP/IP.</summary>
        CZCom_PortType_IP_TCP = 2,
        /// <summary>CAN bus.</summary>
        CZCOM_PORT_CAN = 3
    }
}
