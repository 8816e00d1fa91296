/*
 * Draws rotary knob widgets with Dear ImGui over a square reserved in the current window, reading
 * mouse drag and wheel input on it. Draw is the bounded knob: it maps a caller-held value in
 * [MinValue, MaxValue] to 0..1, lets DrawCore apply input and paint a 270-degree dial, then maps
 * the result back and optionally snaps it to a step. DrawEncoder is an endless knob that reports
 * whole detents moved and turns a wrapping pointer. Both keep per-id state in static dictionaries,
 * so each knob needs an id that is stable across frames and unique among knobs.
 */
using System;
using System.Collections.Generic;
using Brutal.ImGuiApi;
using Brutal.Numerics;

namespace TaldaLin.Radio
{
    public static class RadioKnobs
    {
        // Knob parameters
        public readonly struct KnobParams
        {
            /// <summary>
            /// SizePx is the side of the square the knob occupies. Sensitivity is the change in the
            /// 0..1 position per pixel of vertical drag, so 0.005 covers the full range in 200 px.
            /// A negative value reverses the drag direction, and the wheel ignores it.
            /// </summary>
            public readonly float SizePx;
            public readonly float Sensitivity;
            public readonly float MinValue;
            public readonly float MaxValue;
            public readonly float DefaultValue;

            /// <summary>
            /// When SnapToStep is set and Step is positive, Draw rounds its output to a multiple of
            /// Step; Step 0 leaves it unsnapped.
            /// </summary>
            public readonly bool  SnapToStep;
            public readonly float Step;

            /// <summary>
            /// Ticks are drawn only when ShowTicks is set and TickCount is above 1. InvertVisual
            /// mirrors the pointer only, not the ticks or the input.
            /// </summary>
            public readonly bool ShowTicks;
            public readonly int  TickCount;
            public readonly bool InvertVisual;

            public KnobParams(
                float sizePx,
                float sensitivity,
                float minValue,
                float maxValue,
                float defaultValue,
                bool  snapToStep      = false,
                float step            = 0f,
                bool  showTicks       = false,
                int   tickCount       = 0,
                bool  invertVisual    = false)
            {
                SizePx       = sizePx;
                Sensitivity  = sensitivity;
                MinValue     = minValue;
                MaxValue     = maxValue;
                DefaultValue = defaultValue;

                SnapToStep   = snapToStep;
                Step         = step;

                ShowTicks    = showTicks;
                TickCount    = tickCount;
                InvertVisual = invertVisual;
            }
        }

        /// <summary>
        /// For maxIndex 3 the knob spans 0..3 in whole steps. At 0.005 per pixel each index takes
        /// about 67 px of drag, and rounding moves from 0 to 1 after about 33 px.
        /// </summary>
        public static KnobParams MakeDetentSelector(int maxIndex, int defaultIndex = 0)
        {
            // maxIndex = last detent index (e.g. 3 for 4 modes)
            return new KnobParams(
                sizePx:       44f,
                sensitivity:  0.005f,
                minValue:     0f,
                maxValue:     maxIndex,
                defaultValue: defaultIndex,
                snapToStep:   true,
                step:         1f,
                showTicks:    true,
                tickCount:    maxIndex + 1,  // 4 ticks for 4 detents
                invertVisual: false
            );
        }
        // Presets
        public static readonly KnobParams Generic01 = new KnobParams(
            sizePx:       48f,
            sensitivity:  0.005f,
            minValue:     0f,
            maxValue:     1f,
            defaultValue: 0.5f
        );

        /// <summary>
        /// Eleven ticks over -1..1 mark every 0.2 of the value, 27 degrees apart on the dial.
        /// </summary>
        public static readonly KnobParams FineTune = new KnobParams(
            sizePx:       56f,
            sensitivity:  0.0045f,
            minValue:    -1f,
            maxValue:     1f,
            defaultValue: 0f,
            snapToStep:   false,
            step:         0f,
            showTicks:    true,
            tickCount:    11
        );

