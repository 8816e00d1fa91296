namespace TaldaLin.Radio
{
    /// <summary>
    /// A fixed radio source on the sky: its direction, beam acceptance,
    /// frequency window and the audio cue played when it is received.
    /// </summary>
    public sealed class RadioAstronomySource
    {
        public string Id { get; }
        public string DisplayName { get; }
        public SkyDirection Direction { get; }
        public double BeamHalfAngleDeg { get; }
        public double CenterFrequencyHz { get; }
        public double FrequencyWindowHz { get; }
        public string AudioClipId { get; }

        public RadioAstronomySource(
            string id,
            string displayName,
            double raDeg,
            double decDeg,
            double beamHalfAngleDeg,
            double centerFreqHz,
            double frequencyWindowHz,
            string audioClipId)
        {
            Id = id;
            DisplayName = displayName;
            Direction = new SkyDirection(raDeg, decDeg);
            BeamHalfAngleDeg = beamHalfAngleDeg;
            CenterFrequencyHz = centerFreqHz;
            FrequencyWindowHz = frequencyWindowHz;
            AudioClipId = audioClipId;
        }
    }
}
