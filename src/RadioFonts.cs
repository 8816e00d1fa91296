/*
 * Loads two TrueType fonts into the current ImGui font atlas, once per process: B612 at 18 px and
 * Digital-7 at 32 px, from a Fonts folder beside the running assembly. Each loaded font's handle
 * is kept in a public static field. HasB612 and HasDigital7 tell callers whether that field holds
 * a loaded font or only the default value. A missing file or an exception is logged to the console
 * and leaves the affected fonts unset.
 */
using System;
using System.IO;
using System.Reflection;
using Brutal.ImGuiApi;

namespace TaldaLin.Radio
{
    internal static class RadioFonts
    {
        /// <summary>
        /// Set after the first attempt whether it succeeded or not, so every later call returns at
        /// once.
        /// </summary>
        private static bool _fontsLoaded;
        private static bool _hasB612;
        private static bool _hasDigital7;

        public static ImFontPtr B612Font;
        public static ImFontPtr Digital7Font;

        private const float UiFontSize = 18f;
        private const float FreqFontSizeLrg = 32f;  // Digital-7 main font size

        public static void EnsureFontsLoaded()
        {
            // The atlas comes from ImGui's IO, so an ImGui context must already exist when this
            // first runs.
            if (_fontsLoaded)
                return;

            try
            {
                // The ?? falls back to the working directory when GetDirectoryName yields null.
                string asmPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location) ?? ".";
                string fontsRoot = Path.Combine(asmPath, "Fonts");

                var io = ImGui.GetIO();
                var atlas = io.Fonts;

                // B612-Regular
                string b612Path = Path.Combine(fontsRoot, "B612-Regular.ttf");
                // A missing file resets the handle to default, so callers should test HasB612
                // rather than the field before using the font.
                if (File.Exists(b612Path))
                {
                    B612Font = atlas.AddFontFromFileTTF(
                        new ImString(b612Path.AsSpan()),
                        UiFontSize);
                    _hasB612 = true;
                    Console.WriteLine($"[TaldaLin][Fonts] Loaded B612 from {b612Path}");
                }
                else
                {
                    _hasB612 = false;
                    B612Font = default;
                    Console.WriteLine($"[TaldaLin][Fonts] B612 not found at {b612Path}");
                }

                // Digital-7 (FreqFont)
                string digPath = Path.Combine(fontsRoot, "digital-7.ttf");
                if (File.Exists(digPath))
                {
                    Digital7Font = atlas.AddFontFromFileTTF(
                        new ImString(digPath.AsSpan()),
                        FreqFontSizeLrg);
                    _hasDigital7 = true;
                    Console.WriteLine($"[TaldaLin][Fonts] Loaded Digital-7 from {digPath}");
                }
                else
                {
                    _hasDigital7 = false;
                    Digital7Font = default;
                    Console.WriteLine($"[TaldaLin][Fonts] Digital-7 not found at {digPath}");
                }

                _fontsLoaded = true;
            }
            catch (Exception ex)
            {
                _fontsLoaded = true;  // don't retry every frame
                // Both fonts are cleared, even one added before the failure, so both Has flags
                // report false together.
                _hasB612 = false;
                _hasDigital7 = false;
                B612Font = default;
                Digital7Font = default;
                Console.WriteLine($"[TaldaLin][Fonts] Error loading fonts: {ex}");
            }
        }

        public static bool HasB612 => _hasB612;
        public static bool HasDigital7 => _hasDigital7;
    }
}
