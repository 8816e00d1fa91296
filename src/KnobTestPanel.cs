/*
 * Shows a standalone ImGui window of rotary knobs and, while it is drawn, retunes the shared
 * RadioManager to a base frequency plus a bipolar fine-tune offset. The singleton keeps each
 * knob's value in its own field between frames; Draw passes them by ref to RadioKnobs.Draw, then
 * derives and displays the results. The base frequency is captured from the manager on the first
 * drawn frame and again on demand, and FormatFrequency renders frequencies as dotted MHz.kHz.Hz
 * groups.
 */
using System;
using Brutal.ImGuiApi;
using Brutal.Numerics;

namespace TaldaLin.Radio
{
    /// <summary>
    /// Small ImGui window dedicated to testing new rotary-knob widgets
    /// without polluting the main RF receiver panel.
    /// </summary>
    public sealed class KnobTestPanel
    {
        /// <summary>
        /// Lazy construction builds the single panel on first access to Instance, and the private
        /// constructor blocks other instances, so knob values persist across frames.
        /// </summary>
        private static readonly Lazy<KnobTestPanel> _lazy = new(() => new KnobTestPanel());
        public static KnobTestPanel Instance => _lazy.Value;

        // All values are normalized 0..1 for now
        private float _volume = RadioKnobs.Volume.DefaultValue;
        private float _squelch = RadioKnobs.Squelch.DefaultValue;
        private float _generic = RadioKnobs.Generic01.DefaultValue;

        // Current Hz anchor ("middle" of the fine-tune range)
        private double _baseFreqHz = 145_800_000.0;

        // Fine-tune offset as normalized [-1..+1] around 0
        private float _fineOffsetNorm = 0.0f;

        // Simple channel index 0..7
        private float _channelIndex = 0.0f;

        // Fine-tune span: ±50 kHz
        private const double SpanHz = 50_000.0;

        private const double FineSpanHz = 50_000.0;

        // Have we captured the initial base frequency?
        private bool _initializedBaseFreq = false;

        private KnobTestPanel() { }

        public void Draw()
        {
            bool open = true;
            ImGuiWindowFlags flags =
                ImGuiWindowFlags.NoCollapse |
                ImGuiWindowFlags.NoSavedSettings;

            // ImGui requires End after every Begin, even when Begin returns false and nothing is
            // drawn.
            if (!ImGui.Begin("Knob Test", ref open, flags))
            {
                ImGui.End();
                return;
            }

            var mgr = RadioManager.Instance;

            // First time we see the panel: anchor the base to the current radio freq
            if (!_initializedBaseFreq)
            {
                // Anchoring sits after the Begin check, so it waits for the first frame the window
                // actually draws.
                _baseFreqHz = mgr.TunedFrequencyHz;
                _initializedBaseFreq = true;
            }

            // ===== TITLE =====
            ImGui.Text("Experimental Knob Panel");
            ImGui.Separator();

            // ===== BASE FREQUENCY / RESET =====
            ImGui.Text("Base Frequency (anchor for fine tune):");
            ImGui.SameLine();
            ImGui.TextColored(new float4(0.8f, 0.9f, 1.0f, 1.0f), FormatFrequency(_baseFreqHz));

            // Small spacer
            ImGui.Dummy(new float2(0.0f, 4.0f));

            if (ImGui.Button("Capture Current as Base"))
            {
                // Capturing also zeroes the fine offset, so the retune below leaves the frequency
                // where it was.
                _baseFreqHz = mgr.TunedFrequencyHz;
                _fineOffsetNorm = 0.0f;
            }
            ImGui.SameLine();
            if (ImGui.Button("Reset All Knobs"))
            {
                // Fine tune returns to the knob's own default here, while the capture button sets
                // it to zero.
                _fineOffsetNorm = RadioKnobs.FineTune.DefaultValue;
                _volume = RadioKnobs.Volume.DefaultValue;
                _squelch = RadioKnobs.Squelch.DefaultValue;
                _generic = RadioKnobs.Generic01.DefaultValue;
                _channelIndex = 0.0f;
            }

            ImGui.Separator();

            // ===== COLUMN LAYOUT (left: RF, right: AF/Misc) =====
            ImGui.Columns(2, "knob_columns", false);

            // ----- Column 0: RF -----
            ImGui.Text("RF Controls");
            ImGui.Separator();

            // Fine Tune bipolar knob
            ImGui.Text("Fine Tune:");
            ImGui.SameLine();
            var fineParams = RadioKnobs.FineTune;
            RadioKnobs.Draw("##knob_fine", ref _fineOffsetNorm, in fineParams);

            // The -1..+1 offset is scaled by half of FineSpanHz: 0.4 gives 0.4 × 25,000 = +10,000
            // Hz above the base.
            var offsetHz = _fineOffsetNorm * (FineSpanHz / 2.0);
            var freqHz = _baseFreqHz + offsetHz;

            // Runs on every drawn frame, not only when the knob moves, so while this window is
            // visible the manager is repeatedly asked for base plus offset.
            mgr.SetFrequency(freqHz);

            ImGui.Text($"Offset: {offsetHz:+0.0;-0.0;0} Hz");
            // Shows the manager's frequency read back after SetFrequency, not the locally computed
            // freqHz.
            ImGui.Text($"Current: {FormatFrequency(mgr.TunedFrequencyHz)}");

            ImGui.Dummy(new float2(0.0f, 8.0f));

            ImGui.Text("Channel Selector:");
            var chanParams = RadioKnobs.MakeDetentSelector(7, 0);
            RadioKnobs.Draw("##knob_channel", ref _channelIndex, in chanParams);

            // The cast truncates, so a knob value of 3.9 shows as channel 3.
            int chanIdx = (int)_channelIndex;
            ImGui.Text($"Channel: {chanIdx}");

            ImGui.NextColumn();

            // ----- Column 1: AF & Misc -----
            ImGui.Text("AF & Misc Controls");
            ImGui.Separator();

            ImGui.Text("Volume (AF Gain):");
            ImGui.SameLine();
            RadioKnobs.Draw("##knob_volume", ref _volume, RadioKnobs.Volume);
            ImGui.Text($"Level: {_volume:0.00}");

            ImGui.Dummy(new float2(0.0f, 8.0f));

            ImGui.Text("Squelch:");
            ImGui.SameLine();
            RadioKnobs.Draw("##knob_squelch", ref _squelch, RadioKnobs.Squelch);
            ImGui.Text($"Threshold: {_squelch:0.00}");

            ImGui.Dummy(new float2(0.0f, 8.0f));

            ImGui.Text("Generic 0–1:");
            ImGui.SameLine();
            RadioKnobs.Draw("##knob_generic", ref _generic, RadioKnobs.Generic01);
            ImGui.Text($"Value: {_generic:0.000}");

            // Returns to a single column so the footer spans the full window width.
            ImGui.Columns(1);

            ImGui.Separator();
            ImGui.TextWrapped("<Post removed by moderator> ");

            ImGui.End();
        }

