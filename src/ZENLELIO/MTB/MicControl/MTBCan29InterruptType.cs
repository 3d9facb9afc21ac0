namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class of a CAN29 answer.
    /// </summary>
    public enum MTBCan29InterruptType
    {
        /// <summary>Answer to a get (class 24).</summary>
        Event = 8,
        /// <summary>Answer to a set (class 25).</summary>
        Error = 9
    }
}
