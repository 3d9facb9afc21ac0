namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Component numbers shared by the CAN29 modules.
    /// </summary>
    public static class MTBComponents
    {
        /// <summary>The axis that stands for the whole module (0x80, as the LSM 800 status reads use it).</summary>
        public const int AXIS_COM = 0x80;
    }
}
