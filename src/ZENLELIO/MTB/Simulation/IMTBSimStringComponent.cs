namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// A part of a simulated device on a serial line that answers text commands.
    /// </summary>
    public interface IMTBSimStringComponent
    {
        /// <summary>
        /// Handles one command line, without its terminator; true if this component took it.
        /// </summary>
        bool ProcessCommand(string cmd, short procID);
    }
}
