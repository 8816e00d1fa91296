/*
 * Draws the receiver window each frame from RadioManager's state and writes the user's choices
 * back to it. Band buttons call SetBand. Whole encoder detents retune by a fixed step through
 * SetFrequency. Sky source buttons set the autopilot's sky target. The Auto-point checkbox writes
 * back only when it is clicked. The Knob Test toggle draws that panel after this window is
 * finished.
 */
using System;
using Brutal.ImGuiApi;

namespace TaldaLin.Radio
{
    /// <summary>
    /// The main RF receiver window: band and frequency readout, band buttons, the tuning encoder,
    /// the received beacon, the sky target for the autopilot and the knob test switch.
    /// </summary>
    public sealed class ReceiverPanel
    {
        private static readonly Lazy<ReceiverPanel> _lazy = new(() => new ReceiverPanel());
        public static ReceiverPanel Instance => _lazy.Value;

        // One encoder detent moves the tuned frequency by one 5 kHz step.
        private const double TuneStepHz = 5_000.0;

        /// <summary>
        /// Passed by ref to the encoder each frame, so its value carries over between frames.
        /// </summary>
        private float _tuneVisual;
        private bool _showKnobTest;

        private ReceiverPanel() { }

        public void Draw()
        {
            RadioFonts.EnsureFontsLoaded();

            var mgr = RadioManager.Instance;
            bool open = true;
            ImGuiWindowFlags flags =
                ImGuiWindowFlags.NoCollapse |
                ImGuiWindowFlags.AlwaysAutoResize |
                ImGuiWindowFlags.NoSavedSettings;

            // Pushed before Begin and popped after End under the same HasB612 test, so the pushes
            // and pops stay paired.
            if (RadioFonts.HasB612)
                ImGui.PushFont(RadioFonts.B612Font);

            if (ImGui.Begin("RF Receiver", ref open, flags))
            {
                ImGui.Text($"Band: {mgr.CurrentBand}");

                if (RadioFonts.HasDigital7)
                    ImGui.PushFont(RadioFonts.Digital7Font);
                // For example, 145,800,000 Hz shows as 145.800 MHz.
                ImGui.Text($"{mgr.TunedFrequencyHz / 1_000_000.0:0.000} MHz");
                if (RadioFonts.HasDigital7)
                    ImGui.PopFont();

                bool first = true;
                foreach (var b in mgr.Bands.Keys)
                {
                    if (!first)
                        ImGui.SameLine();
                    first = false;
                    if (ImGui.Button(b.ToString()))
                        mgr.SetBand(b);
                }

                ImGui.Text("Tune:");
                ImGui.SameLine();
                RadioKnobs.DrawEncoder("##tune", ref _tuneVisual, 48f, 6f, out int detents);
                // Three detents from 145.800 MHz ask for 145.815 MHz; SetFrequency stops that at
                // the band's edge.
                if (detents != 0)
                    mgr.SetFrequency(mgr.TunedFrequencyHz + detents * TuneStepHz);

                ImGui.Text($"RX: {mgr.ReceivedTransmitter?.Identifier ?? "--"}");

                ImGui.Separator();

                foreach (var src in RadioAstronomyManager.Instance.Sources)
                {
                    if (ImGui.Button($"Point {src.DisplayName}"))
                        mgr.SetSkyTarget(src.Direction);
                }

                // A property can't be passed by ref, so the checkbox edits a local copy.
                bool autoPoint = mgr.AutoPointEnabled;
                if (ImGui.Checkbox("Auto-point", ref autoPoint))
                    mgr.AutoPointEnabled = autoPoint;

                ImGui.Checkbox("Knob Test", ref _showKnobTest);
            }
            ImGui.End();

            if (RadioFonts.HasB612)
                ImGui.PopFont();

            // Drawn after End and the font pop, outside this window's Begin/End pair.
            if (_showKnobTest)
                KnobTestPanel.Instance.Draw();
        }
    }
}
