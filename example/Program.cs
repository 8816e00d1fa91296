// The loader's and the game's part, and no more: one body and two vehicles, the mod found and
// started through its attributes, then one or more frames for each input line, each frame's
// screen printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brutal.ImGuiApi;
using Brutal.Numerics;
using KSA;
using StarMap.API;

const double FrameSeconds = 0.02;

var body = new Celestial(meanRadius: 600_000.0, rotationAngle: 0.5);
var vehicles = new Dictionary<string, Vehicle>(StringComparer.OrdinalIgnoreCase)
{
    ["A"] = new Vehicle(new Orbit(body), new double3(700_000.0, 0.0, 0.0)),
    ["B"] = new Vehicle(new Orbit(body), new double3(690_000.0, 120_000.0, 30_000.0))
};
KSA.Program.ControlledVehicle = vehicles["A"];

// The loader: find the mod's class by its attribute, create it and call its load methods.
var modType = Assembly.Load("TaldaLin").GetTypes()
    .Single(t => t.GetCustomAttribute<StarMapModAttribute>() != null);
object mod = Activator.CreateInstance(modType);
MethodInfo[] Marked<T>() where T : Attribute =>
    modType.GetMethods().Where(m => m.GetCustomAttribute<T>() != null).ToArray();
foreach (var load in Marked<StarMapImmediateLoadAttribute>())
    load.Invoke(mod, new object[] { new Mod() });
var afterGui = Marked<StarMapAfterGuiAttribute>();

int frameNumber = 0;
void RunFrames(int count)
{
    for (int i = 0; i < count; i++)
    {
        Console.WriteLine($"--- frame {++frameNumber} ---");
        foreach (var m in afterGui)
            m.Invoke(mod, new object[] { FrameSeconds });
        Console.WriteLine(ImGui.EndFrame());

        // The game turns a vehicle whose flight computer tracks a custom target.
        var v = KSA.Program.ControlledVehicle;
        if (v != null && v.FlightComputer.AttitudeTrackTarget == FlightComputerAttitudeTrackTarget.Custom)
            PointAlong(v, v.FlightComputer.CustomAttitudeTarget);
    }
}

// Turns the vehicle so that its +X axis lies along the direction.
static void PointAlong(Vehicle v, double3 d)
{
    double len = Math.Sqrt(d.X * d.X + d.Y * d.Y + d.Z * d.Z);
    var x = new double3(d.X / len, d.Y / len, d.Z / len);
    // Y is +Z x X, or +Y when X lies along Z; Z completes the right-handed basis.
    double h = Math.Sqrt(x.X * x.X + x.Y * x.Y);
    var y = h < 1e-9 ? new double3(0, 1, 0) : new double3(-x.Y / h, x.X / h, 0);
    var z = new double3(x.Y * y.Z - x.Z * y.Y, x.Z * y.X - x.X * y.Z, x.X * y.Y - x.Y * y.X);
    v.Body2Cce = new double3x3(x, y, z);
}

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    string arg = words.Length > 1 ? words[1].Trim() : "";
    string[] parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    bool Number(int i, out double value) =>
        double.TryParse(i < parts.Length ? parts[i] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    int frames = 1;

    switch (words[0].ToLowerInvariant())
    {
        case "frame" when arg == "" || int.TryParse(arg, out frames) && frames > 0:
            break;
        case "click" when arg != "":
            ImGui.Click(arg);
            break;
        case "close" when arg != "":
            ImGui.Close(arg);
            break;
        case "wheel" when parts.Length == 2 && Number(1, out double notches):
            ImGui.Wheel(parts[0], (float)notches);
            break;
        case "drag" when parts.Length == 2 && Number(1, out double pixels):
            ImGui.Drag(parts[0], (float)pixels);
            break;
        case "point" when KSA.Program.ControlledVehicle != null && Number(0, out double ra) && Number(1, out double dec):
            ra *= Math.PI / 180.0;
            dec *= Math.PI / 180.0;
            PointAlong(KSA.Program.ControlledVehicle,
                new double3(Math.Cos(dec) * Math.Cos(ra), Math.Cos(dec) * Math.Sin(ra), Math.Sin(dec)));
            break;
        case "control" when arg.Equals("none", StringComparison.OrdinalIgnoreCase):
            KSA.Program.ControlledVehicle = null;
            break;
        case "control" when vehicles.TryGetValue(arg, out var chosen):
            KSA.Program.ControlledVehicle = chosen;
            break;
        default:
            Console.WriteLine($"cannot read '{line.Trim()}': use frame [n], click <label>, close <window title>, " +
                "wheel <id> <notches>, drag <id> <pixels>, point <ra deg> <dec deg> or control A|B|none");
            continue;
    }

    RunFrames(frames);
}
