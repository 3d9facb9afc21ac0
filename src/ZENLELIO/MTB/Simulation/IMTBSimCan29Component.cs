namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// A part of a simulated CAN29 module that answers some of the module's commands.
    /// </summary>
    public interface IMTBSimCan29Component : IMTBSimComponent
    {
        /// <summary>
        /// Handles a received command; true if this component answered it.
        /// </summary>
        bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes);

        /// <summary>
        /// Told when the module's locks change.
        /// </summary>
        void LocksChanged(object locks);

        /// <summary>
        /// Called when the module starts its simulation.
        /// </summary>
        void StartSimulation();
    }
}
