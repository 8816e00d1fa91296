/*
 * Provides two IRadioTransmitter implementations: a vessel radio whose position has a public
 * setter, and a nested fixed-site transmitter with its own position method. Both let callers
 * change identifier, band, frequency and enabled state through methods, start enabled, and report
 * a constant power, 5 W for the vessel and 50 W for the fixed site. Identifiers set later must
 * pass the same trim, 3-6 character and upper-case rule.
 */
using System;
using System.Numerics;

namespace TaldaLin.Radio
{

    /// <summary>
    /// Concrete IRadioTransmitter representing a vessel radio.
    /// Position and frequency can be updated each frame from KSA side.
    /// </summary>
    public sealed class VesselRadio : IRadioTransmitter
    {
        public Guid VesselId { get; }
        public string Identifier { get; private set; }
        public RadioBand Band { get; private set; }

        public double BeaconFrequencyHz { get; private set; }

        public float PowerWatts => 5.0f; // rover/rocket-scale; tweak later
        public Vector3 WorldPosition { get; set; }

        /// <summary>
        /// Id mirrors VesselId, so the transmitter's identity is the vessel's.
        /// </summary>
        public Guid Id => VesselId;
        public bool Enabled { get; private set; } = true;

        public VesselRadio(
            Guid vesselId,
            string identifier,
            RadioBand band,
            double beaconFrequencyHz)
        {
            VesselId = vesselId;
            // The constructor stores the identifier as given, without the trimming, length check
            // or upper-casing that SetIdentifier applies.
            Identifier = identifier;
            Band = band;
            BeaconFrequencyHz = beaconFrequencyHz;
        }

        /// <summary>
        /// Update the human-facing callsign / name.
        /// </summary>
        public void SetIdentifier(string newId)
        {
            // Invalid input is ignored and the previous identifier kept: "ab" is too short after
            // trimming, while "  ab1c " becomes "AB1C".
            if (string.IsNullOrWhiteSpace(newId))
                return;

            newId = newId.Trim();

            // Constraint: 3-6 chars for now
            if (newId.Length < 3 || newId.Length > 6)
                return;

            Identifier = newId.ToUpperInvariant();
        }

        /// <summary>
        /// Update the beacon frequency (per-band).
        /// </summary>
        public void SetBandAndFrequency(RadioBand band, double frequencyHz)
        {
            // Band and frequency are stored together as given, with no range check here.
            Band = band;
            BeaconFrequencyHz = frequencyHz;
        }

        /// <summary>
        /// Enable or disable this transmitter.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
        }
        public sealed class FixedTransmitter : IRadioTransmitter
        {
            public Guid Id { get; }
            public string Identifier { get; private set; }
            public RadioBand Band { get; private set; }

            public double BeaconFrequencyHz { get; private set; }

            public Vector3 WorldPosition { get; private set; }

            public float PowerWatts => 50.0f; // tweak later

            public bool Enabled { get; private set; } = true;

            public FixedTransmitter(
                Guid id,
                string identifier,
                RadioBand band,
                double beaconFrequencyHz,
                Vector3 worldPosition)
            {
                Id = id;
                // Blank names fall back to FIXED; others are trimmed and upper-cased but not
                // length-checked as in SetIdentifier, so a 10-character name is kept.
                Identifier = string.IsNullOrWhiteSpace(identifier) ? "FIXED" : identifier.Trim().ToUpperInvariant();
                Band = band;
                BeaconFrequencyHz = beaconFrequencyHz;
                WorldPosition = worldPosition;
            }

            public void SetIdentifier(string newId)
            {
                if (string.IsNullOrWhiteSpace(newId))
                    return;

                newId = newId.Trim();
                if (newId.Length < 3 || newId.Length > 6)
                    return;

                Identifier = newId.ToUpperInvariant();
            }

            public void SetBandAndFrequency(RadioBand band, double frequencyHz)
            {
                Band = band;
                BeaconFrequencyHz = frequencyHz;
            }

            public void SetEnabled(bool enabled)
            {
                Enabled = enabled;
            }

            public void SetPosition(Vector3 position)
            {
                WorldPosition = position;
            }
        }
    }


}
