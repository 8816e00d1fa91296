/*
 * Checks the rules the jobs rely on, each in isolation: knob and encoder input, transmitter
 * identifiers, the sky grid's segment output, one-time font loading and sound cue handling. The
 * Knob and Encoder helpers queue the input, draw a single control and end the ImGui frame, so
 * every call is one complete frame. The grid and identifier tests need no Harness; the rest read
 * its log or SoundOutput.Played.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Brutal.ImGuiApi;
using KSA;
using TaldaLin.Audio;
using TaldaLin.Radio;
using Xunit;

namespace TaldaLin.Tests
{
    /// <summary>The rules the jobs rest on: knobs, transmitter names, the sky grid, fonts and sound cues.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Returns whether the control reported itself held this frame; the value changes through
        /// ref.
        /// </summary>
        private static bool Knob(string id, ref float value, RadioKnobs.KnobParams p, Action input)
        {
            input();
            bool held = RadioKnobs.Draw(id, ref value, in p);
            ImGui.EndFrame();
            return held;
        }

        private static int Encoder(string id, Action input, out bool held)
        {
            input();
            float visual = 0f;
            // 48 and 6 are passed unchanged on every call. The counts below match one detent for
            // every 6 pixels of drag.
            held = RadioKnobs.DrawEncoder(id, ref visual, 48f, 6f, out int detents);
            ImGui.EndFrame();
            return detents;
        }

        [Fact]
        public void Knob_WheelStepsSnapsFromZeroAndClamps_ReturnsWhetherHeld()
        {
            using var h = new Harness();
            float v = 0.5f;
            // One wheel notch on Generic01 adds 0.03 and does not count as held. A 20-pixel upward
            // drag adds 0.10 and does count as held.
            Assert.False(Knob("##k", ref v, RadioKnobs.Generic01, () => ImGui.Wheel("##k", 1)));
            Assert.Equal(0.53f, v, 4);
            Assert.True(Knob("##k", ref v, RadioKnobs.Generic01, () => ImGui.Drag("##k", -20)));
            Assert.Equal(0.63f, v, 4);
            // Input aimed at another id must leave this knob alone.
            Assert.False(Knob("##k", ref v, RadioKnobs.Generic01, () => ImGui.Wheel("##other", 1)));
            Assert.Equal(0.63f, v, 4);

            v = 0.99f;
            Knob("##k", ref v, RadioKnobs.Generic01, () => ImGui.Wheel("##k", 2));
            Assert.Equal(1f, v);
            v = 0.1f;
            Knob("##k", ref v, RadioKnobs.Volume, () => ImGui.Drag("##k", 1000));
            Assert.Equal(1f, v);

            // With a step of 0.25 counted from zero, 0.6 is 2.4 steps and rounds to 0.5, while
            // 0.05 rounds to 0 and then comes up to 0.1. No input is needed for either.
            var offsetSteps = new RadioKnobs.KnobParams(40f, 0.005f, 0.1f, 1f, 0.5f, snapToStep: true, step: 0.25f);
            v = 0.6f;
            Knob("##k", ref v, offsetSteps, () => { });
            Assert.Equal(0.5f, v, 4);
            v = 0.05f;
            Knob("##k", ref v, offsetSteps, () => { });
            Assert.Equal(0.1f, v, 4);
        }

        [Fact]
        public void Encoder_GivesWholeDetentsKeepingTheRemainder_BothWays_AndWheelNotches()
        {
            using var h = new Harness();
            // An upward drag of 14 gives 2 detents and keeps 2 pixels. Adding 4 makes 6, so 1
            // detent. Downward 7 gives -1 and keeps 1; 5 more makes 6, so -1 again. A final 5
            // stays below a detent and gives 0.
            Assert.Equal(2, Encoder("##enc", () => ImGui.Drag("##enc", -14), out bool held));
            Assert.True(held);
            Assert.Equal(1, Encoder("##enc", () => ImGui.Drag("##enc", -4), out _));
            Assert.Equal(-1, Encoder("##enc", () => ImGui.Drag("##enc", 7), out _));
            Assert.Equal(-1, Encoder("##enc", () => ImGui.Drag("##enc", 5), out _));
            Assert.Equal(0, Encoder("##enc", () => ImGui.Drag("##enc", 5), out _));
            // Wheel notches count one detent each and do not count as held.
            Assert.Equal(3, Encoder("##enc", () => ImGui.Wheel("##enc", 3), out held));
            Assert.False(held);
        }

        [Fact]
        public void Transmitters_IdentifierIsThreeToSixCharactersUpperCased_BlankFixedNameIsFixed()
        {
            var radio = new VesselRadio(Guid.NewGuid(), "ABC123", RadioBand.VhfSat, 145_800_000.0);
            // Input is trimmed and upper-cased. Names shorter than 3 or longer than 6 characters,
            // blank names and null are ignored, keeping the last good identifier.
            radio.SetIdentifier(" kx7 ");
            Assert.Equal("KX7", radio.Identifier);
            foreach (var rejected in new[] { "ab", "abcdefg", "   ", null })
            {
                radio.SetIdentifier(rejected);
                Assert.Equal("KX7", radio.Identifier);
            }

            // A blank name given to a fixed transmitter becomes FIXED, and later changes follow
            // the same length rules.
            var fixedTx = new VesselRadio.FixedTransmitter(Guid.NewGuid(), "  ", RadioBand.VhfSat, 145_800_000.0, Vector3.Zero);
            Assert.Equal("FIXED", fixedTx.Identifier);
            fixedTx.SetIdentifier("ab");
            Assert.Equal("FIXED", fixedTx.Identifier);
            fixedTx.SetIdentifier("gs1");
            Assert.Equal("GS1", fixedTx.Identifier);
        }

        [Fact]
        public void Grid_DrawsSeventeenLinesOf180SegmentsOnTheSphere_NothingForBadInput()
        {
            var body = new Celestial(600_000.0, 0.5);
            var segments = new List<(Vector3 From, Vector3 To)>();
            CelestialGridHelper.DrawRaDecGrid(body, 1000f, (from, to, color) => segments.Add((from, to)));
            // The callback receives 17 lines of 180 segments, each ending on a sphere of radius
            // 1000.
            Assert.Equal(17 * 180, segments.Count);
            Assert.All(segments, s => Assert.Equal(1000f, s.To.Length(), 1));

            // A null body, a zero radius and a null callback each add nothing and must not throw.
            CelestialGridHelper.DrawRaDecGrid(null, 1000f, (from, to, color) => segments.Add((from, to)));
            CelestialGridHelper.DrawRaDecGrid(body, 0f, (from, to, color) => segments.Add((from, to)));
            CelestialGridHelper.DrawRaDecGrid(body, 1000f, null);
            Assert.Equal(17 * 180, segments.Count);
        }

        [Fact]
        public void Fonts_MissingFilesLeaveBothFlagsFalse_AndAreTriedOnce()
        {
            using var h = new Harness();
            RadioFonts.EnsureFontsLoaded();
            // The number of font log lines after the first attempt is the baseline. A later frame
            // and a second call must not add any.
            int tried = Harness.Count(h.Log, "[TaldaLin][Fonts]");
            h.Frame();
            RadioFonts.EnsureFontsLoaded();
            Assert.False(RadioFonts.HasB612);
            Assert.False(RadioFonts.HasDigital7);
            Assert.Equal(tried, Harness.Count(h.Log, "[TaldaLin][Fonts]"));
        }

        [Fact]
        public void Cue_VolumeIsClamped_MissingClipIsReportedWithoutThrowing()
        {
            using var h = new Harness();
            int played = SoundOutput.Played.Count;
            // 1.5 is clamped to 1 before playback.
            GameAudio.PlayOneShot("other_noise", 1.5f);
            Assert.Equal(1f, SoundOutput.Played[^1].Volume);

            // A missing clip adds no sound and logs one not-found line instead of throwing.
            GameAudio.PlayOneShot("no_such_clip", 0.5f);
            Assert.Equal(played + 1, SoundOutput.Played.Count);
            Assert.Equal(1, Harness.Count(h.Log, "[TaldaLin][Audio] Clip 'no_such_clip' not found"));
        }
    }
}
