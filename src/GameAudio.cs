using System;
using System.IO;
using System.Reflection;
using KSA;

namespace TaldaLin.Audio
{
    /// <summary>
    /// Plays the mod's sound cues from the Audio folder next to the mod assembly through the
    /// game's sound output.
    /// </summary>
    public static class GameAudio
    {
        public static void PlayOneShot(string clipId, float volume)
        {
            string asmPath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) ?? ".";
            string clipPath = Path.Combine(asmPath, "Audio", clipId + ".wav");

            // A missing clip is reported and skipped so that a sound cue never breaks the frame.
            if (!File.Exists(clipPath))
            {
                Console.WriteLine($"[TaldaLin][Audio] Clip '{clipId}' not found at {clipPath}");
                return;
            }

            SoundOutput.Play(clipPath, Math.Clamp(volume, 0f, 1f));
        }
    }
}
