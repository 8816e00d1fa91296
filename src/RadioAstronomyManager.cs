/*
 * Detects when the receiver's pointing and tuning pick up a fixed sky source, and reacts once on
 * entry and once on exit. The singleton seeds its source list at construction; each Update rotates
 * the CCF pointing vector into CCI, measures its angle to every source and compares the tuned
 * frequency with the source's window. A set of active source ids turns this per-frame test into
 * edge events, so the entry sound plays only when a source starts being received, not on every
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Brutal.Numerics;
using KSA;
using TaldaLin.Audio;

namespace TaldaLin.Radio
{
    public sealed class RadioAstronomyManager
    {
        private static readonly Lazy<RadioAstronomyManager> _lazy =
            new(() => new RadioAstronomyManager());

        public static RadioAstronomyManager Instance => _lazy.Value;

        private readonly List<RadioAstronomySource> _sources = new();
        /// <summary>
        /// Ids of sources currently in beam and on frequency; sources sharing an Id would share one
        /// entry.
        /// </summary>
        private readonly HashSet<string> _activeSources = new();

        public IReadOnlyList<RadioAstronomySource> Sources => _sources;

        private RadioAstronomyManager()
        {
            // Dummy source for testing: e.g., "Vega" at RA=279.234 deg, Dec=+38.783 deg
            // You can completely change these values; they're just configuration.
            _sources.Add(new RadioAstronomySource(
                id: "vega_prime",
                displayName: "Vega",
                raDeg: 279.234,
                decDeg: 38.783,
                beamHalfAngleDeg: 3.0,
                centerFreqHz: 1_420_000_000.0,
                frequencyWindowHz: 50_000.0,   // +/-50 kHz window
                audioClipId: "other_noise"
            ));
        }

        /// <summary>
        /// Call once per frame after Program.ControlledVehicle pose has been sampled.
        /// </summary>
        public void Update(float deltaTime, Celestial parentBody,
            Vector3 receiverForwardCcf, double tunedFrequencyHz)
        {
            // 1) Convert pointing to CCI axes (where the sky lives)
            double3 fwdCcf = new double3(
                receiverForwardCcf.X,
                receiverForwardCcf.Y,
                receiverForwardCcf.Z);

            double3 fwdCci = parentBody.GetCcf2Cci() * fwdCcf;

            var pointingCci = new Vector3(
                (float)fwdCci.X,
                (float)fwdCci.Y,
                (float)fwdCci.Z);

            // A zero forward vector normalizes to NaN, which makes every angle NaN and every
            // source count as out of beam.
            pointingCci = Vector3.Normalize(pointingCci);

            // 2) Evaluate each static source
            foreach (var src in _sources)
            {
                var srcDirCci = src.Direction.ToUnitVector();

                double dot = Vector3.Dot(
                    pointingCci,
                    srcDirCci);

                // Rounding can push the float dot product just past ±1, where Acos returns NaN;
                // clamping keeps the angle defined.
                dot = Math.Clamp(dot, -1.0, 1.0);
                double angleDeg = Math.Acos(dot) * (180.0 / Math.PI);

                bool inBeam = angleDeg <= src.BeamHalfAngleDeg;
                // For the seeded source, a tuning of 1,420,030,000 Hz is 30,000 Hz off center,
                // inside the 50,000 Hz window.
                bool onFreq = Math.Abs(tunedFrequencyHz - src.CenterFrequencyHz)
                               <= src.FrequencyWindowHz;

                string id = src.Id;

                if (inBeam && onFreq)
                {
                    if (!_activeSources.Contains(id))
                    {
                        _activeSources.Add(id);
                        OnSourceEnteredBeam(src, angleDeg);
                    }
                }
                else
                {
                    if (_activeSources.Contains(id))
                    {
                        _activeSources.Remove(id);
                        OnSourceLeftBeam(src);
                    }
                }
            }
        }

        private void OnSourceEnteredBeam(RadioAstronomySource src, double angleDeg)
        {
            Console.WriteLine($"[TaldaLin][Astro] ENTER {src.DisplayName} (angle={angleDeg:F2} deg)");

            GameAudio.PlayOneShot(src.AudioClipId, volume: 0.8f);
        }

        private void OnSourceLeftBeam(RadioAstronomySource src)
        {
            Console.WriteLine($"[TaldaLin][Astro] LEAVE {src.DisplayName}");
        }
    }
}
