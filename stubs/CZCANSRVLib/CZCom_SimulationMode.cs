// Stand-in for the CAN server's COM library (CZCANSRVLib): the simulation modes that the devices set.
namespace CZCANSRVLib
{
    /// <summary>
    /// Mode the CAN server runs in while a simulated device is connected.
    /// </summary>
    public enum CZCom_SimulationMode
    {
        /// <summary>CAN29 messages are echoed to the simulated module.</summary>
        CZCom_SimMode_CAN2Echo = 1,
        /// <summary>Simulation mode, as laser module 800 sets it.</summary>
        CZCOM_MODE_SIM = 2,
        /// <summary>Everything on the port is simulated.</summary>
        maFullSimulation = 3
    }
}
