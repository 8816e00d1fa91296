namespace TaldaLin.Radio
{
    /// <summary>
    /// Defines a single radio band: which logical RadioBand it is, its center
    /// frequency, and its bandwidth. This is intentionally minimal and static.
    /// </summary>
    public sealed class RadioBandDefinition
    {
        /// <summary>The logical band this definition corresponds to.</summary>
        public RadioBand Band { get; }

        /// <summary>
        /// Nominal center frequency for this band (for the VHF sat default, 145.8 MHz).
        /// </summary>
        public double CenterFrequencyHz { get; }

        /// <summary>
        /// Total effective bandwidth around the center frequency. For VHF ham-style
        /// bands, a 100 kHz span is a reasonable first approximation.
        /// </summary>
        public double BandwidthHz { get; }

        public double MinFrequencyHz => CenterFrequencyHz - BandwidthHz / 2.0;
        public double MaxFrequencyHz => CenterFrequencyHz + BandwidthHz / 2.0;

        public RadioBandDefinition(RadioBand band, double centerFrequencyHz, double bandwidthHz)
        {
            Band = band;
            CenterFrequencyHz = centerFrequencyHz;
            BandwidthHz = bandwidthHz;
        }
    }
}
