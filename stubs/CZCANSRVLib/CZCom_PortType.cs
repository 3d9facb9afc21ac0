// Stand-in for the CAN server's COM library (CZCANSRVLib): the port types that the devices name.
// Names that the devices use in the same place are one value.
namespace CZCANSRVLib
{
    /// <summary>
    /// Kind of line a port is connected to.
    /// </summary>
    public enum CZCom_PortType
    {
        /// <summary>Serial line.</summary>
        CZCom_PortType_RS232 = 1,
        /// <summary>Serial line (older name).</summary>
        ptRS232 = 1,
        /// <summary>TCP/IP.</summary>
        CZCom_PortType_IP_TCP = 2,
        /// <summary>TCP/IP (older name).</summary>
        ptEth_PYHSL38 = 2,
        /// <summary>TCP/IP (older name).</summary>
        CZCOM_PORT_TCPIP = 2,
        /// <summary>CAN bus.</summary>
        CZCOM_PORT_CAN = 3
    }
}
