/*
 * Each test drives the mod through a Harness, disposed at the end, the way the loader and the game
 * would: it places vehicles, flies them, runs frames with optional ImGui input, and checks the
 * log, the rendered screen text, the receiver state and the recorded sounds. State lives in shared
 * statics (RadioManager.Instance, Program.ControlledVehicle, SoundOutput.Played), so tests compare
 * counts against a value read first rather than against zero. Input given to a frame shows on the
 * screen one frame later, which is why many asserts come after an extra h.Frame().
 */
using System;
using System.Linq;
using System.Numerics;
using Brutal.ImGuiApi;
using KSA;
using TaldaLin.Radio;
using Xunit;

namespace TaldaLin.Tests
{
    /// <summary>One test a job, through the mod as the loader and the game drive it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Read once, when the class loads, from the first astronomy source; the astronomy and
        /// autopilot tests aim relative to this direction.
        /// </summary>
        private static readonly Vector3 Vega = RadioAstronomyManager.Instance.Sources[0].Direction.ToUnitVector();

        /// <summary>
        /// Single throws unless exactly one screen line starts with "| RX: ", so every caller also
        /// requires that the receiver panel is drawn once.
        /// </summary>
        private static string RxLine(string screen) => screen.Split('\n').Single(l => l.StartsWith("| RX: ")).Trim();

        [Fact]
        public void Load_LogsBandTunedFrequencyAndVesselCount()
        {
            // The first Init logs the default band, the tuned frequency and a vessel count that
            // must equal the manager's own count.
            using var h = new Harness();
            h.Mod.Init(new Mod());
            int before = RadioManager.Instance.GetVesselCountForDebug();
            Assert.Contains($"Init complete. Band=VhfSat, tuned=145800000 Hz, vessels={before}", h.Log);

            // Flying one more vehicle and running Init again must raise the logged count by
            // exactly one.
            h.Fly(h.Vehicle(0, 700_000, -50_000));
            h.Mod.Init(new Mod());
            Assert.Contains($"vessels={before + 1}", h.Log);
        }

        [Fact]
        public void Frame_HandsTheVehiclePoseToTheReceiver_AndTheOriginWithoutOne()
        {
            using var h = new Harness();
            var near1 = h.Vehicle(-700_000, 0, 10_000);
            var near2 = h.Vehicle(-700_000, 0, -10_000);
            var atCentre = h.Vehicle(0, 0, 10);
            h.Fly(near1);
            h.Fly(near2);
            h.Fly(atCentre);

            // The listener sits 50 m from near1. Moving it to mirror near2 must change the RX line
            // and make near2 the received transmitter.
            var listener = h.Vehicle(-700_000, 0, 10_050);
            string rx1 = RxLine(h.Fly(listener));
            listener.PositionCci = new Brutal.Numerics.double3(-700_000, 0, -10_050);
            string rx2 = RxLine(h.Frame());
            Assert.NotEqual(rx1, rx2);
            Assert.True(Vector3.Distance(RadioManager.Instance.ReceivedTransmitter.WorldPosition, h.Ccf(near2)) < 1f);

            // With no controlled vehicle the receiver still draws and listens from the origin, so
            // atCentre, 10 m from it, is the transmitter received.
            Program.ControlledVehicle = null;
            string screen = h.Frame();
            Assert.Contains("+-- RF Receiver", screen);
            Assert.True(Vector3.Distance(RadioManager.Instance.ReceivedTransmitter.WorldPosition, h.Ccf(atCentre)) < 1f);
        }

        [Fact]
        public void Beacons_SecondVesselIsReceived_OwnIsNot()
        {
            using var h = new Harness();
            var a = h.Vehicle(0, -700_000, 20_000);
            var b = h.Vehicle(0, -700_000, 20_100);
            // Flown alone, a must not hear its own beacon: either nothing is received or the
            // source is more than 1 km away.
            h.Fly(a);
            Assert.True(RadioManager.Instance.ReceivedTransmitter == null ||
                        Vector3.Distance(RadioManager.Instance.ReceivedTransmitter.WorldPosition, h.Ccf(a)) > 1_000f);

            // b is flown first and a last, so a listens while b, 100 m away, transmits.
            h.Fly(b);
            string screen = h.Fly(a);
            var rx = RadioManager.Instance.ReceivedTransmitter;
            Assert.IsType<VesselRadio>(rx);
            Assert.True(Vector3.Distance(rx.WorldPosition, h.Ccf(b)) < 1f);
            Assert.Equal($"| RX: {rx.Identifier}", RxLine(screen));
            // The identifier shown for a vessel is six upper-case hex digits.
            Assert.Matches("^[0-9A-F]{6}$", rx.Identifier);
        }