        /// <summary>
        /// Negative sensitivity makes dragging up lower the value; step 0.05 gives 21 settings from
        /// 0 to 1.
        /// </summary>
        public static readonly KnobParams Volume = new KnobParams(
            sizePx:       40f,
            sensitivity: -0.006f,
            minValue:     0f,
            maxValue:     1f,
            defaultValue: 0.7f,
            snapToStep:   true,
            step:         0.05f,
            showTicks:    true,
            tickCount:    9
        );

        /// <summary>
        /// Also drag-reversed, at two-thirds of Volume's rate, and unsnapped, so it moves
        /// continuously.
        /// </summary>
        public static readonly KnobParams Squelch = new KnobParams(
            sizePx:       40f,
            sensitivity: -0.004f,
            minValue:     0f,
            maxValue:     1f,
            defaultValue: 0.2f,
            snapToStep:   false,
            step:         0f,
            showTicks:    true,
            tickCount:    6
        );

        // Unsnapped value of each stepped knob with the value it snapped to, so moves smaller than
        // a step add up across frames
        private static readonly Dictionary<string, (float Raw, float Snapped)> _knobRaw = new();

        // --------------------------------------------------------------------
        // Absolute knob (normalized): returns true if value changed
        // --------------------------------------------------------------------
        public static bool Draw(string id, ref float value, in KnobParams p)
        {
            // 1) Clamp for sanity
            value = Math.Clamp(value, p.MinValue, p.MaxValue);
            // A stepped knob goes on from its unsnapped value unless the caller has set another
            if (p.SnapToStep && _knobRaw.TryGetValue(id, out var kept) && kept.Snapped == value)
                value = kept.Raw;

            // 2) Map to normalized 0–1 (visual + interaction space)
            float range = p.MaxValue - p.MinValue;
            // A zero or near-zero range would divide by almost nothing, so the knob sits at
            // mid-dial and the value maps back to MinValue.
            float normalized = range > 1e-6f
                ? (value - p.MinValue) / range
                : 0.5f;

            // 3) Reuse the existing 0–1 knob drawing + input logic
            bool changed = DrawCore(
                id,
                ref normalized,
                p.SizePx,
                p.Sensitivity,
                p.ShowTicks,
                p.TickCount,
                p.InvertVisual
            );

            // 4) Map normalized back to [Min, Max]
            value = p.MinValue + normalized * range;

            // 5) Optional detents / stepping
            if (p.SnapToStep && p.Step > 0f)
            {
                // Rounding works on value itself, so steps fall on multiples of Step from zero,
                // not from MinValue. With Volume at 0.70, an upward drag of 3 px gives 0.682,
                // which snaps back to 0.70 while 0.682 is stored as raw. Next frame the raw value
                // is resumed, 3 more px give 0.664, and the knob snaps to 0.65. Without the stored
                // raw value the small move would be lost on every frame.
                float snapped = MathF.Round(value / p.Step) * p.Step;
                float raw = value;
                // Clamped again because rounding can pass a bound: Max 1 with Step 0.6 rounds 1 up
                // to 1.2.
                value = Math.Clamp(snapped, p.MinValue, p.MaxValue);
                // The pair is resumed next frame only if the caller passes back exactly this
                // snapped value; any other value makes Draw ignore the stored raw.
                _knobRaw[id] = (raw, value);
            }

            return changed;
        }

