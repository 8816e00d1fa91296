using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace TaldaLin.Radio
{
    /// <summary>
    /// Singleton holding the receiver: its band and tuned frequency, the transmitters it can hear,
    /// the one it receives, and the sky target for the autopilot.
    /// </summary>
    public sealed class RadioManager
    {
        private static readonly Lazy<RadioManager> _lazy = new(() => new RadioManager());

        public static RadioManager Instance => _lazy.Value;

        // A beacon is heard when it is within this distance of the tuned frequency.
        private const double ChannelHalfWidthHz = 12_500.0;

        // Nearer than this the transmitter is the receiver's own vessel.
        private const float MinDistanceMeters = 1.0f;

        private readonly List<IRadioTransmitter> _transmitters = new();
        private Vector3 _receiverPositionCcf;

        public IReadOnlyDictionary<RadioBand, RadioBandDefinition> Bands { get; } =
            new Dictionary<RadioBand, RadioBandDefinition>
            {
                [RadioBand.VhfSat] = new(RadioBand.VhfSat, 145_800_000.0, 100_000.0),
                [RadioBand.HydrogenLine] = new(RadioBand.HydrogenLine, 1_420_000_000.0, 1_000_000.0)
            };

        public RadioBand CurrentBand { get; private set; }
        public double TunedFrequencyHz { get; private set; }

        /// <summary>The strongest transmitter heard at the last Update, or null.</summary>
        public IRadioTransmitter ReceivedTransmitter { get; private set; }

        public bool AutoPointEnabled { get; set; }
        public bool HasSkyTarget { get; private set; }

        /// <summary>Unit vector in CCI towards the sky target.</summary>
        public Vector3 SkyTargetDirection { get; private set; }

        private RadioManager()
        {
            SetBand(RadioBand.VhfSat);
        }

        /// <summary>Selects the band and tunes to its centre.</summary>
        public void SetBand(RadioBand band)
        {
            CurrentBand = band;
            TunedFrequencyHz = Bands[band].CenterFrequencyHz;
        }

        /// <summary>Tunes within the current band; a frequency outside it stops at the band's edge.</summary>
        public void SetFrequency(double frequencyHz)
        {
            var def = Bands[CurrentBand];
            TunedFrequencyHz = Math.Clamp(frequencyHz, def.MinFrequencyHz, def.MaxFrequencyHz);
        }

        public void RegisterTransmitter(IRadioTransmitter transmitter)
        {
            _transmitters.Add(transmitter);
        }

        public int GetVesselCountForDebug() => _transmitters.OfType<VesselRadio>().Count();

        public void SetReceiverPose(Vector3 positionCcf, Vector3 forwardCcf)
        {
            _receiverPositionCcf = positionCcf;
        }

        public void SetSkyTarget(SkyDirection direction)
        {
            SkyTargetDirection = direction.ToUnitVector();
            HasSkyTarget = true;
        }

        /// <summary>
        /// Receives the strongest transmitter (power over distance squared) that is enabled, on the
        /// current band, within the channel around the tuned frequency and not the own vessel.
        /// </summary>
        public void Update(float deltaTime)
        {
            IRadioTransmitter best = null;
            double bestStrength = 0.0;

            foreach (var tx in _transmitters)
            {
                if (!tx.Enabled || tx.Band != CurrentBand)
                    continue;
                if (Math.Abs(tx.BeaconFrequencyHz - TunedFrequencyHz) > ChannelHalfWidthHz)
                    continue;

                double distance = Vector3.Distance(tx.WorldPosition, _receiverPositionCcf);
                if (distance < MinDistanceMeters)
                    continue;

                double strength = tx.PowerWatts / (distance * distance);
                if (best == null || strength > bestStrength)
                {
                    best = tx;
                    bestStrength = strength;
                }
            }

            ReceivedTransmitter = best;
        }
    }
}