        // Circular knob widget returns true if value changed this frame
        private static bool KnobWidget(string id, ref float value, float size = 48.0f, float sensitivity = 0.005f)
        {
            // Draws on the current window's draw list at the cursor and reserves a size × size
            // invisible button, so ImGui handles hover and drag over the knob area.
            var draw = ImGui.GetWindowDrawList();
            var origin = ImGui.GetCursorScreenPos();

            float radius = size * 0.5f;
            var center = new float2(origin.X + radius, origin.Y + radius);

            ImGui.InvisibleButton(id, new float2(size, size));

            bool active = ImGui.IsItemActive();
            bool hovered = ImGui.IsItemHovered();

            if (active)
            {
                ImGuiIOPtr io = ImGui.GetIO();
                float dy = io.MouseDelta.Y;

                // Dragging up gives a negative MouseDelta.Y and raises the value; at the default
                // 0.005 sensitivity a 200-pixel drag covers the whole 0..1 range.
                value -= dy * sensitivity;

                // Clamped right after each input so value stays in 0..1, which the pointer angle
                // below relies on.
                if (value < 0f)
                {
                    value = 0f;
                }

                if (value > 1f)
                {
                    value = 1f;
                }
            }

            if (hovered)
            {
                ImGuiIOPtr io = ImGui.GetIO();
                if (MathF.Abs(io.MouseWheel) > float.Epsilon)
                {
                    // Each wheel notch moves the value by 0.03, about 33 notches end to end; wheel
                    // and drag can both apply in the same frame.
                    value += io.MouseWheel * 0.03f;
                    if (value < 0f)
                    {
                        value = 0f;
                    }
                    if (value > 1f)
                    {
                        value = 1f;
                    }
                }
            }

            var bgColor4 = new float4(0.15f, 0.15f, 0.15f, 1.0f);
            var rimColor4 = new float4(0.4f, 0.4f, 0.4f, 1.0f);
            var capColor4 = new float4(0.08f, 0.08f, 0.08f, 1.0f);
            var pointerColor4 = new float4(1.0f, 1.0f, 0.8f, 1.0f);

            uint bg = ImGui.ColorConvertFloat4ToU32(bgColor4);
            uint rim = ImGui.ColorConvertFloat4ToU32(rimColor4);
            uint cap = ImGui.ColorConvertFloat4ToU32(capColor4);
            uint pointer = ImGui.ColorConvertFloat4ToU32(pointerColor4);

            draw.AddCircleFilled(center, radius, bg);
            draw.AddCircle(center, radius, rim, 32, 2.0f);
            draw.AddCircleFilled(center, radius * 0.55f, cap);

            // The pointer sweeps 270 degrees from 225 to -45 deg counter-clockwise from +X; screen Y
            // grows downward, so the sine is subtracted and 0.5 points straight up.
            float angleMin = (float)(Math.PI * 1.25);
            float angleMax = (float)(-Math.PI * 0.25);
            // Linear interpolation: value 0 gives 225 degrees (lower left), value 1 gives -45
            // degrees (lower right).
            float angle = angleMin + (angleMax - angleMin) * value;

            float pointerLen = radius * 0.75f;
            float innerLen = radius * 0.2f;

            var p1 = new float2(
                center.X + MathF.Cos(angle) * pointerLen,
                center.Y - MathF.Sin(angle) * pointerLen);

            // p0 lies on the opposite side of the center, giving the pointer a short tail inside
            // the cap.
            var p0 = new float2(
                center.X - MathF.Cos(angle) * innerLen,
                center.Y + MathF.Sin(angle) * innerLen);

            draw.AddLine(p0, p1, pointer, 3.0f);

            // The result is the item's active state, so it is true on every frame the knob is
            // held, whether or not the value moved.
            return active;
        }

        private static string FormatFrequency(double hz)
        {
            // Rounds to whole hertz first, so 145,799,999.6 Hz prints as 145.800.000; the MHz
            // group is only zero-padded, so 1,420,000,000 Hz prints as 1420.000.000.
            long wholeHz = (long)Math.Round(hz);
            // Groups MHz, kHz and Hz with dots, e.g. 145.8 MHz is shown as 145.800.000.
            return $"{wholeHz / 1_000_000:000}.{wholeHz / 1_000 % 1_000:000}.{wholeHz % 1_000:000}";
        }
    }
}