        [Fact]
        public void Astronomy_EntersOnceOnBeamAndFrequency_LeavesWhenLost()
        {
            using var h = new Harness();
            var a = h.Vehicle(400_000, 500_000, 0);
            // aside is perpendicular to Vega, so OffVega(deg) is a unit vector exactly deg degrees
            // off Vega.
            var aside = Vector3.Normalize(Vector3.Cross(Vega, Vector3.UnitZ));
            Vector3 OffVega(double deg) =>
                Vega * (float)Math.Cos(deg * Math.PI / 180) + aside * (float)Math.Sin(deg * Math.PI / 180);
            Program.ControlledVehicle = a;
            // The HydrogenLine band is selected before aiming, so only the pointing angle decides
            // entry.
            h.Frame(() => ImGui.Click("HydrogenLine"));
            int played = SoundOutput.Played.Count;

            // At 3.1 degrees there is no entry. At 2.9 degrees there is, so the beam edge lies
            // between the two.
            Harness.PointX(a, OffVega(3.1));
            h.Frame();
            Assert.DoesNotContain("ENTER", h.Log);

            Harness.PointX(a, OffVega(2.9));
            h.Frame();
            // The second frame checks that staying on target neither logs ENTER again nor replays
            // the cue; only one sound, at volume 0.8, is added.
            h.Frame();
            Assert.Equal(1, Harness.Count(h.Log, "[TaldaLin][Astro] ENTER Vega (angle=2.90 deg)"));
            Assert.Equal(played + 1, SoundOutput.Played.Count);
            Assert.EndsWith("other_noise.wav", SoundOutput.Played[^1].File);
            Assert.Equal(0.8f, SoundOutput.Played[^1].Volume);

            h.Frame(() => ImGui.Wheel("##tune", 11));  // 55 kHz above the line's centre
            h.Frame();
            h.Frame();
            Assert.Equal(1, Harness.Count(h.Log, "LEAVE Vega"));
            Assert.Equal(1, Harness.Count(h.Log, "ENTER Vega"));

            // Tuning back re-enters the source. Pointing the X axis straight away from Vega then
            // loses it, so each event has now been logged twice.
            h.Frame(() => ImGui.Wheel("##tune", -11));
            h.Frame();
            Harness.PointX(a, -Vega);
            h.Frame();
            Assert.Equal(2, Harness.Count(h.Log, "ENTER Vega"));
            Assert.Equal(2, Harness.Count(h.Log, "LEAVE Vega"));
        }

        [Fact]
        public void Autopilot_PointAndAutoPointSetTheFlightComputer()
        {
            using var h = new Harness();
            var a = h.Vehicle(-400_000, -500_000, 0);
            Program.ControlledVehicle = a;
            // Clicking Point Vega leaves the flight computer not tracking, as the next assert
            // requires.
            h.Frame(() => ImGui.Click("Point Vega"));
            h.Frame();
            Assert.Equal(FlightComputerAttitudeTrackTarget.None, a.FlightComputer.AttitudeTrackTarget);

            // Auto-point puts the flight computer into Custom tracking, with the target matching
            // Vega within 1e-6 per unit vector.
            h.Frame(() => ImGui.Click("Auto-point"));
            h.Frame();
            var target = a.FlightComputer.CustomAttitudeTarget;
            Assert.Equal(FlightComputerAttitudeTrackTarget.Custom, a.FlightComputer.AttitudeTrackTarget);
            Assert.True(Vector3.Distance(Vega, new Vector3((float)target.X, (float)target.Y, (float)target.Z)) < 1e-6f);
        }

