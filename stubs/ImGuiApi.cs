// Stand-in for the engine's immediate-mode GUI (Brutal.ImGuiApi), which is not to be had here; its
// renderer is not rebuilt. Each frame is written as plain text lines that a person can read, and
// the draw-list calls of the frame are recorded as text. The host gives one frame's input (a click
// on a label, a window's close box, mouse wheel or vertical drag on an item id) and takes the
// frame's screen with EndFrame.
using System;
using System.Collections.Generic;
using System.IO;
using Brutal.Numerics;

namespace Brutal.ImGuiApi
{
    [Flags]
    public enum ImGuiWindowFlags
    {
        None = 0,
        NoCollapse = 1 << 5,
        AlwaysAutoResize = 1 << 6,
        NoSavedSettings = 1 << 8
    }

    public readonly struct ImString
    {
        private readonly string _text;

        public ImString(ReadOnlySpan<char> text)
        {
            _text = text.ToString();
        }

        public static implicit operator ImString(string text) => new(text);

        public override string ToString() => _text ?? string.Empty;
    }

    public sealed class ImFontPtr
    {
        public string File { get; }
        public float SizePixels { get; }

        internal ImFontPtr(string file, float sizePixels)
        {
            File = file;
            SizePixels = sizePixels;
        }
    }

    public sealed class ImFontAtlasPtr
    {
        /// <summary>A font for a file that exists, else null.</summary>
        public ImFontPtr AddFontFromFileTTF(ImString file, float sizePixels) =>
            File.Exists(file.ToString()) ? new ImFontPtr(file.ToString(), sizePixels) : null;
    }

    public sealed class ImGuiIOPtr
    {
        public float MouseWheel { get; internal set; }
        public float2 MouseDelta { get; internal set; }
        public ImFontAtlasPtr Fonts { get; } = new();
    }

    public sealed class ImDrawListPtr
    {
        public void AddCircleFilled(float2 center, float radius, uint color) =>
            ImGui.DrawCalls.Add($"circle-filled {Point(center)} r={radius:0.#} #{color:X8}");

        public void AddCircle(float2 center, float radius, uint color, int segments, float thickness) =>
            ImGui.DrawCalls.Add($"circle {Point(center)} r={radius:0.#} #{color:X8} w={thickness:0.#}");

        public void AddLine(float2 from, float2 to, uint color, float thickness) =>
            ImGui.DrawCalls.Add($"line {Point(from)} {Point(to)} #{color:X8} w={thickness:0.#}");

        private static string Point(float2 p) => $"({p.X:0.#},{p.Y:0.#})";
    }

    public static class ImGui
    {
        private const float LineHeight = 20f;

        private static readonly List<string> _lines = new();
        private static readonly ImGuiIOPtr _io = new();
        private static readonly ImDrawListPtr _drawList = new();
        private static readonly HashSet<string> _clicks = new();
        private static readonly HashSet<string> _closes = new();
        private static string _wheelId;
        private static string _dragId;
        private static string _lastItemId;
        private static bool _sameLine;

        /// <summary>The draw-list calls of the current frame.</summary>
        public static readonly List<string> DrawCalls = new();

        // ----- Host side: one frame's input, then the frame's screen -----

        public static void Click(string label) => _clicks.Add(label);

        public static void Close(string windowTitle) => _closes.Add(windowTitle);

        public static void Wheel(string itemId, float notches)
        {
            _wheelId = itemId;
            _io.MouseWheel = notches;
        }

        public static void Drag(string itemId, float pixelsDown)
        {
            _dragId = itemId;
            _io.MouseDelta = new float2(0f, pixelsDown);
        }

        /// <summary>Returns the frame's screen as text and clears the frame's input and draw list.</summary>
        public static string EndFrame()
        {
            string screen = string.Join(Environment.NewLine, _lines);
            _lines.Clear();
            DrawCalls.Clear();
            _clicks.Clear();
            _closes.Clear();
            _wheelId = _dragId = _lastItemId = null;
            _io.MouseWheel = 0f;
            _io.MouseDelta = default;
            _sameLine = false;
            return screen;
        }

        // ----- Mod side -----

        public static bool Begin(ImString title, ref bool open, ImGuiWindowFlags flags)
        {
            if (_closes.Contains(title.ToString()))
                open = false;
            _lines.Add($"+-- {title}");
            _sameLine = false;
            return true;
        }

        public static void End()
        {
            _lines.Add("+--");
            _sameLine = false;
        }

        public static void Text(ImString text) => Write(text.ToString());
        public static void TextDisabled(ImString text) => Write(text.ToString());
        public static void TextWrapped(ImString text) => Write(text.ToString());
        public static void TextColored(float4 color, ImString text) => Write(text.ToString());
        public static void Separator() => Write("----");
        public static void SameLine() => _sameLine = true;
        public static void Dummy(float2 size) { }
        public static void Columns(int count = 1, ImString id = default, bool border = true) { }
        public static void NextColumn() => _sameLine = false;

        /// <summary>Fonts are not shown in plain text; the calls only have to pair up.</summary>
        public static void PushFont(ImFontPtr font) { }
        public static void PopFont() { }

        public static bool Button(ImString label)
        {
            Write($"[{label}]", label.ToString());
            return _clicks.Contains(label.ToString());
        }

        public static bool Checkbox(ImString label, ref bool value)
        {
            bool clicked = _clicks.Contains(label.ToString());
            if (clicked)
                value = !value;
            Write($"[{(value ? "x" : " ")}] {label}", label.ToString());
            return clicked;
        }

        public static bool InvisibleButton(ImString id, float2 size) => InvisibleButton(id, ref size);

        public static bool InvisibleButton(ImString id, ref float2 size)
        {
            Write($"({id})", id.ToString());
            return _clicks.Contains(id.ToString());
        }

        public static bool IsItemActive() => _lastItemId != null && _lastItemId == _dragId;
        public static bool IsItemHovered() => _lastItemId != null && _lastItemId == _wheelId;

        public static ImGuiIOPtr GetIO() => _io;
        public static ImDrawListPtr GetWindowDrawList() => _drawList;
        public static float2 GetCursorScreenPos() => new(0f, _lines.Count * LineHeight);

        public static uint ColorConvertFloat4ToU32(float4 color) => ColorConvertFloat4ToU32(ref color);

        /// <summary>Packs R into the low byte and A into the high byte.</summary>
        public static uint ColorConvertFloat4ToU32(ref float4 color) =>
            Byte(color.X) | Byte(color.Y) << 8 | Byte(color.Z) << 16 | Byte(color.W) << 24;

        private static uint Byte(float channel) => (uint)(Math.Clamp(channel, 0f, 1f) * 255f + 0.5f);

        private static void Write(string item, string itemId = null)
        {
            _lastItemId = itemId;
            if (_sameLine && _lines.Count > 0)
                _lines[^1] += " " + item;
            else
                _lines.Add("| " + item);
            _sameLine = false;
        }
    }
}