        // --------------------------------------------------------------------
        // Core 0–1 knob implementation
        // --------------------------------------------------------------------
        private static bool DrawCore(
            string id,
            ref float normalized,
            float sizePx,
            float sensitivity,
            bool showTicks,
            int tickCount,
            bool invertVisual)
        {
            ImDrawListPtr drawList = ImGui.GetWindowDrawList();
            // The cursor is read before InvisibleButton reserves the square and moves the cursor
            // past it, so the dial is drawn over the area just reserved.
            float2 cursorPos       = ImGui.GetCursorScreenPos();
            float  radius          = sizePx * 0.5f;
            var    center          = new float2(
                                          cursorPos.X + radius,
                                          cursorPos.Y + radius);

            var dummySize = new float2(sizePx, sizePx);
            // InvisibleButton gives hit testing and the active and hovered state for this id
            // without drawing anything.
            ImGui.InvisibleButton(id, ref dummySize);

            bool active  = ImGui.IsItemActive();
            bool hovered = ImGui.IsItemHovered();

            // Vertical drag → keep one internal direction,
            // but we can map visually in one place
            if (active)
            {
                var io              = ImGui.GetIO();
                // MouseDelta.Y is the pointer movement in pixels since the last frame, positive
                // downward, so with a positive sensitivity an upward drag raises the position.
                float dragDeltaY    = io.MouseDelta.Y;

                // Choose a fixed mapping:
                // dragging up increases internal normalized
                normalized = normalized - dragDeltaY * sensitivity;
                // Clamped so that dragging past either end stops at 0 or 1 and stores no
                // overshoot.
                if (normalized < 0f) normalized = 0f;
                if (normalized > 1f) normalized = 1f;
            }
            if (hovered)
            {
                var io = ImGui.GetIO();
                float wheel = io.MouseWheel;
                if (Math.Abs(wheel) > float.Epsilon)
                {
                    // 3% of full range per notch
                    const float WheelStepFraction = 0.03f;

                    // Each notch moves 3% of the range whatever Sensitivity is, so about 33
                    // notches sweep it fully.
                    normalized += wheel * WheelStepFraction;

                    if (normalized < 0f) normalized = 0f;
                    if (normalized > 1f) normalized = 1f;
                }
            }

            // --- Draw background ---
            var bgColor   = new float4(0.15f, 0.15f, 0.15f, 1.0f);
            var ringColor = new float4(0.4f, 0.4f, 0.4f, 1.0f);
            var capColor  = new float4(0.08f, 0.08f, 0.08f, 1.0f);
            var lineColor = new float4(1.0f, 1.0f, 0.8f, 1.0f);

            uint bg   = ImGui.ColorConvertFloat4ToU32(ref bgColor);
            uint ring = ImGui.ColorConvertFloat4ToU32(ref ringColor);
            uint cap  = ImGui.ColorConvertFloat4ToU32(ref capColor);
            uint line = ImGui.ColorConvertFloat4ToU32(ref lineColor);

            // Face: a filled disc, a 2 px rim drawn with 32 segments, then a darker cap at 55% of
            // the radius.
            drawList.AddCircleFilled(center, radius, bg);
            drawList.AddCircle(center, radius, ring, 32, 2.0f);
            drawList.AddCircleFilled(center, radius * 0.55f, cap);

            // --- Optional ticks (using "value space" angles, not visual) ---
            if (showTicks && tickCount > 1)
            {
                float tickOuter = radius * 0.95f;
                float tickInner = radius * 0.80f;

                // Angles are in screen space with Y downward, so a growing angle turns clockwise:
                // 135 degrees is lower left, and the 270-degree sweep ends at 405, lower right.
                float tickStartAngle = 135f * (MathF.PI / 180f);  // 0.75π, bottom-left
                float totalSweep     = 270f * (MathF.PI / 180f);  // 1.5π
                // There are tickCount - 1 gaps; the tickCount > 1 guard keeps this from dividing
                // by zero.
                float deltaAngle     = totalSweep / (tickCount - 1);

                for (int i = 0; i < tickCount; i++)
                {
                    float angle = tickStartAngle + i * deltaAngle;

                    float cos   = MathF.Cos(angle);
                    float sin   = MathF.Sin(angle);

                    var inner = new float2(center.X + cos * tickInner, center.Y + sin * tickInner);
                    var outer = new float2(center.X + cos * tickOuter,  center.Y + sin * tickOuter);

                    drawList.AddLine(inner, outer, ring, 1.0f);
                }
            }

            // --- Visual normalized (for pointer) ---
            float visual = invertVisual ? (1f - normalized) : normalized;

            // --- Pointer line ---
            const float ArcStart = 135f * (MathF.PI / 180f); // 0.75π, bottom-left
            const float ArcSpan  = 270f * (MathF.PI / 180f); // 1.5π CW to bottom-right

            // A visual of 0 points lower left, 0.5 points straight up at 270 degrees, and 1 points
            // lower right.
            float angleVal = ArcStart + visual * ArcSpan;

            const float PointerOuter = 0.75f;
            const float PointerInner = 0.20f;

            float pr    = radius * PointerOuter;
            float ir    = radius * PointerInner;

            var outerPt = new float2(center.X + MathF.Cos(angleVal) * pr,
                                     center.Y + MathF.Sin(angleVal) * pr);
            // The inner point lies on the far side of the center, so the pointer crosses the cap
            // with a tail of 20% of the radius.
            var innerPt = new float2(center.X - MathF.Cos(angleVal) * ir,
                                     center.Y - MathF.Sin(angleVal) * ir);

            drawList.AddLine(innerPt, outerPt, line, 3.0f);

            return active;
        }

