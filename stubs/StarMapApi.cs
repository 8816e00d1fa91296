// Stand-in for the game's mod loader (StarMap.API), which is not to be had here: only the three
// attributes by which the loader finds a mod's class and the methods it calls.
using System;

namespace StarMap.API
{
    /// <summary>Marks the class that the loader creates once for the mod.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StarMapModAttribute : Attribute { }

    /// <summary>Marks a method that the loader calls once at load with the mod's definition.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class StarMapImmediateLoadAttribute : Attribute { }

    /// <summary>Marks a method that the loader calls once a frame after the game's GUI, with the frame time.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class StarMapAfterGuiAttribute : Attribute { }
}
