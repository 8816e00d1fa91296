// Stand-in for the game's sound output (a device), which is not to be had here: it says in one
// line what it would play and keeps each clip file and volume it was given.
using System;
using System.Collections.Generic;
using System.IO;

namespace KSA
{
    public static class SoundOutput
    {
        public static readonly List<(string File, float Volume)> Played = new();

        public static void Play(string file, float volume)
        {
            Played.Add((file, volume));
            Console.WriteLine($"[Sound] playing {Path.GetFileName(file)} at volume {volume:0.00}");
        }
    }
}