        [Fact]
        public void ReceiverPanel_BandButtonRetunesToCentre_EncoderStepsAndStopsAtTheEdge()
        {
            using var h = new Harness();
            h.Frame(() => ImGui.Click("HydrogenLine"));
            // This frame still shows the band centre. The two detents show next frame as 1420.010,
            // so one detent is 5 kHz.
            string screen = h.Frame(() => ImGui.Wheel("##tune", 2));
            Assert.Contains("| Band: HydrogenLine", screen);
            Assert.Contains("| 1420.000 MHz", screen);
            // -200 detents would go 1 MHz down, but the frequency stops at 1419.500, the band edge
            // shown by the next frame.
            Assert.Contains("| 1420.010 MHz", h.Frame(() => ImGui.Wheel("##tune", -200)));
            Assert.Contains("| 1419.500 MHz", h.Frame(() => ImGui.Click("VhfSat")));
            Assert.Contains("| 145.800 MHz", h.Frame());
        }

        [Fact]
        public void KnobTestPanel_FineTuneAddsOffsetToBase_CaptureAndReset()
        {
            using var h = new Harness();
            h.Frame(() => ImGui.Click("Knob Test"));
            // The knob panel reflects a drag in the same frame. A 1000-pixel drag either way
            // saturates, so the offset stops at +25000 Hz and then, after the opposite drag, at
            // -25000 Hz around the 145.800 base.
            string screen = h.Frame(() => ImGui.Drag("##knob_fine", -1000));
            Assert.Contains("| Offset: +25000.0 Hz", screen);
            Assert.Contains("| Current: 145.825.000", screen);
            screen = h.Frame(() => ImGui.Drag("##knob_fine", 1000));
            // The receiver panel still shows the previous frame's 145.825 MHz while the knob panel
            // already shows 145.775.
            Assert.Contains("| 145.825 MHz", screen);
            Assert.Contains("| Current: 145.775.000", screen);

            // Capturing moves the current frequency into the base and zeroes the offset, so the
            // current frequency stays unchanged.
            h.Frame(() => ImGui.Click("Capture Current as Base"));
            screen = h.Frame();
            Assert.Contains("| Base Frequency (anchor for fine tune): 145.775.000", screen);
            Assert.Contains("| Offset: 0 Hz", screen);
            Assert.Contains("| Current: 145.775.000", screen);

            Assert.Contains("| Level: 0.65", h.Frame(() => ImGui.Wheel("##knob_volume", -2)));
            h.Frame(() => ImGui.Drag("##knob_fine", -100));
            // Reset restores the level to 0.70 and the offset to zero, undoing both earlier
            // changes.
            screen = h.Frame(() => ImGui.Click("Reset All Knobs"));
            Assert.Contains("| Level: 0.70", screen);
            Assert.Contains("| Offset: 0 Hz", screen);
            // Two drags of +3 together take the level from 0.70 to 0.75.
            h.Frame(() => ImGui.Drag("##knob_volume", 3));
            Assert.Contains("| Level: 0.75", h.Frame(() => ImGui.Drag("##knob_volume", 3)));

            // The Knob Test button toggles, so a second click hides the panel.
            Assert.DoesNotContain("+-- Knob Test", h.Frame(() => ImGui.Click("Knob Test")));
        }

        [Fact]
        public void RadarAltimeterWindow_ShowsHeight_ErrorNoVehicle_AndClosingSticks()
        {
            using var h = new Harness();
            Program.ControlledVehicle = h.Vehicle(300_000, 0, 700_000);
            // The altimeter window stays hidden until the RA button is clicked.
            Assert.DoesNotContain("AGL:", h.Frame());
            Assert.Contains("| AGL: 161577.3 m", h.Frame(() => ImGui.Click("RA")));

            // A vehicle whose altitude call throws must show <error> instead of failing the frame.
            // With no vehicle the window says so.
            Assert.Contains("| AGL: <error>", h.Fly(new FailingVehicle(h.Vehicle(0, 650_000, 0).Orbit)));
            Assert.Contains("| No active vehicle", h.Fly(null));

            // The close frame still draws the window. Later frames must keep it shut.
            Assert.Contains("+-- Pelvazo RA Debug", h.Frame(() => ImGui.Close("Pelvazo RA Debug")));
            Assert.DoesNotContain("Pelvazo", h.Frame());
            Assert.DoesNotContain("Pelvazo", h.Frame());
        }

        /// <summary>
        /// Exists only to make GetRadarAltitude throw, so that the window's error path runs.
        /// </summary>
        private sealed class FailingVehicle : Vehicle
        {
            public FailingVehicle(Orbit orbit) : base(orbit, new Brutal.Numerics.double3(0, 650_000, 0)) { }

            public override double GetRadarAltitude() => throw new InvalidOperationException("no terrain");
        }
    }
}