        /// <summary>
        /// C# % keeps the dividend's sign, so -0.25 stays -0.25 and is lifted to 0.75, while 1.25
        /// becomes 0.25.
        /// </summary>
        private static float Wrap01(float v)
        {
            v %= 1f;
            if (v < 0f) v += 1f;
            return v;
        }

        // Visual-only state for each encoder: accumulates fractional mouse movement
        private static readonly Dictionary<string, float> _encoderAccum = new();
        
        /// <summary>
        /// Holds no value of its own: the caller applies detentDelta to its own quantity, and
        /// visualNormalized only turns the pointer. Wheel notches and whole drag detents from the
        /// same frame are added into one delta.
        /// </summary>
        public static bool DrawEncoder(
            string id,
            ref float visualNormalized,     // 0..1 wrapping, for pointer
            float sizePx,
            float pixelsPerDetent,          // e.g. 6f
            out int detentDelta,            // +1, -1, ...
            bool showTicks = true,
            int tickCount  = 11
        )
        {
            detentDelta = 0;

            ImDrawListPtr drawList = ImGui.GetWindowDrawList();
            float2 cursorPos       = ImGui.GetCursorScreenPos();
            float  radius          = sizePx * 0.5f;
            var center             = new float2(cursorPos.X + radius, cursorPos.Y + radius);

            var dummySize = new float2(sizePx, sizePx);
            ImGui.InvisibleButton(id, ref dummySize);

            bool active  = ImGui.IsItemActive();
            bool hovered = ImGui.IsItemHovered();

            // --- Retrieve accumulated movement, defaulting to 0 ---
            if (!_encoderAccum.TryGetValue(id, out float accum))
                accum = 0f;

            // --- Accumulate drag movement ---
            if (active)
            {
                var io = ImGui.GetIO();
                // Drag up (MouseDelta.Y negative) → accumulate positive detents
                accum += -io.MouseDelta.Y;
            }

            // --- Wheel movement counts directly as detents ---
            if (hovered)
            {
                var io = ImGui.GetIO();
                float wheel = io.MouseWheel;
                // The wheel delta is rounded and not carried over, so a fractional 0.4 notch gives
                // no detent, unlike leftover drag pixels.
                if (Math.Abs(wheel) > float.Epsilon)
                {
                    // Each notch counts as one detent
                    detentDelta += (int)MathF.Round(wheel);
                }
            }

            // --- Pixels → detents ---
            if (pixelsPerDetent < 1f) pixelsPerDetent = 1f;

            // With 6 px per detent, a stored 4 px plus a 9 px upward drag makes 13: floor gives 2
            // detents and 1 px is kept. The other branch mirrors this, so -13 gives -2 and keeps
            // -1. A remainder below one detent stays stored between drags.
            if (accum >= pixelsPerDetent)
            {
                int steps = (int)MathF.Floor(accum / pixelsPerDetent);
                detentDelta += steps;
                accum -= steps * pixelsPerDetent;
            }
            else if (accum <= -pixelsPerDetent)
            {
                int steps = (int)MathF.Floor((-accum) / pixelsPerDetent);
                detentDelta -= steps;
                accum += steps * pixelsPerDetent;
            }

            // Store back updated accumulator
            _encoderAccum[id] = accum;

            // --- Visual pointer is wraparound 0..1 ---
            if (detentDelta != 0)
            {
                // Each detent turns the pointer 1/24 of a turn, one tick mark, and the wrap keeps
                // the value within 0..1.
                visualNormalized = Wrap01(visualNormalized + detentDelta / 24f);
            }

            // --- Colors ---
            var bgColor   = new float4(0.15f, 0.15f, 0.15f, 1.0f);
            var ringColor = new float4(0.4f,  0.4f,  0.4f,  1.0f);
            var capColor  = new float4(0.08f, 0.08f, 0.08f, 1.0f);
            var lineColor = new float4(1.0f,  1.0f,  0.8f,  1.0f);

            uint bg   = ImGui.ColorConvertFloat4ToU32(ref bgColor);
            uint ring = ImGui.ColorConvertFloat4ToU32(ref ringColor);
            uint cap  = ImGui.ColorConvertFloat4ToU32(ref capColor);
            uint line = ImGui.ColorConvertFloat4ToU32(ref lineColor);

            // --- Face ---
            drawList.AddCircleFilled(center, radius, bg);
            drawList.AddCircle(center, radius, ring, 32, 2.0f);
            drawList.AddCircleFilled(center, radius * 0.55f, cap);

            // --- Ticks: 12 o'clock, long mark each 5 ---
            if (showTicks)
            {
                float tickOuter = radius * 0.95f;
                float tickInner = radius * 0.82f;

                // The 24 marks are 15 degrees apart, starting at 12 o'clock. Indices 0, 5, 10, 15
                // and 20 get the longer mark, which starts at 76% of the radius.
                int markCount = 24;

                for (int i = 0; i < markCount; i++)
                {
                    float t = i / (float)markCount;
                    // 12 o'clock is -90deg (−π/2) in screen coords (Y grows downward)
                    float angle = -MathF.PI / 2f + t * (MathF.PI * 2f);

                    float cos = MathF.Cos(angle);
                    float sin = MathF.Sin(angle);

                    // Every 5th gets a longer tick
                    float innerR = (i % 5 == 0) ? (radius * 0.76f) : tickInner;

                    var inner = new float2(center.X + cos * innerR,  center.Y + sin * innerR);
                    var outer = new float2(center.X + cos * tickOuter, center.Y + sin * tickOuter);

                    drawList.AddLine(inner, outer, ring, 1.0f);
                }
            }

            // --- Pointer: straight up at 12 o'clock for phase 0 ---
            const float TwoPi = MathF.PI * 2f;
            // 12 o'clock is -90deg (−π/2) in ImGui since +Y is down
            float angleVal = -MathF.PI / 2f + visualNormalized * TwoPi;

            const float PointerOuter = 0.75f;
            const float PointerInner = 0.20f;

            float pr = radius * PointerOuter;
            float ir = radius * PointerInner;

            // A visualNormalized of 0.25 gives an angle of 0, pointing to 3 o'clock, so the
            // pointer turns clockwise as the value grows.
            var outerPt = new float2(center.X + MathF.Cos(angleVal) * pr, center.Y + MathF.Sin(angleVal) * pr);
            var innerPt = new float2(center.X - MathF.Cos(angleVal) * ir, center.Y - MathF.Sin(angleVal) * ir);

            drawList.AddLine(innerPt, outerPt, line, 3.0f);

            return active;
        }
    }
}
