/*
 * Holds one transmitter's settings as plain properties that the constructor fills and only code in
 * the same assembly can change later, while Id stays fixed once set. A null identifier is stored
 * as an empty string, so readers never see null.
 */
using System;
using System.Numerics;

namespace TaldaLin.Radio
{
    /// <summary>
    /// Simple mutable transmitter used by the PoC services.
    /// Internal so that our outside plugin code can't create arbitrary ones.
    /// </summary>
    internal sealed class MutableRadioTransmitter : IRadioTransmitter
    {
        public Guid Id { get; }

        public string Identifier { get; internal set; }
        public RadioBand Band { get; internal set; }
        public double BeaconFrequencyHz { get; internal set; }
        public bool Enabled { get; internal set; }
        public Vector3 WorldPosition { get; internal set; }
        public float PowerWatts { get; internal set; }

        public MutableRadioTransmitter(
            Guid id,
            string identifier,
            RadioBand band,
            double beaconFrequencyHz,
            Vector3 worldPosition,
            float powerWatts,
            bool enabled)
        {
            Id = id;
            Identifier = identifier ?? string.Empty;
            Band = band;
            BeaconFrequencyHz = beaconFrequencyHz;
            WorldPosition = worldPosition;
            PowerWatts = powerWatts;
            Enabled = enabled;
        }
    }
}
