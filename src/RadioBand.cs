namespace TaldaLin.Radio
{
    /// <summary>
    /// The logical radio bands the receiver can be set to; RadioManager holds the definition of
    /// each.
    /// </summary>
    public enum RadioBand
    {
        /// <summary>VHF amateur satellite band, where the vessel beacons transmit.</summary>
        VhfSat,

        /// <summary>The 21 cm hydrogen line at 1,420 MHz, where the sky sources are heard.</summary>
        HydrogenLine
    }
}
